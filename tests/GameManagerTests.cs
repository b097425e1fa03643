/*
 * Launches the game the way the engine would, once or more per test, and checks what it logs and
 * what state GameManager ends in. All tests share one temporary folder, one free loopback port and
 * one HTTP backend started on them by Backend.Start, which answers from files the tests write into
 * that folder. The constructor restores those files, PlayerPrefs and the consent variable before
 * each test. Launch resets the engine and the singleton and adds the Game and GameManager
 * components, then Frames steps game time until a condition holds. Assertions read the console
 * output captured since that launch, and parallel runs are off because tests share the console,
 * PlayerPrefs, environment variables and backend files.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Plugins.SmartLevelsMap.Scripts;
using Facebook.Unity;
using Firebase.Messaging;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test is a launch of the game, as Unity makes it, against the backend stand-in on a free port.
public class GameManagerTests
{
    /// <summary>
    /// Default levels.json body. The world "Server" (number 6, levels 151 to 180) follows the five
    /// bundled worlds. Levels 5 and 6 carry times only, and level 6 keeps its zeros. Levels 216 and
    /// 1000 bring tiles: three plus one gives 4 tiles, and two gives 2. They land at indexes 216
    /// and 217, after the 216 bundled levels. lastUpdated 77 is what the next launch sends back.
    /// </summary>
    const string ServerLevels = "{\"lastUpdated\": \"77\", \"worlds\": [{\"name\": \"Server\", \"startingLevel\": 151, \"endLevel\": 180, \"number\": 6}], \"levels\": ["
        + "{\"level\": 5, \"topTime\": 40, \"avgTime\": 90}, {\"level\": 6, \"topTime\": 40, \"avgTime\": 0},"
        + "{\"level\": 216, \"topTime\": 30, \"avgTime\": 60, \"tiles\": [[[0, 0], [2, 0], [4, 0]], [[1, 0]]]}, {\"level\": 1000, \"topTime\": 0, \"avgTime\": 0, \"tiles\": [[[0, 0], [2, 0]]]}]}";
    /// <summary>
    /// The backend serves levels.json and mahjongtest.json from this folder, and config.json is
    /// written here too.
    /// </summary>
    static readonly string data = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Binding port 0 lets the system pick a free port, which is released again so the backend can
    /// bind it.
    /// </summary>
    static readonly int port = FreePort();
    static readonly HttpListener backend = Backend.Start(port, data);
    static readonly string backendUrl = "http://127.0.0.1:" + port + "/";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty capture of
    /// console output.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    GameManager manager;

    /// <summary>
    /// Runs before every test, undoing what earlier tests changed: saved prefs, a required-consent
    /// flag, or a deleted or replaced levels.json.
    /// </summary>
    public GameManagerTests()
    {
        Console.SetOut(log);
        PlayerPrefs.DeleteAll();
        Environment.SetEnvironmentVariable("KOCHAVA_CONSENT_REQUIRED", null);
        Serve(ServerLevels);
        // Test level with two groups, of 2 and 3 tiles, for 5 tiles in all; the board test expects
        // z 0 for the first group and 1 for the second.
        File.WriteAllText(Path.Combine(data, "mahjongtest.json"), "[{\"tiles\": [[[0, 0], [2, 0]], [[1, 1], [3, 1], [5, 1]]]}]");
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    static void Serve(string levels)
    {
        string file = Path.Combine(data, "levels.json");
        // With no file the backend answers 404, which the offline test expects in the failure
        // event.
        if (levels == null)
        {
            File.Delete(file);
        }
        else
        {
            File.WriteAllText(file, levels);
        }
    }

    static string Config(string extra = "", string url = null)
    {
        string file = Path.Combine(data, "config.json");
        File.WriteAllText(file, "{\"prod_url\": \"" + (url ?? backendUrl) + "\"" + extra + "}");
        return file;
    }

    /// <summary>
    /// Order matters. The engine and the singleton are cleared so the new GameManager is a fresh
    /// instance. The log is cleared so Count sees only this launch. REMOTE_CONFIG is set before the
    /// components are added, and null means remote config never answers.
    /// </summary>
    GameManager Launch(string remoteConfig)
    {
        Engine.Reset();
        GameManager.Instance = null;
        log.GetStringBuilder().Clear();
        Environment.SetEnvironmentVariable("REMOTE_CONFIG", remoteConfig);
        new GameObject("Game").AddComponent<Game>();
        // The lambda fills the serialized fields before Awake runs, as a scene would.
        manager = new GameObject("GameManager").AddComponent<GameManager>(m =>
        {
            m.TipText = new GameObject("TipText").AddComponent<Text>();
            m.VersionText = new GameObject("VersionText").AddComponent<Text>();
            // Width 200 is the full bar; the progress test expects Percent to reach this width
            // once loading is done.
            m.ProgressBarBackground = new GameObject("Background").AddComponent<RectTransform>(r => r.sizeDelta = new Vector2(200, 10));
            m.ProgressBarPerecent = new GameObject("Percent").AddComponent<RectTransform>();
        });
        return manager;
    }

    string Log
    {
        get
        {
            // Console.SetOut wraps the writer in a synchronized writer that locks on itself, so
            // holding that lock keeps other threads from writing while the text is copied.
            lock (Console.Out)
            {
                return log.ToString();
            }
        }
    }

    /// <summary>
    /// Escaping makes dots and parentheses match literally; only output since the last Launch is
    /// counted.
    /// </summary>
    int Count(string text) => Regex.Matches(Log, Regex.Escape(text)).Count;

    // InitLevels has had its answer.
    bool Loaded() => Count("Kochava: event levels_load_") == 1;

    /// <summary>
    /// Each pass advances game time by seconds and sleeps 1 ms so background downloads can
    /// progress. It stops at 20 s of real time and then asserts with the log as the failure
    /// message. With 0.5 s steps, game time passes 16 after 33 steps.
    /// </summary>
    void Frames(Func<bool> until, float seconds = 0.005f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!until() && clock.Elapsed.TotalSeconds < 20)
        {
            Engine.Step(seconds);
            Thread.Sleep(1);
        }
        Assert.True(until(), Log);
    }

    [Fact]
    public void LaunchShowsTipAndVersionSetsVolumeAndStartsFacebook()
    {
        PlayerPrefs.SetInt("sound_on", 0);
        Launch(null);
        Engine.Step(0.02f);
        // tips is private, so it is read by reflection.
        string[] tips = (string[])typeof(GameManager).GetField("tips", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        Assert.Contains(manager.TipText.text, tips);
        Assert.Equal("v 2.4", manager.VersionText.text);
        Assert.Equal(0, AudioListener.volume);
        Assert.True(FB.IsInitialized);
        Assert.Contains("FB: app activated", Log);
    }

    [Fact]
    public void RemoteConfigValuesAreApplied()
    {
        // server_levels_end_point moves the levels request to /newlevels. The default times apply
        // to level 1, which has no server entry.
        Launch(Config(", \"server_levels_end_point\": \"newlevels\", \"showAdsLevel\": 5, \"showRateDialog\": 7, \"autoClueSeconds\": 3, \"defaultTopTime\": 111, \"defaultAvgTime\": 222"));
        Frames(Loaded);
        Assert.Contains("Remote data loaded and ready", Log);
        Assert.Contains("Backend: POST /newlevels", Log);
        Assert.Equal(new[] { 5, 7, 3 }, new[] { manager.ShowAdsLevel, manager.ShowRateDialog, manager.AutoClueSeconds });
        Assert.Equal(111, manager.topTime(1));
        Assert.Equal(222, manager.avgTime(1));
    }

    [Fact]
    public void FailedFetchStartsTheGameWithTheValuesActivatedBefore()
    {
        Launch(Config());
        Frames(Loaded);
        // The second config path does not exist, so the fetch fails. The prod_url activated by the
        // first launch is still used, and the log was cleared, so exactly one levels request and
        // one map load are expected.
        Launch(Path.Combine(data, "missing.json"));
        Frames(Loaded);
        Assert.Contains("Fetch encountered an error.", Log);
        Assert.Contains("Fetch failed for unknown reason", Log);
        Assert.Equal(1, Count("Backend: POST /levels"));
        Assert.Equal(1, Count("Loading scene 1"));
    }

    [Fact]
    public void BundledLevelsAreNumberedFromZeroInCollectionOrder()
    {
        // Port 1 refuses connections, leaving only the 216 bundled levels (54 × 4), whose first
        // tile's x equals their index.
        Launch(Config(url: "http://127.0.0.1:1/"));
        Frames(Loaded);
        for (int i = 0; i < 54 * 4; i++)
        {
            Assert.Equal(i, manager.Levels[i].levelNumber);
            Assert.Equal(i, manager.Levels[i].layout[0][0].x);
        }
    }

    [Theory]
    [InlineData("2.5", true)]
    [InlineData("2.4", false)]
    public void ForceUpdateShowsTheStoreDialogAndLoadingGoesOn(string version, bool shown)
    {
        // The shown version is 2.4, so only a higher forceUpdateVersion opens the dialog and store
        // link; the map loads either way.
        Launch(Config(", \"forceUpdateVersion\": " + version + ", \"gameLink\": \"market://test\""));
        Frames(Loaded);
        Assert.Equal(shown, Log.Contains("Dialog: Update required: Please visit the store!"));
        Assert.Equal(shown, Log.Contains("OpenURL market://test"));
        Assert.Contains("Loading scene 1", Log);
    }

    [Fact]
    public void DownloadedLevelsAndWorldsAreMergedCachedAndSentBack()
    {
        Launch(Config());
        Frames(Loaded);
        // No cached copy yet, so lastUpdated=0 is sent. The response is cached under the backend
        // URL plus "levels", and the second launch sends its 77.
        Assert.Equal(1, Count("Backend: POST /levels lastUpdated=0"));
        Assert.Equal("Server", manager.WorldSet[5].Name);
        Assert.Equal(6, manager.WorldSet.Count);
        Assert.Equal(new[] { 40, 90 }, new[] { manager.topTime(5), manager.avgTime(5) });
        Assert.Equal(new[] { 0, 0 }, new[] { manager.topTime(6), manager.avgTime(6) });
        Assert.Equal(new[] { 216, 4, 30 }, new[] { manager.Levels[216].levelNumber, manager.GetTotalTiles(216), manager.topTime(216) });
        Assert.Equal(new[] { 1000, 2 }, new[] { manager.Levels[217].levelNumber, manager.GetTotalTiles(217) });
        Assert.Equal(ServerLevels, PlayerPrefs.GetString(backendUrl + "levels"));
        Assert.Equal(1, Count("Loading scene 1"));

        Launch(Config());
        Frames(Loaded);
        Assert.Equal(1, Count("Backend: POST /levels lastUpdated=77"));
    }

    [Fact]
    public void ServerWorldsAreAppendedInsertedOrSkippedWhenNotDeveloped()
    {
        // Worlds arrive out of order, and Later starts at 241, beyond the 216 bundled levels.
        Serve("{\"worlds\": [{\"name\": \"Seven\", \"startingLevel\": 181, \"endLevel\": 210, \"number\": 7}, {\"name\": \"Six\", \"startingLevel\": 151, \"endLevel\": 180, \"number\": 6},"
            + "{\"name\": \"Later\", \"startingLevel\": 241, \"endLevel\": 999, \"number\": 9}]}");
        Launch(Config());
        Frames(Loaded);
        // Seven is appended, Six inserted at its number, Later skipped.
        Assert.Equal(new[] { "Six", "Seven" }, manager.WorldSet.Skip(5).Select(w => w.Name));
    }

    [Fact]
    public void OfflineLaunchUsesTheCacheElseShowsTheOfflineWorld()
    {
        Launch(Config());
        Frames(Loaded);
        // Deleting levels.json makes the next request fail, so the cached response must supply
        // world "Server".
        Serve(null);

        Launch(Config());
        Frames(Loaded);
        Assert.Equal(1, Count("Kochava: event levels_load_success 77"));
        Assert.Equal("Server", manager.WorldSet[5].Name);

        // With the cache also gone, only bundled worlds remain, ended by the offline stall world.
        PlayerPrefs.DeleteAll();
        Launch(Config());
        Frames(Loaded);
        Assert.Contains("Kochava: event levels_load_failed Response status code does not indicate success: 404", Log);
        Assert.Equal(new[] { "Offline Mode", "152", "153", "6" }, Stall());

        Serve("{\"lastUpdated\": \"78\", \"worlds\": [{\"name\": \"Later\", \"startingLevel\": 211, \"endLevel\": 240, \"number\": 9}]}");
        Launch(Config());
        Frames(Loaded);
        Assert.Equal(new[] { "Coming Soon!", "242", "243", "6" }, Stall());
    }

    string[] Stall()
    {
        WorldType stall = manager.WorldSet.Last();
        return new[] { stall.Name, stall.StartingLevel.ToString(), stall.EndLevel.ToString(), stall.Number.ToString() };
    }

    [Fact]
    public void BackupStartsTheGameAfter15SecondsWhenRemoteConfigNeverAnswers()
    {
        // Null remote config never answers. The 0.5 s steps reach the 15 s backup quickly, and no
        // backend request is made.
        Launch(null);
        Frames(() => Log.Contains("Loading scene 1"), 0.5f);
        Assert.True(Time.time > 15);
        Assert.Contains("Starting game via backup method", Log);
        Assert.DoesNotContain("Backend:", Log);
        Assert.Equal("Offline Mode", manager.WorldSet.Last().Name);
    }

    [Fact]
    public void MapOpensOnceAtTheLevelAfterTheHighestBeaten()
    {
        // Levels 1, 2 and 5 have stored times. The map opens at 6, one past the highest, though 3
        // and 4 are unbeaten.
        foreach (int level in new[] { 1, 2, 5 })
        {
            PlayerPrefs.SetInt("Level." + level + ".Time", 50);
        }
        Launch(Config());
        Frames(Loaded);
        Assert.Equal(1, Count("Loading scene 1"));
        Assert.Equal("1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "6", "6" }, new[] { Scenes.Parameters["level"], Scenes.Parameters["lastUnlockedLevel"] });
    }

    [Fact]
    public void BeatenWorldsAreRepeatedBeforeTheStallWorld()
    {
        // Beating all 30 levels of world 1 copies it in as world 6 (levels 151 to 180), and its
        // level entries share level 1's layout object.
        for (int level = 1; level <= 30; level++)
        {
            PlayerPrefs.SetInt("Level." + level + ".Time", 50);
        }
        Launch(Config(url: "http://127.0.0.1:1/"));
        Frames(Loaded);
        WorldType repeated = manager.WorldSet[5];
        Assert.Equal(new[] { "World 1", "151", "180", "6" }, new[] { repeated.Name, repeated.StartingLevel.ToString(), repeated.EndLevel.ToString(), repeated.Number.ToString() });
        Assert.Equal(new[] { "Offline Mode", "182", "183", "7" }, Stall());
        Assert.Equal(151, manager.Levels[217].levelNumber);
        Assert.Same(manager.Levels[1].layout, manager.Levels[217].layout);
        Assert.Equal("31", Scenes.Parameters["level"]);
    }

    [Fact]
    public void ConsentDialogHoldsTheMapUntilAnswered()
    {
        // With consent required and not yet stored, the dialog is created and the map, ad SDK and
        // 15 s backup all wait. Level 1 must not be added twice.
        Environment.SetEnvironmentVariable("KOCHAVA_CONSENT_REQUIRED", "1");
        Launch(Config());
        Frames(Loaded);
        Assert.Equal("ConsentDialog(Clone)", manager.ConsentDialog.name);
        Assert.DoesNotContain("Loading scene 1", Log);
        Assert.DoesNotContain("AppLovin: SDK initialized", Log);
        Frames(() => Time.time > 16, 0.5f);
        Assert.DoesNotContain("going to initflowall in backup", Log);
        Assert.Single(manager.Levels, level => level.levelNumber == 1);

        // Answering destroys the dialog, so it tests false, then grants consent and starts the
        // SDKs and the map.
        manager.ConsentResponded();
        Assert.False(manager.ConsentDialog);
        Assert.True(Kochava.Tracker.GetConsentGranted());
        Assert.Contains("AppLovin: SDK initialized", Log);
        Assert.Equal(1, Count("Loading scene 1"));
    }

    [Fact]
    public void ConsentFromAnEarlierLaunchStartsTheSdksInStart()
    {
        // Consent stored by an earlier launch skips the dialog and starts the SDKs in the first
        // frames.
        PlayerPrefs.SetString("CanCollectUserData", "true");
        Environment.SetEnvironmentVariable("KOCHAVA_CONSENT_REQUIRED", "1");
        Launch(null);
        Engine.Step(0.02f);
        Assert.Contains("Going to InitFlowAll", Log);
        Assert.Contains("AppLovin: SDK initialized", Log);
    }

    [Fact]
    public void SdksStartWithoutADialogWhenNoConsentIsNeededAndAgainAfter15Seconds()
    {
        // No consent needed: it is stored as "true" at once, AppLovin initializes twice at start
        // and a third time at the 15 s backup, and GameAnalytics initializes at most once.
        Launch(null);
        Engine.Step(0.02f);
        Assert.Null(manager.ConsentDialog);
        Assert.True(GameAnalytics._hasInitializeBeenCalled);
        Assert.Equal("true", PlayerPrefs.GetString("CanCollectUserData"));
        Assert.Equal(2, Count("AppLovin: SDK initialized"));
        Frames(() => Time.time > 16, 0.5f);
        Assert.Contains("going to initflowall in backup", Log);
        Assert.Equal(3, Count("AppLovin: SDK initialized"));
        Assert.True(Count("GameAnalytics: initialized") <= 1);
    }

    [Fact]
    public void BannerIsShownAtLaunchAndRefreshedAtTheRemoteRate()
    {
        // With a 5 s refresh rate, the 11.6 s from 31 to 42.6 are expected to bring exactly two
        // more hides.
        Launch(Config(", \"bannerRefreshRate\": 5"));
        Frames(() => Time.time >= 31, 0.5f);
        Assert.Contains("AppLovin: banner shown", Log);
        int refreshed = Count("AppLovin: banner hidden");
        Frames(() => Time.time >= 42.6, 0.5f);
        Assert.Equal(refreshed + 2, Count("AppLovin: banner hidden"));
    }

    [Fact]
    public void TestLevelIsDownloadedAndLaidOutOnTheBoard()
    {
        Launch(Config());
        Frames(Loaded);
        for (int download = 0; download < 2; download++)
        {
            // Downloading twice must replace the board, not add to it: 5 children after both
            // downloads.
            manager.DownloadLevel();
            Frames(() => Count("Test level laid out: 5 tiles") == download + 1);
        }
        Transform board = Game.Instance.transform;
        Assert.Equal(5, board.childCount);
        Assert.Equal(new[] { 0f, 0f, 1f, 1f, 1f }, board.Cast<Transform>().Select(t => t.position.z));
    }

    [Fact]
    public void WorldIsCopiedToTheBackAtEvery30thLevel()
    {
        Launch(Config(url: "http://127.0.0.1:1/"));
        Frames(Loaded);
        // 31 is not a multiple of 30, so nothing changes. 30 copies world 1 into slot 5 as levels
        // 151 to 180, which reuse level 1's layout.
        manager.moveWorldToBack(31);
        Assert.Equal(6, manager.WorldSet.Count);
        manager.moveWorldToBack(30);
        WorldType copy = manager.WorldSet[5];
        Assert.Equal(new[] { 151, 180, 6 }, new[] { copy.StartingLevel, copy.EndLevel, copy.Number });
        Assert.Equal(new[] { "Offline Mode", "183", "184", "7" }, Stall());
        Assert.Equal(new[] { 151, 180 }, new[] { manager.Levels[151].levelNumber, manager.Levels[180].levelNumber });
        Assert.Same(manager.Levels[1].layout, manager.Levels[151].layout);
    }

    [Fact]
    public void QueriesStayInBounds()
    {
        Launch(Config(", \"defaultTopTime\": 111"));
        Frames(Loaded);
        int levels = manager.Levels.Count, worlds = manager.WorldSet.Count;
        // Out-of-range queries give 0 or false. Level 0 has the 2 bundled tiles, level indexes run
        // from 1 to Count - 1, and world numbers from 0 to Count. Level 1 falls back to
        // defaultTopTime 111 and avgTime 0.
        Assert.Equal(new[] { 0, 2, 0 }, new[] { manager.GetTotalTiles(-1), manager.GetTotalTiles(0), manager.GetTotalTiles(levels) });
        Assert.Equal(new[] { false, true, true, false }, new[] { 0, 1, levels - 1, levels }.Select(manager.IsLevelAvailable));
        Assert.Equal(new[] { false, true, true, false }, new[] { -1, 0, worlds, worlds + 1 }.Select(manager.IsWorldAvailable));
        Assert.Equal(new[] { 0, 111, 40, 0 }, new[] { -1, 1, 5, levels }.Select(manager.topTime));
        Assert.Equal(new[] { 0, 0, 90, 0 }, new[] { -1, 1, 5, levels }.Select(manager.avgTime));
        LevelSelector selector = new GameObject("Map").AddComponent<LevelSelector>();
        manager.SetLevelsMap(selector);
        Assert.Same(selector, manager.GameLevelSelector);
    }

    [Fact]
    public void ProgressBarFollowsTheDownload()
    {
        Launch(Config());
        // Before the download the bar is empty; after loading it matches the 200-wide background.
        Engine.Step(0.02f);
        Assert.Equal(0, manager.ProgressBarPerecent.sizeDelta.x);
        Frames(Loaded);
        Engine.Step(0.02f);
        Assert.Equal(200, manager.ProgressBarPerecent.sizeDelta.x);
    }

    [Fact]
    public void LaunchAndLoadEventsAreSentAndAttributionLogged()
    {
        Launch(Config());
        Frames(Loaded);
        Assert.Contains("Kochava: event app_launch", Log);
        Assert.Equal(1, Count("Kochava: event levels_load_success 77"));
        Assert.Contains("Received attribution data: {\"attribution\":\"false\"}", Log);
    }

    [Fact]
    public void PushHandlersLogAndFacebookOverlayPausesTheGame()
    {
        Launch(Config());
        Frames(Loaded);
        Assert.Equal(1, Count("Received Registration Token"));
        // Deliver raises a push message for the handler to log; hiding the game through Facebook
        // sets timeScale to 0, and showing it sets it back to 1.
        FirebaseMessaging.Deliver("sender-1");
        Assert.Contains("Received a new message from: sender-1", Log);
        FB.SetGameShown(false);
        Assert.Equal(0, Time.timeScale);
        FB.SetGameShown(true);
        Assert.Equal(1, Time.timeScale);
    }
}
