/*
 * Reports the main screen's scaled size from Device.Info, or an empty DisplayInfo when Device.Info
 * is null.
 */
using Xamarin.Forms;

namespace GUI.Services
{
    public struct DisplayInfo
    {
        public double DIPWidth { get; set; }
        public double DIPHeight { get; set; }
        /// <summary>
        /// The zero-size default counts as empty, and so does a negative side.
        /// </summary>
        public bool IsEmpty => DIPWidth <= 0 || DIPHeight <= 0;
    }

    public static class DeviceInformation
    {
        /// <summary>The main display's size in device-independent units.</summary>
        public static DisplayInfo GetMainDisplayInfo() => Device.Info == null ? new DisplayInfo()
            : new DisplayInfo { DIPWidth = Device.Info.ScaledScreenSize.Width, DIPHeight = Device.Info.ScaledScreenSize.Height };
    }

}
