using System;

namespace Assets.Scripts.Ads
{
    /// <summary>
    /// Shows the banner and loads interstitials through AppLovin.
    /// </summary>
    public class GameAdManager
    {
        private static GameAdManager _instance;

        public static GameAdManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameAdManager();
                }
                return _instance;
            }
        }

        public void loadAvailableBanner()
        {
            AppLovin.ShowAd();
        }

        /// <summary>
        /// Shows the banner anew and loads an interstitial, then calls the callback when one is given.
        /// </summary>
        public void refreshBannerAndLoadAd(Action callback)
        {
            AppLovin.HideAd();
            AppLovin.ShowAd();
            AppLovin.PreloadInterstitial();
            if (callback != null)
            {
                callback();
            }
        }
    }
}
