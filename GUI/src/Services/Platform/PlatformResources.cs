/*
 * Shared fonts and page padding, built once when the class is first used. Device.OnPlatform takes
 * values in the order iOS, Android, Windows Phone, so Header is 16, 16 and 26 respectively, while
 * Title is 42 everywhere.
 */
using Xamarin.Forms;

namespace GUI.Services.Platform
{
    public static class PlatformResources
    {
        public static readonly Font Title = Font.SystemFontOfSize(42);
        public static readonly Font Header = Font.SystemFontOfSize(Xamarin.Forms.Device.OnPlatform<int>(16, 16, 26));
        public static readonly Font Subheader = Font.SystemFontOfSize(Xamarin.Forms.Device.OnPlatform<int>(12, 14, 24));
        public static readonly Font Standard = Font.SystemFontOfSize(Xamarin.Forms.Device.OnPlatform<int>(12, 12, 22));
        public static readonly Font Small = Font.SystemFontOfSize(Xamarin.Forms.Device.OnPlatform<int>(10, 10, 16));
        public static readonly Font Button = Font.SystemFontOfSize(Xamarin.Forms.Device.OnPlatform<int>(11, 11, 18));

        public static readonly Thickness DefaultPageBody = new Thickness(40);
    }
}
