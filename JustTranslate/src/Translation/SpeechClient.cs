/*
 * Turns each paragraph of a translation model's target document into a spoken clip and plays the
 * clips in order. OpenConnectionAsync stores the subscription id and builds the form document.
 * DownloadSpeech then uses both to fetch each paragraph's MP3 into a local Audio folder.
 * SpeakAsync downloads the next clip while the current one plays. An auto-reset wait handle,
 * signaled by PlaybackEnded, passes the player from one clip to the next, and files are deleted
 * along the way. Stop cancels a run and wakes a waiting loop, and CleanUp empties the Audio
 * folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Xml.Dom;
using Smart.ViaVoice;
using TextEditor;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using Plugin.SimpleAudioPlayer;
using FileAccess = PCLExt.FileStorage.FileAccess;

namespace JustTranslate.Translation
{
    internal class SpeechClient : ServiceClient, IDisposable
    {
        #region Fields
        private ISimpleAudioPlayer _player;
        private EventWaitHandle _ewh;
        private CancellationTokenSource _cts;
        private String _subscription;
        private Boolean _isCleaning;
        #endregion

        public SpeechClient()
        {
            _player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            _player.PlaybackEnded += PlaybackEnded;
            _player.Volume = 1.0;
            // Starts signaled so the first clip of the first run plays without waiting; auto-reset
            // means each Set lets exactly one WaitOne through, so one ended clip releases one next
            // clip.
            _ewh = new EventWaitHandle(true, EventResetMode.AutoReset);
            _cts = new CancellationTokenSource();

            // CleanUp is async void, so the constructor returns before leftover clips from earlier
            // runs are deleted.
            CleanUp();
        }

        private void PlaybackEnded(Object sender, EventArgs e)
        {
            // Tells a SpeakAsync loop blocked in WaitOne that the player is free for the next clip
            // or for the final stop.
            _ewh.Set();
        }

        public Object FileMode { get; private set; }

        /// <summary>
        /// Reads a whole embedded resource of this assembly as text; an unknown name gives a null
        /// stream, which the StreamReader constructor rejects with ArgumentNullException.
        /// </summary>
        private static String ReadResource(String name)
        {
            var assembly = typeof(SpeechClient).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream(name);
            var result = "";

            using (var reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Must finish before DownloadSpeech is called, because the subscription id stored here
        /// goes into every request built from the returned connection's document.
        /// </summary>
        public Task<TranslationConnection> OpenConnectionAsync(ITranslationModel model)
        {
            return Task.Run(async () =>
            {
                _subscription = await SubscriptionClient.Current.GetSubscriptionId();
                var result = new TranslationConnection
                {
                    model = model
                };
                result.document = await CreateFormDocument("speak");
                return result;
            });
        }

        private DocumentRequest CreateRequest(IDocument doc, String language, String text)
        {
            var query = new Dictionary<String, String>();
            query.Add("subscription", _subscription);
            // Only the first two characters are sent, so "en-US" becomes "en"; a language shorter
            // than two characters makes Substring throw ArgumentOutOfRangeException.
            query.Add("language", language.Substring(0, 2));
            query.Add("text", text);
            query.Add("text_length", text.Length.ToString());
            return CreateRequest(doc, query);
        }

        /// <summary>
        /// Returns null for an empty paragraph or when no request is built; otherwise the caller
        /// owns the returned file and deletes it. A fresh GUID name keeps clips from overwriting
        /// one another.
        /// </summary>
        public async Task<IFile> DownloadSpeech(TranslationConnection connection, TextParagraph paragraph)
        {
            IFile result = null;

            if (!paragraph.IsEmpty)
            {
                var model = connection.model;
                var loader = new DefaultDocumentLoader(connection.document.Context, null);
                var request = CreateRequest(connection.document, model.TargetLanguage, paragraph.Text);

                if (request != null)
                {
                    var response = await loader.FetchAsync(request).Task;
                    var guid = Guid.NewGuid();
                    var cacheFilename = guid.ToString() + ".mp3";

                    var cachefolder = await new LocalRootFolder().CreateFolderAsync("Audio", CreationCollisionOption.OpenIfExists);
                    result = await cachefolder.CreateFileAsync(cacheFilename, CreationCollisionOption.ReplaceExisting);

                    using (var target = await result.OpenAsync(FileAccess.ReadAndWrite))
                    {
                        // The whole body is copied before the file is returned, so SpeakAsync can
                        // judge the clip by its Size; an empty response leaves a zero-length file.
                        response.Content.CopyTo(target);
                        target.Flush();
                    }
                    response.Dispose();
                }
            }

            return result;
        }

        public Task SpeakAsync(TranslationConnection connection)
        {
            // Because _cts.Token is passed to Task.Run, a run whose token is already cancelled
            // never starts its loop.
            return Task.Run(async () =>
            {
                var doc = connection.model.TargetDocument;
                Stream stream = null;
                IFile current = null;
                IFile previous = null;

                // With paragraphs A and B: A downloads and plays at once; then B downloads while A
                // plays, the loop waits for A to end, plays B and deletes A; after the loop it
                // waits for B, stops and deletes B.
                foreach (var p in doc)
                {
                    previous = current;
                    current = await DownloadSpeech(connection, p);

                    if (current != null)
                    {
                        if (current.Size > 0)
                        {
                            // Blocks until PlaybackEnded or Stop sets the handle.
                            _ewh.WaitOne();
                            _player.Stop();

                            // Checked after the wait, because Stop() releases the wait by setting
                            // the handle. Without this check a cancelled run would start one more
                            // clip. The stopped clip's file goes with it.
                            if (_cts.IsCancellationRequested)
                            {
                                if (previous != null)
                                    await previous.DeleteAsync();
                                break;
                            }

                            stream?.Dispose();
                            stream = await current.OpenAsync(FileAccess.Read);
                            _player.Load(stream);
                            _player.Play();
                        }
                        else
                        {
                            // A zero-length download has nothing to play, so its file is removed
                            // at once.
                            await current.DeleteAsync();
                            current = null;
                        }
                    }

                    // With no new clip, the previous one may still be playing: it stays the
                    // current clip, and is neither deleted here nor left out of the last wait.
                    if (current == null)
                    {
                        current = previous;
                        previous = null;
                    }

                    if (previous != null)
                    {
                        // Its stream was disposed before the new clip was loaded, so the file is
                        // no longer open when deleted.
                        await previous.DeleteAsync();
                    }

                    // Catches a Stop that arrived while the next paragraph was downloading, before
                    // another download starts.
                    if (_cts.IsCancellationRequested)
                        break;
                }

                // Waits for the last clip to finish before stopping the player and deleting its
                // file, so playback is not cut short. After Stop() nothing is waited for, as the
                // stopped player signals no end.
                if (current != null && stream != null)
                {
                    if (!_cts.IsCancellationRequested)
                        _ewh.WaitOne();
                    _player.Stop();
                    stream.Dispose();
                    await current.DeleteAsync();
                }
            }, _cts.Token);
        }

        public Boolean IsSpeaking()
        {
            return _player.IsPlaying;
        }

        public void Stop()
        {
            // Cancels before setting the handle, so a loop woken from WaitOne already sees the
            // cancellation and breaks instead of starting the next clip.
            _cts.Cancel();
            _ewh.Set();
        }

        public async void CleanUp()
        {
            // The flag keeps overlapping calls, such as the constructor's and a later one, from
            // walking the folder at once; it is cleared whether the pass succeeds or its failure
            // is swallowed.
            if (!_isCleaning)
            {
                _isCleaning = true;

                try
                {
                    var folder = new LocalRootFolder();
                    var exists = await folder.CheckExistsAsync("Audio");

                    if (exists == ExistenceCheckResult.FolderExists)
                    {
                        var audio = await folder.GetFolderAsync("Audio");
                        var audioFiles = await audio.GetFilesAsync();

                        foreach (var file in audioFiles)
                        {
                            try
                            {
                                await file.DeleteAsync();
                            }
                            catch (Exception)
                            {
                                // We don't want CleanUp to break out because of failing deletes. Skip to the next file.
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // eat it
                }

                _isCleaning = false;
            }
        }

        private Stream GetStreamFromFile(String filename)
        {
            // Looks up an embedded resource in App's assembly under the name prefixed with
            // "JustTranslate.", so "a.mp3" is looked up as "JustTranslate.a.mp3"; the caller
            // disposes the returned stream.
            var assembly = typeof(App).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("JustTranslate." + filename);
            return stream;
        }

        public void Dispose()
        {
            // Disposing stops any running SpeakAsync loop the same way Stop does.
            Stop();
        }
    }
}
