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

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        double Volume { get; set; }
        double Duration { get; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    /// <summary>
    /// A sound-device stand-in: it plays nothing, but reports each clip on the host log and raises
    /// PlaybackEnded when the clip's time has passed (WAV clips by their header, others at 16 kB a second).
    /// </summary>
    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] _clip;
        int _playing;

        public event EventHandler PlaybackEnded;
        public double Volume { get; set; } = 1.0;
        public bool IsPlaying => _playing != 0;

        public double Duration
        {
            get
            {
                if (_clip == null) return 0;
                bool wav = _clip.Length > 44 && _clip[0] == 'R' && _clip[1] == 'I' && _clip[2] == 'F' && _clip[3] == 'F';
                int byteRate = wav ? BitConverter.ToInt32(_clip, 28) : 16000;
                return (wav ? _clip.Length - 44 : _clip.Length) / (double)Math.Max(byteRate, 1);
            }
        }

        public bool Load(Stream audioStream)
        {
            var buffer = new MemoryStream();
            audioStream.CopyTo(buffer);
            _clip = buffer.ToArray();
            return true;
        }

        public void Play()
        {
            if (_clip == null) return;
            int run = ++_playing;
            Console.WriteLine($"[sound] {_clip.Length} bytes");
            Task.Delay(TimeSpan.FromSeconds(Duration)).ContinueWith(t =>
            {
                if (_playing != run) return;
                _playing = 0;
                PlaybackEnded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Stop() => _playing = 0;
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayerImplementation();
    }
}

namespace Smart.ViaVoice
{
    using System.Globalization;

    /// <summary>Speech recognition of the platform (the microphone), set by the platform's Init.</summary>
    public interface ISpeechRecognizer
    {
        CultureInfo CurrentLanguage { get; set; }
        IObservable<string> ContinuousDictation();
    }

    public static class SpeechRecognition
    {
        public static ISpeechRecognizer Current { get; set; }
    }
}
