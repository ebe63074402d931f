using System.IO;
using System.Linq;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>Read-aloud of the target text through the speech service's stand-in and the sound device.</summary>
    [Collection("app")]
    public class SpeechTests
    {
        readonly WorkBenchPageModel _model = AppShell.Current.WorkBenchModel;

        public SpeechTests(AppFixture app) { }

        static string AudioFolder => Path.Combine(AppFixture.Home, "Library", "Application Support", "JustTranslate", "Audio");

        [Fact]
        public void TalkReadsEachParagraphInTurnAndEmptiesTheAudioFolder()
        {
            MainLoop.Run(() => _model.TargetText = "Hallo Welt.\nGuten Morgen, mein Freund.");
            var sounds = AppFixture.Run("click Target/Talk", "wait 4").Where(l => l.StartsWith("[sound]")).ToList();
            Assert.Equal(2, sounds.Count);
            Assert.True(Bytes(sounds[0]) < Bytes(sounds[1]));
            Assert.Empty(Directory.GetFiles(AudioFolder));
        }

        static int Bytes(string sound) => int.Parse(sound.Split(' ')[1]);

        [Fact]
        public void TalkWithoutTextDoesNothingAndTalkWhileSpeakingStops()
        {
            MainLoop.Run(() => _model.TargetText = "");
            Assert.DoesNotContain(AppFixture.Run("click Target/Talk", "wait 1"), l => l.StartsWith("[sound]"));
            MainLoop.Run(() => _model.TargetText = "Hallo Welt.\nGuten Morgen.\nGute Nacht.");
            var sounds = AppFixture.Run("click Target/Talk", "wait 0.5", "click Target/Talk", "wait 4").Where(l => l.StartsWith("[sound]"));
            Assert.Single(sounds);
        }
    }
}
