/*
 * Builds relative image paths for the main background and the menu and toolbar icons. Each getter
 * joins the root from GetResourcePath with a fixed UI file name. Moving the images therefore means
 * changing that one switch, and a new platform needs a case there.
 */
using Xamarin.Forms;

namespace GUI.Services.Platform
{
    public static class PlatformManager
    {
        /// <summary>
        /// Device.RuntimePlatform picks the root: Android uses Resources/drawable, iOS uses
        /// Resources, and any other platform uses Assets.
        /// </summary>
        public static string GetResourcePath()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return "Resources/drawable";
                case Device.iOS:
                    return "Resources";
                default:
                    return "Assets";
            }
        }

        public static string GetAppDefaultBackgroundImage()
        {
            // On Android this gives Resources/drawable/UI/bg_main.jpg, and on iOS it gives
            // Resources/UI/bg_main.jpg.
            return $"{GetResourcePath()}/UI/bg_main.jpg";
        }

        public static string GetAboutMenuIcon()
        {
            return $"{GetResourcePath()}/UI/about.png";
        }

        public static string GetHelpMenuIcon()
        {
            return $"{GetResourcePath()}/UI/help.png";
        }

        public static string GetStatisticsMenuIcon()
        {
            return $"{GetResourcePath()}/UI/statistics.png";
        }

        public static string GetOptionsMenuIcon()
        {
            return $"{GetResourcePath()}/UI/settings.png";
        }

        public static string GetNewGameMenuIcon()
        {
            return $"{GetResourcePath()}/UI/newGame.png";
        }

        public static string GetCountinueGameMenuIcon()
        {
            return $"{GetResourcePath()}/UI/continueGame.png";
        }

        public static string GetEnterFullScreenToolbarIcon()
        {
            // The enter and exit icons are separate files, so a full-screen toggle must swap
            // between this path and the exit path.
            return $"{GetResourcePath()}/UI/full-screen_enter.png";
        }

        public static string GetExitFullScreenToolbarIcon()
        {
            return $"{GetResourcePath()}/UI/full-screen_exit.png";
        }

        public static string GetShopMenuIcon()
        {
            return $"{GetResourcePath()}/UI/shop.png";
        }

        public static string GetStoreMenuIcon()
        {
            return $"{GetResourcePath()}/UI/store.png";
        }

        public static string GetRateAndReviewMenuIcon()
        {
            return $"{GetResourcePath()}/UI/rate-review.png";
        }

        public static string GetPrivacyPolicyMenuIcon()
        {
            return $"{GetResourcePath()}/UI/privacy.png";
        }

        public static string GetSupportMenuIcon()
        {
            return $"{GetResourcePath()}/UI/support.png";
        }

        public static string GetHomeMenuIcon()
        {
            return $"{GetResourcePath()}/UI/home.png";
        }
    }
}
