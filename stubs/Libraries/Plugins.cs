// Stand-ins for Xam.Plugin.Connectivity and Xam.Plugin.SimpleAudioPlayer (not served for this framework):
// the network state read from the machine's interfaces, and a sound-device stand-in that reports what it plays.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation
    {
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.OperationalStatus != OperationalStatus.Down && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
