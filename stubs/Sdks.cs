// Stand-ins for the SDKs the game starts: Facebook, GameAnalytics, AppLovin, Kochava and NativeDialog. They
// print what they are asked to do; none of them reaches a server.
namespace Facebook.Unity
{
    public static class FB
    {
        private static Action<bool> onHideUnity;

        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete, Action<bool> onHideUnity)
        {
            FB.onHideUnity = onHideUnity;
            IsInitialized = true;
            Console.WriteLine("FB: initialized");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Console.WriteLine("FB: app activated");

        /// <summary>Plays the Facebook overlay: it hides the game (false) or gives it back (true).</summary>
        public static void SetGameShown(bool isGameShown) => onHideUnity?.Invoke(isGameShown);
    }
}

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static bool _hasInitializeBeenCalled;

        public static void Initialize()
        {
            _hasInitializeBeenCalled = true;
            Console.WriteLine("GameAnalytics: initialized");
        }
    }
}

public static class AppLovin
{
    public static void SetSdkKey(string sdkKey) => Console.WriteLine("AppLovin: SDK key " + sdkKey);

    public static void InitializeSdk() => Console.WriteLine("AppLovin: SDK initialized");

    public static void ShowAd() => Console.WriteLine("AppLovin: banner shown");

    public static void HideAd() => Console.WriteLine("AppLovin: banner hidden");

    public static void PreloadInterstitial() => Console.WriteLine("AppLovin: interstitial loaded");
}

namespace Kochava
{
    /// <summary>Consent is required when KOCHAVA_CONSENT_REQUIRED=1; the status handler is called once it is set.</summary>
    public static class Tracker
    {
        private static bool consentRequired, consentGranted, consentPrompted;

        public static void Initialize()
        {
            consentRequired = Environment.GetEnvironmentVariable("KOCHAVA_CONSENT_REQUIRED") == "1";
            consentGranted = consentPrompted = false;
            Console.WriteLine("Kochava: initialized");
        }

        /// <summary>No campaign brought this install, so the attribution is an organic one.</summary>
        public static void SetAttributionHandler(Action<string> handler) => handler("{\"attribution\":\"false\"}");

        public static void SetConsentStatusChangeHandler(Action handler) => handler();

        public static void SetIdentityLink(Dictionary<string, string> identities) => Console.WriteLine("Kochava: identity " + string.Join(", ", identities));

        public static void SendEvent(string eventName, string eventInfo) => Console.WriteLine("Kochava: event " + eventName + " " + eventInfo);

        public static string GetConsentPartnersJson() => "[]";

        public static bool GetConsentRequired() => consentRequired;

        public static bool GetConsentGranted() => consentGranted;

        public static bool GetConsentShouldPrompt() => consentRequired && !consentGranted && !consentPrompted;

        public static void SetConsentPrompted() => consentPrompted = true;

        public static void SetConsentGranted(bool isGranted)
        {
            consentGranted = isGranted;
            Console.WriteLine("Kochava: consent granted " + isGranted);
        }
    }
}

public class NativeDialog
{
    private readonly string title, message;
    private string url;

    public NativeDialog(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public void SetUrlString(string url) => this.url = url;

    /// <summary>Shows the dialog; its button opens the URL.</summary>
    public void init()
    {
        Console.WriteLine("Dialog: " + title + ": " + message);
        UnityEngine.Application.OpenURL(url);
    }
}
