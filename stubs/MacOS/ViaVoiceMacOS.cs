// Stand-in for the macOS part of the maker's Smart.ViaVoice library (speech recognition): a microphone fed by the
// host's `say` command; each phrase said while dictation runs is recognized as it is.
using System;
using System.Collections.Generic;
using System.Globalization;
using Stubs.MacOS;

namespace Smart.ViaVoice
{
    public class SpeechRecognizerImpl : ISpeechRecognizer
    {
        public static void Init() => SpeechRecognition.Current = new SpeechRecognizerImpl();

        public CultureInfo CurrentLanguage { get; set; } = CultureInfo.CurrentCulture;

        public IObservable<string> ContinuousDictation() => new Dictation();

        class Dictation : IObservable<string>
        {
            public IDisposable Subscribe(IObserver<string> observer)
            {
                Action<string> heard = observer.OnNext;
                Microphone.Spoken += heard;
                return new Unsubscriber(() => Microphone.Spoken -= heard);
            }
        }

        class Unsubscriber : IDisposable
        {
            readonly Action _dispose;
            public Unsubscriber(Action dispose) { _dispose = dispose; }
            public void Dispose() => _dispose();
        }
    }
}
