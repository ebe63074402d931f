/*
 * Tests reading the target text aloud. Talk turns each paragraph into an audio clip, which is
 * played and logged as "[sound]" with its byte count, and the clip files in the app's Audio folder
 * are gone afterwards. A further click while speaking stops the speech.
 */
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

        /// <summary>
        /// The folder under the fixture's home where clips are written while they play.
        /// </summary>
        static string AudioFolder => Path.Combine(AppFixture.Home, "Library", "Application Support", "JustTranslate", "Audio");

        [Fact]
        public void TalkReadsEachParagraphInTurnAndEmptiesTheAudioFolder()
        {
            MainLoop.Run(() => _model.TargetText = "Hallo Welt.\nGuten Morgen, mein Freund.");
            var sounds = AppFixture.Run("click Target/Talk", "wait 4").Where(l => l.StartsWith("[sound]")).ToList();
            Assert.Equal(2, sounds.Count);
            // The longer second paragraph gives the larger clip, which shows that the clips play
            // in paragraph order.
            Assert.True(Bytes(sounds[0]) < Bytes(sounds[1]));
            Assert.Empty(Directory.GetFiles(AudioFolder));
        }

        /// <summary>
        /// Takes the byte count from the second space-separated field; for example, "[sound] 1234"
        /// gives 1234.
        /// </summary>
        static int Bytes(string sound) => int.Parse(sound.Split(' ')[1]);

        [Fact]
        public void TalkWithoutTextDoesNothingAndTalkWhileSpeakingStops()
        {
            MainLoop.Run(() => _model.TargetText = "");
            Assert.DoesNotContain(AppFixture.Run("click Target/Talk", "wait 1"), l => l.StartsWith("[sound]"));
            // The first clip lasts two seconds, so the second click lands while it plays.
            MainLoop.Run(() => _model.TargetText = "Guten Morgen, mein lieber Freund.\nGuten Morgen.\nGute Nacht.");
            // The second click, 0.5 seconds in, stops the speech, so only the first clip sounds.
            var sounds = AppFixture.Run("click Target/Talk", "wait 0.5", "click Target/Talk", "wait 4").Where(l => l.StartsWith("[sound]"));
            Assert.Single(sounds);
            Assert.Empty(Directory.GetFiles(AudioFolder));
        }

        /// <summary>Clicks Talk that many times in one turn of the main loop, as quick clicks land.</summary>
        static void ClickTalk(int times) => MainLoop.Run(() => { for (int i = 0; i < times; i++) Host.ExecuteAsync("click Target/Talk"); });

        [Fact]
        public void TalkStopsBeforeTheFirstClipAndARestartedTalkStaysStoppable()
        {
            MainLoop.Run(() => _model.TargetText = "Guten Morgen, mein lieber Freund.\nGute Nacht.");
            // Two clicks in one turn start and stop the speech before any clip is ready, so
            // nothing sounds and nothing throws.
            ClickTalk(2);
            Assert.DoesNotContain(AppFixture.Run("wait 2"), l => l.StartsWith("[sound]") || l.StartsWith("[exception]"));
            // Three quick clicks leave the speech running. One clip plays before the later single
            // click stops it.
            ClickTalk(3);
            Assert.Single(AppFixture.Run("wait 1", "click Target/Talk", "wait 3"), l => l.StartsWith("[sound]"));
            Assert.Empty(Directory.GetFiles(AudioFolder));
        }
    }
}
