/*
 * Boots the game as a single persistent manager: Awake claims the static Instance, shows a random
 * tip and the version, and starts the Facebook SDK, while Start sets up Kochava tracking and
 * consent handling and then calls InitGame. InitGame registers Remote Config defaults and fetches
 * fresh values; when the fetch finishes, or after a 15-second backup timer, InitLevels builds the
 * built-in levels and either downloads level JSON or goes straight to the failure path. Both
 * result handlers merge worlds and then levels into WorldSet and Levels, which sets InitCompleted,
 * and then call LoadMap. LoadMap opens scene "1" at most once per instance, and only while no
 * consent dialog is open, so ConsentResponded calls it again once the player agrees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Facebook.Unity;
using Firebase.RemoteConfig;
using Assets.Scripts;
using Assets.Scripts.Ads;
using Assets.Plugins.SmartLevelsMap.Scripts;
using Firebase.Messaging;
using UnityEngine.UI;
using SimpleJSON;

using GameAnalyticsSDK;
/// <summary>
/// A Singleton class, Manager to Game Progress.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; other scripts reach the manager through this static field.
    /// </summary>
    public static GameManager Instance = null;

    /// <summary>
    /// Game Level Selector object.
    /// </summary>
    public LevelSelector GameLevelSelector;

    public Text VersionText;
    public Text TipText;
    /// <summary>
    /// InitUI shows one of these at random on the loading screen.
    /// </summary>
    private string[] tips = new string[] {"There are 144 total Mahjong Tiles!", "You can undo your previous move!", "Use the clue button to help find a match", "Each tile is a set of 4", "Match the top tiles first!", "Match the outside tiles first!", "Match the tiles which will free the most!", "Horizontal rows are more difficult to clear!", "Matching a wrong pair will lead to a loss later!", "Tile Fox Games loves you!", "New levels released weekly!", "Focus on long rows or tall stacks", "Always plan ahead!", "Be careful when only 3 matching tiles are free","When 4 identical tiles are free, match away!","Hakuna Matata! It means no worries!", "Top times updated weekly!"};

    /// <summary>
    /// A level's number is its index here: LoadLevelsFromCollections fills it from index 0, and the
    /// JSON loaders and moveWorldToBack then update, insert or append entries.
    /// </summary>
    public List<Level> Levels = new List<Level>();

    /// <summary>
    /// Reads saved per-level times from PlayerPrefs; a stored time of at least 1 counts as a beaten
    /// level.
    /// </summary>
    private static IMapProgressManager _mapProgressManager = new PlayerPrefsMapProgressManager();

    /// <summary>
    /// A separate list built from WorldCollection.WorldSet, so adding or inserting worlds here
    /// leaves that array's length unchanged.
    /// </summary>
    public List<WorldType> WorldSet = new List<WorldType>(WorldCollection.WorldSet);


    /// <summary>
    /// Holds "failed" after the fallback path, otherwise the last non-empty lastUpdated stamp from
    /// the server; loadWorldsFromJson checks it to name the placeholder world.
    /// </summary>
    public string LastUpdatedJson;
    public const string Environment = "prod";
    public const bool OfflineMode = false;

    /// <summary>
    /// Shown in VersionText and compared with ForceUpdateVersion in InitLevels.
    /// </summary>
    public const double CurrentVersion = 2.4;
    public const string AppId = "com.pro.mahjong.games.free.solitaire.tiles.puzzle";

    public bool Muted;

    /// <summary>
    /// Count of built-in worlds; it is the modulus for rotating worlds, and maxWorldCount * 30 is
    /// the first level index past them.
    /// </summary>
    public int maxWorldCount = WorldCollection.WorldSet.Length;
    public GameObject ConsentDialog;
    /// <summary>
    /// True only while the consent dialog is on screen; LoadMap and BackupInitFlowAll both hold
    /// back while it is set.
    /// </summary>
    public bool ConsentInitialized = false;
    public bool CanCollectUserData = false;

    /// <summary>
    /// The current LeanLoader request; Update reads its progress to size the loading bar.
    /// </summary>
    public LeanLoading loadLevels;
    public RectTransform ProgressBarBackground;
    public RectTransform ProgressBarPerecent;

    private string prodUrl = "https://functions.example/";
    private string stageUrl = "https://stage-functions.example/";
    private string gameLink = "market://details?id=com.pro.mahjong.games.free.solitaire.tiles.puzzle";
    /// <summary>
    /// Set to prodUrl in InitLevels; it prefixes both endpoints and is also the PlayerPrefs key
    /// read for cached levels.
    /// </summary>
    private string backendUrl ;
    /// <summary>
    /// Root parsed from the cached response; the JSON loaders fall back to its "worlds" and
    /// "levels" when the download yields none.
    /// </summary>
    public JSONNode levelsJson;
    private string LevelsEndPoint = "levels";
    private string TestLevelsEndPoint = "mahjongtest";
    /// <summary>
    /// The default sits below CurrentVersion, so the update dialog appears only if Remote Config
    /// returns a higher value.
    /// </summary>
    private double ForceUpdateVersion = 0.1;
    private bool MapLoaded = false;
    /// <summary>
    /// Set when loadLevelsFromJson finishes and cleared again after LoadMap opens the map.
    /// </summary>
    private bool InitCompleted = false;
    /// <summary>
    /// Seconds between banner refreshes; RefreshBanner reads it on every pass, so a fetched value
    /// applies from the next wait on.
    /// </summary>
    private int bannerRefreshRate = 30;

    public int maxTimedLevels = 10000;
    public int ShowAdsLevel = 2;
    public int ShowRateDialog = 9;
    public int AutoClueSeconds = 8;
	/// <summary>
	/// Returned by topTime and avgTime when a level has no stored time above 1.
	/// </summary>
	private int defaultTopTime = 0;
	private int defaultAvgTime = 0;
	/// <summary>
	/// Remote Config keys whose defaults InitGame registers from the four fields below.
	/// </summary>
	public const string CONFIG_KEY_AMAZON_MMB_ENABLED = "amazon_mmb_enabled";
	public const string CONFIG_KEY_AMAZON_APP_KEY = "amazon_app_key";
	public const string CONFIG_KEY_AMAZON_BANNER_UUID = "amazon_banner_uuid";
	public const string CONFIG_KEY_AMAZON_INTERSTITIAL_UUID = "amazon_interstitial_uuid";
	private bool _amazonMMBEnabled = true;
	private string _amazonAppKey = "YOUR_AMAZON_APP_KEY";
	private string _amazonBannerUUID = "YOUR_AMAZON_BANNER_UUID";
	private string _amazonInterstitalUUID = "YOUR_AMAZON_INTERSTITIAL_UUID";
    // Use this for initialization
    void Awake()
    {
        // The first instance claims the singleton; any later one destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
			Destroy(gameObject);
        }

        MapLoaded = false;

        InitUI();

        // The saved flag becomes the listener volume: 1, the default, plays at full volume and 0
        // mutes.
        AudioListener.volume = PlayerPrefs.GetInt("sound_on", 1);

        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private void InitUI()
    {
        System.Random rnd = new System.Random();
        // Next(n) returns 0 to n - 1, so the index always falls inside tips.
        int index = rnd.Next(tips.Length);
        TipText.text = tips[index];

        VersionText.text = "v " + CurrentVersion.ToString();
    }


    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }
    /// <summary>
    /// Setting timeScale to 0 stops time-scaled updates while the Facebook UI covers the game; 1
    /// resumes them.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }
    /// <summary>
    /// Registers a default for every Remote Config key so GetValue returns these values for any key
    /// the fetch does not supply, then starts the fetch, the banner loop and the 15-second
    /// level-loading backup.
    /// </summary>
    private void InitGame()
    {
        Dictionary<string, object> defaults =
        new Dictionary<string, object>();

        defaults.Add("prod_url", prodUrl);
        defaults.Add("stage_url", stageUrl);
        defaults.Add("server_levels_end_point", LevelsEndPoint);
        defaults.Add("server_test_end_point", TestLevelsEndPoint);
        defaults.Add("forceUpdateVersion", ForceUpdateVersion);
        defaults.Add("gameLink", gameLink);
        defaults.Add("showAdsLevel", ShowAdsLevel);
        defaults.Add("showRateDialog", ShowRateDialog);
        defaults.Add("bannerRefreshRate", bannerRefreshRate);
		defaults.Add("defaultTopTime", defaultTopTime);
		defaults.Add("defaultAvgTime", defaultAvgTime);
		defaults.Add("autoClueSeconds", AutoClueSeconds);
		defaults.Add(CONFIG_KEY_AMAZON_MMB_ENABLED, _amazonMMBEnabled);
		defaults.Add(CONFIG_KEY_AMAZON_APP_KEY, _amazonAppKey);
		defaults.Add(CONFIG_KEY_AMAZON_BANNER_UUID, _amazonBannerUUID);
		defaults.Add(CONFIG_KEY_AMAZON_INTERSTITIAL_UUID, _amazonInterstitalUUID);

        FirebaseRemoteConfig.SetDefaults(defaults);
		// A cache expiration of zero asks for fresh values on every launch; throttling by the
		// service is logged in FetchConfigComplete.
		Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        // The continuation goes on to load levels and open the map, so it runs on Unity's main
        // thread.
        fetchTask.ContinueWith(FetchConfigComplete, TaskScheduler.FromCurrentSynchronizationContext());

        GameAdManager.Instance.loadAvailableBanner();
        StartCoroutine(RefreshBanner());
        // Runs in parallel with the fetch; if the continuation never opens the map, this starts
        // the levels without downloading.
        StartCoroutine(BackupGameStart());
    }

    /// <summary>
    /// Loops for as long as this component lives, refreshing the banner and then waiting
    /// bannerRefreshRate seconds.
    /// </summary>
    IEnumerator RefreshBanner()
    {
        while (true)
        {
            GameAdManager.Instance.refreshBannerAndLoadAd(null);
            yield return new WaitForSeconds(bannerRefreshRate);
        }
    }

    /// <summary>
    /// After 15 seconds, if the map is still not loaded, takes InitLevels(true), which skips the
    /// download and runs the failure path on built-in and cached data.
    /// </summary>
    IEnumerator BackupGameStart()
    {
        yield return new WaitForSeconds(15);
        if (!MapLoaded)
        {
            Debug.LogWarning("Starting game via backup method");
            InitLevels(true);
        }
    }

    /// <summary>
    /// Whatever the task's outcome, the method logs it, activates fetched values only on success,
    /// and always goes on to SetConfigVariables and InitLevels(false), so a failed fetch still
    /// starts the game with the active or default values.
    /// </summary>
    void FetchConfigComplete(Task fetchTask)
    {
        if (fetchTask.IsCanceled)
        {
            Debug.Log("Fetch canceled.");
        }
        else if (fetchTask.IsFaulted)
        {
            Debug.Log("Fetch encountered an error.");
        }
        else if (fetchTask.IsCompleted)
        {
            Debug.Log("Fetch completed successfully!");
        }

        // Obtain task value
        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                // Makes the fetched values the ones GetValue returns; without this,
                // SetConfigVariables would still read the previous or default values.
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log(String.Format("Remote data loaded and ready (last fetch time {0}).",
                          info.FetchTime));
                break;
            case LastFetchStatus.Failure:
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }

        SetConfigVariables();
        InitLevels(false);
    }

    /// <summary>
    /// Copies the active Remote Config values into the fields; integer settings come back as long
    /// and are cast to int.
    /// </summary>
    private void SetConfigVariables()
    {
        prodUrl = FirebaseRemoteConfig.GetValue("prod_url").StringValue;
        stageUrl = FirebaseRemoteConfig.GetValue("stage_url").StringValue;
        LevelsEndPoint = FirebaseRemoteConfig.GetValue("server_levels_end_point").StringValue;
        TestLevelsEndPoint = FirebaseRemoteConfig.GetValue("server_test_end_point").StringValue;
        ForceUpdateVersion = FirebaseRemoteConfig.GetValue("forceUpdateVersion").DoubleValue;
        gameLink = FirebaseRemoteConfig.GetValue("gameLink").StringValue;
        ShowAdsLevel = (int)FirebaseRemoteConfig.GetValue("showAdsLevel").LongValue;
        ShowRateDialog = (int)FirebaseRemoteConfig.GetValue("showRateDialog").LongValue;
        bannerRefreshRate = (int)FirebaseRemoteConfig.GetValue("bannerRefreshRate").LongValue;
        defaultTopTime = (int)FirebaseRemoteConfig.GetValue("defaultTopTime").LongValue;
        defaultAvgTime = (int)FirebaseRemoteConfig.GetValue("defaultAvgTime").LongValue;
        AutoClueSeconds = (int)FirebaseRemoteConfig.GetValue("autoClueSeconds").LongValue;
	}

    /// <summary>
    /// Can run twice, from the fetch continuation and from the backup, so every step here has to
    /// tolerate a repeat call.
    /// </summary>
    void InitLevels(bool skipFetch)
    {
        // Built-in levels are added only once, so a second call does not duplicate them.
        if (Levels.Count == 0)
        {
            LoadLevelsFromCollections();
        }
        // For example, a fetched forceUpdateVersion of 2.5 is above 2.4, so the dialog opens with
        // gameLink as its URL while loading still carries on.
        if (ForceUpdateVersion > CurrentVersion)
        {
            NativeDialog dialog = new NativeDialog("Update required", "Please visit the store!");
            dialog.SetUrlString(gameLink);
            dialog.init();
        }

        backendUrl = prodUrl;

        Debug.Log("just set urls" + backendUrl);
        // With skipFetch the download is skipped and onLevelsFailed(null) builds worlds and levels
        // from built-in and cached data.
        if (skipFetch)
        {
            onLevelsFailed(null);
        }
        else
        {
            Debug.Log("about to download stuff ");
            InitCacheAndProcessLevels();
        }
        // Removed first, so a later call does not add the handlers twice.
        FirebaseMessaging.TokenReceived -= OnTokenReceived;
        FirebaseMessaging.MessageReceived -= OnMessageReceived;
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }
    /// <summary>
    /// Flattens the layout sets in this order into Levels, numbering levels continuously from 0 so
    /// each level number matches its list index.
    /// </summary>
    void LoadLevelsFromCollections()
    {
        var layoutSets = new Vector2[][][][] 
        {
			TileCollection.Layouts,
			AdditionalTileCollection.Layouts,
			ThirdTileCollection.Layouts,
			FourthTileCollection.Layouts,
			FifthTileCollection.Layouts,
			SixthTileCollection.Layouts,
			SeventhTileCollection.Layouts,
			EighthTileCollection.Layouts,
			NinethTileCollection.Layouts,
			TenthTileCollection.Layouts,
			EleventhTileCollection.Layouts,
			TwelveTileCollection.Layouts,
			ThirteenthTileCollection.Layouts,
			FourteenthTileCollection.Layouts,
			FifthteenthTileCollection.Layouts,
			SixteenthTileCollection.Layouts,
			SeventeenthTileCollection.Layouts,
			EightteenthTileCollection.Layouts,
			NineteenthTileCollection.Layouts,
			TwentythTileCollection.Layouts,
			TwentyfirstTileCollection.Layouts,
			TwentySecondTileCollection.Layouts,
			TwentyThirdTileCollection.Layouts,
			TwentyFourthTileCollection.Layouts,
			TwentyFifthTileCollection.Layouts,
			TwentySixthTileCollection.Layouts,
			TwentySeventhTileCollection.Layouts,
			TwentyEightthTileCollection.Layouts,
			TwentyNinthTileCollection.Layouts,
			ThirtythTileCollection.Layouts,
			ThirtyFirstTileCollection.Layouts,
			ThirtySecondTileCollection.Layouts,
			ThirtyThirdTileCollection.Layouts,
			ThirtyFourthTileCollection.Layouts,
			ThirtyFifthTileCollection.Layouts,
			ThirtySixthTileCollection.Layouts,
			ThirtySeventhTileCollection.Layouts,
			ThirtyEighthTileCollection.Layouts,
			ThirtyNinthTileCollection.Layouts,
			FourtythTileCollection.Layouts,
			FourtyFirstTileCollection.Layouts,
			FourtySecondTileCollection.Layouts,
			FourtyThirdTileCollection.Layouts,
			FourtyFourthTileCollection.Layouts,
			FourtyFifthTileCollection.Layouts,
			FourtySixthTileCollection.Layouts,
			FourtySeventhTileCollection.Layouts,
			FourtyEighthTileCollection.Layouts,
			FourtyNinthTileCollection.Layouts,
			FiftythTileCollection.Layouts,
			FiftyFirstTileCollection.Layouts,
			FiftySecondTileCollection.Layouts,
			FiftyThirdTileCollection.Layouts,
			FiftyFourthTileCollection.Layouts
		};
        // For example, if the first set holds 30 layouts they become levels 0 to 29, and the
        // second set starts at 30.
        int i = 0;
        for (var group = 0; group < layoutSets.Length; group ++)
		{
			var layoutSet = layoutSets [group];
			for(var level = 0; level < layoutSet.Length; level ++)
			{
				Levels.Add(new Level(i, layoutSet[level], 0, 0));
				i++;
			}
		}
    }

	#region Unity lifecycle
	void OnApplicationPause(bool pauseStatus)
    {
    }
	#endregion

    /// <summary>
    /// Tracking is set up first; the consent handler and the 15-second backup both lead to
    /// InitFlowAll, and InitGame runs whatever the consent state.
    /// </summary>
    public void Start()
    {
        Kochava.Tracker.Initialize();
        Kochava.Tracker.SetAttributionHandler(MyAttributionHandler);
        Kochava.Tracker.SetConsentStatusChangeHandler(MyConsentStatusChangeHandler);
        
        // The callback comes back asynchronously, so the identity link and the app_launch event
        // are sent whenever the advertising ID arrives, not in order with the code below.
        Application.RequestAdvertisingIdentifierAsync(
           delegate (string advertisingId, bool trackingEnabled, string error)
           {
               Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
               
               Kochava.Tracker.SetIdentityLink(new Dictionary<string, string> { { "device-id", advertisingId } });
               Debug.Log("Sending App Launch Event");
               PlayerStat player = new PlayerStat();
               player.SendEvent("app_launch");

           });

        // A grant stored on an earlier launch lets the SDKs start at once; otherwise they wait for
        // the consent handler or the backup.
        CanCollectUserData = PlayerPrefs.GetString("CanCollectUserData") == "true";
        Debug.Log(CanCollectUserData);
        if (CanCollectUserData)
        {
            Debug.Log("Going to InitFlowAll");
            InitFlowAll();
        }

        Debug.Log("about to init game");
        InitGame();
        Debug.Log("about to backup init");
        // if init flow all hasn't been called in 15 seconds initiated what we have
        StartCoroutine(BackupInitFlowAll());
    }
    /// <summary>
    /// After 15 seconds, starts the SDKs unless the consent dialog is open or consent is still
    /// required and not granted.
    /// </summary>
    IEnumerator BackupInitFlowAll()
    {
        Debug.Log("Starting backup init flow all");
        yield return new WaitForSeconds(15);
        Debug.Log("fifteen seconds, checking consent");
        // While the consent dialog is open, or consent is required and not granted, the backup
        // leaves starting the SDKs to the consent check and ConsentResponded.
        if (ConsentInitialized || (Kochava.Tracker.GetConsentRequired() && !Kochava.Tracker.GetConsentGranted()))
        {
            // leave if it's in progress
            yield break;
        }
        Debug.Log("going to initflowall in backup");
        InitFlowAll();
    }

    /// <summary>
    /// Posts the cached lastUpdated stamp with cache use and cache-as-backup turned on, and routes
    /// the reply to onLevelsLoaded or the error to onLevelsFailed; prefixing string.Empty turns a
    /// null stamp into an empty string.
    /// </summary>
    void DownloadAndProcessTiles(string lastUpdated)
    {
        Dictionary<string, object> options = new Dictionary<string, object>() { { "lastUpdated", string.Empty + lastUpdated } };
        loadLevels = LeanLoader.load(backendUrl + LevelsEndPoint, new LLOptions()
                 .setOnLoad(onLevelsLoaded)
                 .setUseCacheAsBackup(true)
                 .setUseCache(true)
                 .setPostParams(options)
                 .setOnError(onLevelsFailed)
                 );
    }

    /// <summary>
    /// Parses the PlayerPrefs entry stored under the request URL; when nothing parses, the stamp
    /// sent is "0".
    /// </summary>
    void InitCacheAndProcessLevels()
    {
        // check cached version
        string cachedJson = PlayerPrefs.GetString(backendUrl + LevelsEndPoint);
        JSONNode cachedRoot = JSON.Parse(cachedJson);

        string lastUpdated = "0";

        if (cachedRoot != null)
        {
            // store global var to avoid multiple parses
            levelsJson = cachedRoot;
            // SimpleJSON converts the node to a string here; a missing key makes the stamp sent
            // null or empty.
            lastUpdated = cachedRoot["lastUpdated"];
        }


        DownloadAndProcessTiles(lastUpdated);
    }

    /// <summary>
    /// str is null when called from the backup path; passing null to both loaders makes them fall
    /// back to the cached levelsJson if one exists.
    /// </summary>
    void onLevelsFailed(string str)
    {
        LastUpdatedJson = "failed";
        PlayerStat player = new PlayerStat();
        player.type = str;
        player.SendEvent("levels_load_failed");
        loadWorldsFromJson(null);
        loadLevelsFromJson(null);
        LoadMap();
    }

    /// <summary>
    /// When the text does not parse, no worlds or levels are merged, and LoadMap opens the map only
    /// if an earlier merge already set InitCompleted.
    /// </summary>
    void onLevelsLoaded(string str)
    {
        PlayerStat player = new PlayerStat();
        JSONNode root = JSON.Parse(str);
        JSONNode levelsArray = null;
        JSONNode worldsArray = null;

        if (root != null)
        {
             levelsArray = root["levels"];
             worldsArray = root["worlds"];
            string lastUpdated = root["lastUpdated"];
            player.type = lastUpdated;
            player.SendEvent("levels_load_success");
            // An empty or missing stamp leaves the previous LastUpdatedJson in place.
            if (lastUpdated != null && lastUpdated != String.Empty)
            {
                LastUpdatedJson = lastUpdated;
            }
            loadWorldsFromJson(worldsArray);
            loadLevelsFromJson(levelsArray);
        }
        LoadMap();
    }

    /// <summary>
    /// Opens the map only when it is not already loaded, no consent dialog is open and the level
    /// merge has finished.
    /// </summary>
    public void LoadMap()
    {
        Debug.Log(InitCompleted);
        Debug.Log(Levels.Count);

        if (!MapLoaded && !ConsentInitialized && InitCompleted)
        {
            // Count - 2 skips the placeholder world that loadWorldsFromJson appends last.
            var standardWorld = Instance.WorldSet[Instance.WorldSet.Count - 2];
            int endLevel = standardWorld.EndLevel;
            int lastPassedLevel = 0;
            // This keeps the highest beaten level, not the first gap: with levels 1 to 3 and 5
            // beaten, lastPassedLevel becomes 5 and the map starts at 6.
            for (var i = 1; i <= endLevel; i++)
            {
                // if level has a time of at least 1, that means they beat it, thus unlocks the level...
                if (_mapProgressManager.LoadLevelTime(i) >= 1)
                {
                    lastPassedLevel = i;
                }
            }
            // next level in line!
            lastPassedLevel++;

            var levelParams = new Dictionary<string, string>
            {
                { "lastUnlockedLevel", lastPassedLevel.ToString() },
                { "level", lastPassedLevel.ToString() }
            };

            Scenes.Load("1", levelParams);


            // Clearing InitCompleted means another map load needs another completed merge first.
            MapLoaded = true;
            InitCompleted = false;
        }
    }

    public void MyConsentStatusChangeHandler()
    {
        Debug.Log("PC: Consent Status Changed");

        CheckConsent();
    }

    /// <summary>
    /// Fetches the test endpoint and hands its first layout to the game through onLevelLoaded.
    /// </summary>
    public void DownloadLevel()
    {
        loadLevels = LeanLoader.load(backendUrl + TestLevelsEndPoint, new LLOptions()
                            .setOnLoad(onLevelLoaded));
    }


    /// <summary>
    /// Acts only on a nonzero multiple of 30, copying the world that ends at that level to a new
    /// world past all built-in level numbers.
    /// </summary>
    public void moveWorldToBack(int levelNum)
    {
        if (levelNum % 30 == 0 && levelNum != 0)
        {
            // logic for moving standard world to the back
            var standardWorld = WorldSet[(levelNum / 30) - 1];

            // offset by all standard worlds so that they are effectively different from the standard ones
            int worldStartLevel = standardWorld.StartingLevel + (30 * maxWorldCount);

            // Keeps the source world's span: EndLevel 60 gives 60 - 31 + 181 = 210.
            int worldEndLevel = standardWorld.EndLevel - standardWorld.StartingLevel + worldStartLevel;

            WorldType newWorldType = new WorldType(standardWorld.Name, worldStartLevel, worldEndLevel, WorldSet.Count);
            // Inserted just before the last entry, so the placeholder world stays last.
            WorldSet.Insert(WorldSet.Count - 1, newWorldType);

            for (int i = standardWorld.StartingLevel; i <= standardWorld.EndLevel; i++)
            {
                // Each copy goes in at the next number, shifting later entries up by one; after
                // copying levels 31 to 60, worldStartLevel has reached 211.
                Levels.Insert(worldStartLevel, new Level(worldStartLevel, Levels[i].layout, Levels[i].avgTime, Levels[i].topTime));
                worldStartLevel++;
            }

            // technically stall levels. do this so that the height of the screen can be determined.
            WorldType stallLevelsWorld = WorldSet[WorldSet.Count - 1];
            // Continuing the example, the placeholder world is moved to 213 to 214 and renumbered
            // to the new world count.
            stallLevelsWorld.StartingLevel = worldStartLevel + 2;
            stallLevelsWorld.EndLevel = worldStartLevel + 3;
            stallLevelsWorld.Number = WorldSet.Count;

        }

    }

    /// <summary>
    /// Falls back to the cached worlds when the given array is missing or empty, merges server
    /// worlds, and, if that left exactly the built-in worlds, appends rotated copies plus a
    /// placeholder.
    /// </summary>
    private void loadWorldsFromJson(JSONNode worldsArray)
    {
        if (worldsArray == null || worldsArray.AsArray == null || worldsArray.AsArray.Count <= 0)
        {
            if (levelsJson != null)
            {
                worldsArray = levelsJson["worlds"];
            }
        }

        


        // Numbering for extra worlds continues after the last world's EndLevel.
        int prevLevelEnd = WorldSet[WorldSet.Count - 1].EndLevel;
        int count = WorldSet.Count;
        if (worldsArray != null)
        {
            for (int i = 0; i < worldsArray.AsArray.Count; i++)
            {
                count = WorldSet.Count;
                if (worldsArray[i] != null && worldsArray[i]["name"] != null)
                {
                    WorldType ws = new WorldType(worldsArray[i]);

                    prevLevelEnd = ws.EndLevel;
                    int worldNum = ws.Number;
                    // only add world if it has been developed
                    if (Levels.Count >= ws.EndLevel && (WorldSet.Count < worldNum || WorldSet[worldNum - 1].Number != worldNum))
                    {
                        if (WorldSet.Count < worldNum) {
                            WorldSet.Add(ws);
                         }
                        else
                        {
                            WorldSet.Insert(worldNum - 1, ws);
                        }
                    }
                }
            }
        }


        // This branch runs only when the count equals the built-in world count, which includes the
        // case where no server world was added.
        if (WorldSet.Count == maxWorldCount)
        {
            int lastPassedLevelNumber = 1;
            IMapProgressManager mapProgressManager = new PlayerPrefsMapProgressManager();
            // Counts consecutive beaten levels from 1 and stops at the first gap, unlike the
            // highest-level scan in LoadMap.
            for (var i = 1; mapProgressManager.LoadLevelTime(i) >= 1; i++)
            {
                lastPassedLevelNumber = i;
            }

            // don't go past "new" levels
            int originalCount = lastPassedLevelNumber / 30;
            // game isn't "feast or famine", so just starting adding levels but rotate with the stable world sets
            for (int i = 0; i < originalCount; i++)
            {

                // Example: with prevLevelEnd 150 and WorldSet[0] spanning 1 to 30, the copy spans
                // 151 to 180, and the next one starts at 181.
                int worldStartLevel = prevLevelEnd + 1;
               
                int worldEndLevel = WorldSet[i % maxWorldCount].EndLevel - WorldSet[i % maxWorldCount].StartingLevel + worldStartLevel;
                prevLevelEnd = worldEndLevel;
                count++;
                WorldType ws = new WorldType(WorldSet[i % maxWorldCount].Name, worldStartLevel, worldEndLevel, count);
                WorldSet.Add(ws);
            }

            string disabledName = "Coming Soon!";
            if (LastUpdatedJson == "failed")
            {
                disabledName = "Offline Mode";
            }

            // add stall levels
            WorldType stallLevelWorld = new WorldType(disabledName, prevLevelEnd + 2, prevLevelEnd + 3, count + 1);
            WorldSet.Add(stallLevelWorld);
        }
    }

    /// <summary>
    /// Applies server level entries onto Levels, using the cached levels when the given array is
    /// missing or empty, then appends copies of earlier levels and sets InitCompleted, which
    /// LoadMap needs.
    /// </summary>
    private void loadLevelsFromJson(JSONNode levelsArray)
    {
        if (levelsArray == null || levelsArray.AsArray == null || levelsArray.AsArray.Count <= 0)
        {
            if (levelsJson != null)
            {
                levelsArray = levelsJson["levels"];
            }
        }

        if (levelsArray != null)
        {
            for (int i = 0; i < levelsArray.AsArray.Count; i++)
            {
                int levelNumber = levelsArray[i]["level"].AsInt;
                int topTime = levelsArray[i]["topTime"].AsInt;
                int avgTime = levelsArray[i]["avgTime"].AsInt;

                if (levelsArray[i]["tiles"] != null)
                {
                    // New layouts are appended at the list end, which is index levelNumber only
                    // when levelNumber equals Levels.Count; otherwise the layout of the existing
                    // entry is replaced.
                    if (Levels.Count <= levelNumber)
                    {
                        Levels.Add(new Level(levelNumber, ProcessLevel(levelsArray[i]["tiles"].AsArray), avgTime, topTime));
                    }
                    else
                    {
                        Levels[levelNumber].levelNumber = levelNumber;
                        Levels[levelNumber].layout = ProcessLevel(levelsArray[i]["tiles"].AsArray);
                    }

                }
                // maybe update time since it can be different
                if (avgTime > 0 && topTime > 0 && levelNumber < Levels.Count)
                {
                    Levels[levelNumber].levelNumber = levelNumber;
                    Levels[levelNumber].topTime = topTime;
                    Levels[levelNumber].avgTime = avgTime;
                }

            }
        }
        // copy past levels until we have enough levels for current world
        int part = maxWorldCount * 30;
        // Walks up to the second-to-last world's EndLevel and appends a copy of Levels[i % part]
        // for each existing entry with a nonzero level number; index 160 copies level 10.
        for (int j = WorldSet[WorldSet.Count - 2].EndLevel, i = part; i < j; i++)
        {
            if (Levels[i].levelNumber != 0)
            {
                Levels.Add(new Level(i, Levels[i % part].layout, Levels[i % part].avgTime, Levels[i % part].topTime));
            }
        }
        InitCompleted = true;
    }


    /// <summary>
    /// Parses the test response, builds the first entry's tiles and passes them to
    /// Game.Instance.TestLevel.
    /// </summary>
    void onLevelLoaded(string str)
    {
        JSONNode root = JSON.Parse(str);
        JSONNode tilesArray = root[0]["tiles"].AsArray;
        Vector2[][] tiles = ProcessLevel(tilesArray);
        Game.Instance.TestLevel(tiles);
    }


    /// <summary>
    /// Turns a JSON array of arrays into a jagged Vector2 array with the same row lengths; an empty
    /// input gives an empty result.
    /// </summary>
    public Vector2[][] ProcessLevel(JSONNode tiles)
    {

        Vector2[][] returnTiles = new Vector2[tiles.Count][];
        for (int i = 0; i < tiles.Count; i++)
        {

            JSONArray tilesArray = tiles[i].AsArray;
            Vector2[] tilesRow = new Vector2[tilesArray.Count];
            for (int j = 0; j < tilesArray.Count; j++)
            {
                tilesRow[j] = tilesArray[j].ToVector2();
            }
            returnTiles[i] = tilesRow;
        }

        return returnTiles;
    }

    /// <summary>
    /// Returns 0 for numbers outside Levels, otherwise the sum of row lengths, so rows of 3 and 5
    /// tiles give 8.
    /// </summary>
    public int GetTotalTiles(int levelNumber)
    {
        if (levelNumber >= Levels.Count || levelNumber < 0)
        {
            return 0;
        }
        Vector2[][] tileLayout = Levels[levelNumber].layout;

        int num = 0;
        foreach (Vector2[] row in tileLayout)
        {
            num = num + row.Length;
        }

        return num;
    }

    /// <summary>
    /// Accepts world numbers from 0 up to and including WorldSet.Count.
    /// </summary>
    public bool IsWorldAvailable(int worldNumber)
    {
        bool retVal = true;
        if (worldNumber < 0 || worldNumber > WorldSet.Count)
        {
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Accepts 1 to Levels.Count - 1; index 0 is never available.
    /// </summary>
    public bool IsLevelAvailable(int levelNumber)
    {
        bool retVal = true;
        if (levelNumber < 1 || levelNumber >= Levels.Count)
        {
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Returns 0 outside the list, the stored time when it is above 1, and defaultTopTime
    /// otherwise.
    /// </summary>
    public int topTime(int levelNumber)
    {
        if (levelNumber >= Levels.Count || levelNumber < 0)
        {
            return 0;
        }
        if (Levels[levelNumber].topTime > 1)
        {
            return Levels[levelNumber].topTime;
        }

        return defaultTopTime;
    }

    /// <summary>
    /// Same rules as topTime, using avgTime and defaultAvgTime.
    /// </summary>
    public int avgTime(int levelNumber)
    {
        if (levelNumber >= Levels.Count || levelNumber < 0)
        {
            return 0;
        }
        if (Levels[levelNumber].avgTime > 1)
        {
            return Levels[levelNumber].avgTime;
        }
        return defaultAvgTime;
    }

    public void SetLevelsMap(LevelSelector levelSelector)
    {
        GameLevelSelector = levelSelector;        
    }

    /// <summary>
    /// Sizes the bar from the background width times the request progress, so a width of 400 at
    /// 0.25 progress gives 100; it is 0 when no request exists.
    /// </summary>
    void Update()
    {
        if (ProgressBarBackground && ProgressBarPerecent)
        {
            Vector2 sizeDelta = ProgressBarBackground.sizeDelta;
            if (loadLevels != null)
            {
                sizeDelta.x = sizeDelta.x * loadLevels.progress;
            }
            else
            {
                sizeDelta.x = 0;
            }
            ProgressBarPerecent.sizeDelta = sizeDelta;
        }
    }

    public void MyAttributionHandler(string attributionData)
    {
        Debug.Log("Received attribution data: " + attributionData);
    }

    /// <summary>
    /// Clears ConsentInitialized before calling LoadMap, since that flag would otherwise keep the
    /// map closed.
    /// </summary>
    public void ConsentResponded()
    {
        ConsentInitialized = false;
        Destroy(ConsentDialog);
        Kochava.Tracker.SetConsentGranted(true);
        CanCollectUserData = true;
        InitFlowAll();
        LoadMap();
    }

    /// <summary>
    /// Starts the SDKs if consent is not required or is already granted, opens the consent dialog
    /// if a prompt is due, and otherwise grants consent and starts the SDKs.
    /// </summary>
    private void CheckConsent()
    {
        // Appropriately handle close confirmations and consent changes from the Kochava consent dialog
        string consentPartners = Kochava.Tracker.GetConsentPartnersJson();

        if (!Kochava.Tracker.GetConsentRequired() || Kochava.Tracker.GetConsentGranted())
        {
            if (ConsentInitialized == false)
            {
                ConsentInitialized = false;
                // Start your SDKs now that you have consent
                InitFlowAll();
                CanCollectUserData = true;

            }
        }
        else if (Kochava.Tracker.GetConsentShouldPrompt())
        {

            Kochava.Tracker.SetConsentPrompted();

            // The prefab comes from Resources; ConsentInitialized then holds back LoadMap and the
            // backup until ConsentResponded.
            ConsentDialog = Instantiate(Resources.Load("Consent/ConsentDialog", typeof(GameObject))) as GameObject;
            ConsentInitialized = true;

        }
        else
        {
            ConsentInitialized = false;

            Kochava.Tracker.SetConsentGranted(true);
            CanCollectUserData = true;
            // Start your SDKs now that you have consent
            InitFlowAll();
        }
    }

	/// <summary>
	/// Can run from Start, CheckConsent, ConsentResponded and the backup; GameAnalytics is
	/// initialized only if its flag shows no earlier call, and the Facebook SDK is initialized or,
	/// if ready, activated.
	/// </summary>
	private void InitFlowAll()
    {

        // Stored so the next launch can start the SDKs straight from Start.
        PlayerPrefs.SetString("CanCollectUserData", "true");

        if (!GameAnalytics._hasInitializeBeenCalled)
        {
            GameAnalytics.Initialize();
        }
        AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
        AppLovin.InitializeSdk();

        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

	/// <summary>
	/// Both messaging handlers only log; InitLevels removes and re-adds them so they are attached
	/// once.
	/// </summary>
	public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
        Debug.Log("com.pro.mahjong.games.free.solitaire.tiles.puzzle Received Registration Token");
	}

	public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		Debug.Log("com.pro.mahjong.games.free.solitaire.tiles.puzzle Received a new message from: " + e.Message.From);
	}
}
