/*
 * Runs a two-pane translation workbench: a source editor and a target editor, each an
 * EditorViewModel fetched lazily from the IoC container, whose text and language it gives to
 * TranslationController through ITranslationModel. The constructor registers the instance with
 * AppShell and the controller, routes the translate, speak and listen commands through events the
 * controller handles, and then loads font, theme, zoom and language settings from Preferences.
 * Page lifecycle hooks write those settings back and keep a session document at
 * Documents/session.jtd, reading it when the page appears and writing it when the page disappears
 * or the app sleeps. Documents are JSON FileDataModel records; ReadFile and SaveFile share an
 * interlocked flag, so only one of them runs at a time and an overlapping call is skipped.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GUI.Dialogs;
using GUI.Interfaces;
using GUI.Models;
using GUI.Services.I18n;
using JustTranslate.Models;
using JustTranslate.Translation;
using JustTranslate.Views;
using Plugin.Connectivity;
using Smart.Core;
using Smart.Forms.UI;
using Newtonsoft.Json;
using FileAccess = PCLExt.FileStorage.FileAccess;
using Xamarin.Forms;

namespace JustTranslate.ViewModels
{
    /// <summary>
    /// Serves as file-menu delegate, view-menu delegate and the controller's translation model;
    /// font, theme and zoom settings live here and are copied into both editors.
    /// </summary>
    public class WorkBenchPageModel : BasePageModel, IFileMenuDelegate, IViewMenuDelegate, ITranslationModel
    {
        #region Borders: Fields & Constructor
        /// <summary>
        /// The document last picked in Open or written by SaveAs; Save writes to it, or falls back
        /// to SaveAs while it is null. The session file is read and written without ever being
        /// stored here.
        /// </summary>
        private IFile _file;
        private TranslationController _translationController;

        private TextEditor.Themes _theme;
        /// <summary>
        /// Multiplier on the base font size; each editor shows ZoomFactor * FontSize.
        /// </summary>
        private double _zoomFactor;

        private ICommand _translateCommand;
        private ICommand _switchCommand;

        public string _fontFamily;
        public double _fontSize;
        public FontAttributes _fontAttributes;

        private EditorViewModel _sourceModel;
        private EditorViewModel _targetModel;

        public event EventHandler TranslateEvent;
        public event EventHandler TalkEvent;
        public event EventHandler ListenEvent;

        /// <summary>
        /// The defaults set below are overwritten by LoadData at the end, which assigns every one
        /// of them from Preferences.
        /// </summary>
        public WorkBenchPageModel()
        {
            AppShell.Current.WorkBenchModel = this;

            _fontAttributes = FontAttributes.Italic | FontAttributes.Bold;

            _fontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            _fontFamily = "Arial";

            _zoomFactor = 1.0;

            // TranslationController.Current is shared and works on the editors through Model, so
            // each new page model takes the controller over.
            _translationController = TranslationController.Current;
            _translationController.Model = this;

            TranslateEvent += _translationController.OnTranslate;

            // Commands raise events instead of calling the controller, and the null-conditional
            // invoke makes a command do nothing once every handler is detached.
            TranslateCommand = new BaseCommand(param => TranslateEvent?.Invoke(this, EventArgs.Empty));
            SwitchCommand = new BaseCommand(param => SwitchSourceTarget());

            TalkEvent += _translationController.OnTextToSpeech;

            // Reading TargetModel here is what first resolves the target editor from the
            // container.
            TargetModel.TalkCommand = new BaseCommand(param => TalkEvent?.Invoke(this, EventArgs.Empty));

            ListenEvent += _translationController.OnSpeechToText;
            SourceModel.ListenCommand = new BaseCommand(param => ListenEvent?.Invoke(this, EventArgs.Empty));

            SourceModel.Title = I18nManager.Current.GetLocalizeAppString("Translate_From", "From:");
            TargetModel.Title = I18nManager.Current.GetLocalizeAppString("Translate_To", "To:");

            // Only the source list starts with the automatic-detection entry; the target list set
            // below holds just the real languages.
            var lst = new List<LanguageModel.Language>();
            lst.Add(LanguageModel.Current.AutomaticLanguage);
            lst.AddRange(LanguageModel.Current.Languages);
            SourceModel.Languages = lst;

            // The speech-input button is hidden on macOS and iOS and shown on other platforms,
            // while the target's speak button is shown everywhere.
            if (Device.RuntimePlatform == Device.macOS || Device.RuntimePlatform == Device.iOS)
            {
                SourceModel.ShowListenButton = false;
            }
            else
            {
                SourceModel.ShowListenButton = true;
            }

            TargetModel.Languages = LanguageModel.Current.Languages;

            TargetModel.ShowTalkButton = true;

            LoadData();
        }

        /// <summary>
        /// Swaps both texts and both languages. A source language of "*" is first replaced with the
        /// app's default language, so the target is never given "*".
        /// </summary>
        private void SwitchSourceTarget()
        {
            string sourceText = SourceModel.Text;
            SourceModel.Text = TargetModel.Text;
            TargetModel.Text = sourceText;
            
            string source = SourceModel.Language;

            if (source == "*")
            {
                source = I18nManager.Current.GetDefaultLanguage();
            }

            SourceModel.Language = TargetModel.Language;
            TargetModel.Language = source;
        }

        /// <summary>
        /// Mirrors each shared setting into both editors when it changes. FontSize and ZoomFactor
        /// both recompute the product, so changing either one rescales the text.
        /// </summary>
        public override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(FontFamily))
            {
                SourceModel.FontFamily = FontFamily;
                TargetModel.FontFamily = FontFamily;
            }
            else if (args.PropertyName == nameof(FontAttributes))
            {
                SourceModel.FontAttributes = FontAttributes;
                TargetModel.FontAttributes = FontAttributes;
            }
            else if (args.PropertyName == nameof(FontSize))
            {
                // For example, FontSize 12 with ZoomFactor 1.25 gives 15 in both editors.
                SourceModel.FontSize = ZoomFactor * FontSize;
                TargetModel.FontSize = ZoomFactor * FontSize;
            }
            else if (args.PropertyName == nameof(ZoomFactor))
            {
                SourceModel.FontSize = ZoomFactor * FontSize;
                TargetModel.FontSize = ZoomFactor * FontSize;
            }
            else if (args.PropertyName == nameof(Theme))
            {
                SourceModel.Theme = Theme;
                TargetModel.Theme = Theme;
            }
        }
        #endregion

        #region Borders: Properties

        public TextEditor.Themes Theme
        {
            get { return _theme; }
            set { SetField(ref _theme, value); }
        }

        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set { SetField(ref _zoomFactor, value); }
        }

        public ICommand TranslateCommand
        {
            get { return _translateCommand; }
            set { SetField(ref _translateCommand, value); }
        }

        public ICommand SwitchCommand
        {
            get { return _switchCommand; }
            set { SetField(ref _switchCommand, value); }
        }

        public string FontFamily
        {
            get { return _fontFamily; }
            set { SetField(ref _fontFamily, value); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetField(ref _fontSize, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return _fontAttributes; }
            set { SetField(ref _fontAttributes, value); }
        }

        /// <summary>
        /// Kept in the base class's name-keyed store instead of a backing field, like Source below.
        /// </summary>
        public string TrialInformation
        {
            get { return GetField<string>(nameof(TrialInformation)); }
            set { SetField(value, nameof(TrialInformation)); }
        }

        public string Source
        {
            get { return GetField<string>(nameof(Source)); }
            set { SetField(value, nameof(Source)); }
        }

        /// <summary>
        /// Resolved from SmartCoreIoC on first read and then reused; TargetModel resolves its own
        /// separate instance the same way.
        /// </summary>
        public EditorViewModel SourceModel
        {
            get
            {
                if (_sourceModel == null)
                {
                    _sourceModel = SmartCoreIoC.Resolve<EditorViewModel>();
                }

                return _sourceModel;
            }
        }

        public EditorViewModel TargetModel
        {
            get
            {
                if (_targetModel == null)
                {
                    _targetModel = SmartCoreIoC.Resolve<EditorViewModel>();
                }

                return _targetModel;
            }
        }
        #endregion

        #region Implement ITranslationModel
        public string SourceText
        {
            get { return SourceModel.Text; }
            set { SourceModel.Text = value; }
        }

        public string SourceLanguage
        {
            get { return SourceModel.Language; }
            set { SourceModel.Language = value; }
        }

        /// <summary>
        /// Each read builds a new TextDocument from the editor's current text, so changes to it
        /// only reach the editor when it is assigned back through the setter.
        /// </summary>
        public TextDocument SourceDocument
        {
            get { return TextDocument.createText(SourceModel.Text); }
            set { SourceModel.Text = TextDocument.ToString(value); }
        }

        public string TargetText
        {
            get { return TargetModel.Text; }
            set { TargetModel.Text = value; }
        }

        public string TargetLanguage
        {
            get { return TargetModel.Language; }
            set { TargetModel.Language = value; }
        }

        public TextDocument TargetDocument
        {
            get { return TextDocument.createText(TargetModel.Text); }
            set { TargetModel.Text = TextDocument.ToString(value); }
        }
        #endregion
        #region Borders: Commands
        /// <summary>
        /// Clears both texts only; languages, settings and the remembered _file stay as they are.
        /// </summary>
        public void New()
        {
            SourceModel.Text = "";
            TargetModel.Text = "";
        }
        #endregion

        #region Borders: Actions

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Starts the session read without waiting, so the page appears before the saved text
            // is loaded.
            LoadModelAsync(); // Not await
        }

        /// <summary>
        /// Settings go back to Preferences first, and then the session document is written in the
        /// background.
        /// </summary>
        public override void OnDisappearing()
        {
            // Closing or switch to other page
            SaveData();

            SaveModelAsync(); // Not await
            
            base.OnDisappearing();
        }

        public override void OnSleep()
        {
            // App is going background
            SaveData();

            SaveModelAsync(); // Not await
            
            base.OnSleep();
        }

        /// <summary>
        /// CreationCollisionOption.OpenIfExists makes an empty session.jtd the first time.
        /// JsonConvert returns null for empty content, so the editors keep their text in that case.
        /// </summary>
        private async void LoadModelAsync()
        {
            IFolder localFolder = new LocalRootFolder();
            IFolder folder = await localFolder.CreateFolderAsync("Documents", CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync("session.jtd", CreationCollisionOption.OpenIfExists);
            if (file != null)
            {
                ReadFile(file);
            }
        }

        private async void SaveModelAsync()
        {
            IFolder localFolder = new LocalRootFolder();
            IFolder folder = await localFolder.CreateFolderAsync("Documents", CreationCollisionOption.OpenIfExists);
            // The file is only emptied by SaveFile as it writes, so a skipped write leaves the
            // saved session as it was.
            IFile file = await folder.CreateFileAsync("session.jtd", CreationCollisionOption.OpenIfExists);
            if (file != null)
            {
                SaveFile(file);
            }
        }

        /// <summary>
        /// Copies the stored languages, theme, font and zoom into this model and the editors, going
        /// through the properties so change notifications are raised.
        /// </summary>
        public void LoadData()
        {
            var preferences = Preferences.Current;

            SourceModel.Language = preferences.SourceLanguage;
            TargetModel.Language = preferences.TargetLanguage;
            Theme = preferences.EditorTheme;
            FontFamily = preferences.FontFamily;
            FontAttributes = preferences.FontAttributes;
            FontSize = preferences.FontSize;
            ZoomFactor = preferences.ZoomFactor;
            // Both editor sizes are set directly once more; for example, FontSize 14 with
            // ZoomFactor 1.5 gives 21.
            SourceModel.FontSize = ZoomFactor * FontSize;
            TargetModel.FontSize = ZoomFactor * FontSize;
        }

        /// <summary>
        /// Writes the current languages, theme, font and zoom to Preferences; the editor texts are
        /// saved separately, in the session document.
        /// </summary>
        public void SaveData()
        {
            var preferences = Preferences.Current;

            preferences.SourceLanguage = SourceModel.Language;
            preferences.TargetLanguage = TargetModel.Language;
            preferences.EditorTheme = Theme;
            preferences.FontFamily = FontFamily;
            preferences.FontAttributes = FontAttributes;
            // The size is stored rounded to an int: 10.6 becomes 11, and Math.Round's default
            // to-even rule turns 10.5 into 10.
            preferences.FontSize = (int)Math.Round(FontSize);
            preferences.ZoomFactor = ZoomFactor;

        }

        /// <summary>
        /// Lets the user pick a .jtd document and loads it into both editors; any error is shown in
        /// a message dialog.
        /// </summary>
        public async void Open()
        {
            try
            {
                var types = new Dictionary<string, IList<string>>();
                types.Add("Just Translate Document", new List<string>() { ".jtd" });
                IFile file = await FilePicker.Current.PickSingleFileAsync(types);

                if (file != null)
                {
                    ReadFile(file);
                    // ReadFile is async void and is not awaited, so _file is set before the
                    // content has finished loading.
                    _file = file;
                }
            }
            catch (Exception e)
            {
                await MessageDialog.ShowMessage(e.Message);
            }
        }

        /// <summary>
        /// Handles only the "PasteSourceText" service, taking the new source text from the
        /// "SourceText" key. Other service names, a null dictionary or a missing key leave the
        /// editor unchanged.
        /// </summary>
        public void OnServiceRequest(string serviceName, IDictionary properties)
        {
            if (serviceName == "PasteSourceText")
            {
                if (properties != null && properties.Contains(nameof(SourceText)))
                {
                    // A value that is not a string throws InvalidCastException here.
                    SourceModel.Text = (string)properties[nameof(SourceText)];
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Reads the file line by line until the end of the stream. Disposing the StreamReader also
        /// closes the stream, and an empty file gives an empty list.
        /// </summary>
        private async Task<List<string>> ReadAllLinesFromFile(IFile file)
        {
            var list = new List<string>();

            var stream = await file.OpenAsync(FileAccess.Read);
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)                
                {
                    var line = await reader.ReadLineAsync();
                    list.Add(line);
                }
            }

            return list;

        }

        /// <summary>
        /// Set to 1 while ReadFile or SaveFile holds the file system and reset to 0 in their
        /// finally blocks.
        /// </summary>
        private int _usingFileSystem;

        /// <summary>
        /// Loads a document into the editors. A .jtd file is parsed as JSON FileDataModel, a .txt
        /// file becomes the source text, and other names are ignored; EndsWith here is
        /// case-sensitive.
        /// </summary>
        public async void ReadFile(IFile file)
        {
            // Exchange returns the previous value, so only a caller that finds 0 goes on. A call
            // made while another read or save is running returns at once and does nothing.
            if (Interlocked.Exchange(ref _usingFileSystem, 1) == 0)
            {
                try
                {
                    if (file != null)
                    {
                        var lines = await ReadAllLinesFromFile(file);
                        // Lines are rejoined with "\n", whatever line endings the file had.
                        var content = string.Join("\n", lines);

                        if (file.Name.EndsWith(".jtd"))
                        {
                            FileDataModel data = null;
                            
                            try
                            {
                                data = JsonConvert.DeserializeObject<FileDataModel>(content);
                            }
                            catch (JsonReaderException ex)
                            {
                                // On a parse error with a known line, the content is cut just
                                // before the error position and parsed once more. The kept lines
                                // are appended without separators, and if the second parse also
                                // fails, data stays null.
                                if (ex.LineNumber > 0)
                                {
                                    var i = 0;
                                    var clean = new StringBuilder();
                                    for (; i < ex.LineNumber - 1; i++)
                                    {
                                        clean.Append(lines[i]);
                                    }

                                    // ex.LineNumber is 1-based, so lines[LineNumber - 1] is the
                                    // line holding the error; ex.LinePosition counts the characters
                                    // before it. With LineNumber 3 and LinePosition 5, lines 0 and
                                    // 1 are kept whole, plus the first 5 characters of line 2.
                                    var last = lines[i];
                                    var end = ex.LinePosition;
                                    if (end > 0)
                                    {
                                        clean.Append(last.Substring(0, end));
                                    }

                                    content = clean.ToString();

                                    try
                                    {
                                        data = JsonConvert.DeserializeObject<FileDataModel>(content);
                                    }
                                    catch (JsonReaderException)
                                    {
                                    }
                                }
                            }

                            // Nothing is changed unless a FileDataModel was read, so a broken
                            // document leaves both editors as they were.
                            if (data != null)
                            {
                                SourceModel.Text = data.Source;
                                SourceModel.Language = data.SourceLanguage;
                                TargetModel.Text = data.Target;
                                TargetModel.Language = data.TargetLanguage;
                            }
                        }
                        else if (file.Name.EndsWith(".txt"))
                        {
                            // A text file fills only the source editor; the target text and both
                            // languages are kept.
                            SourceModel.Text = content;
                        }
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _usingFileSystem, 0);
                }
            }
        }

        /// <summary>
        /// Writes both texts and languages as JSON, replacing the file's previous content. Like
        /// ReadFile, it is skipped entirely while the flag is held.
        /// </summary>
        public async void SaveFile(IFile file)
        {
            if (Interlocked.Exchange(ref _usingFileSystem, 1) == 0)
            {
                try
                {
                    try
                    {
                        var data = new FileDataModel();
                        // Every document written here is stamped with version 100.
                        data.Version = 100;
                        data.Source = SourceModel.Text;
                        data.SourceLanguage = SourceModel.Language;
                        data.Target = TargetModel.Text;
                        data.TargetLanguage = TargetModel.Language;

                        var content = JsonConvert.SerializeObject(data);

                        // The stream is opened for reading and writing and then cut to length 0,
                        // so the new JSON replaces the old content instead of overlaying it.
                        var stream = await file.OpenAsync(FileAccess.ReadAndWrite);
                        using (stream)
                        {
                            stream.SetLength(0); // or else when overwriting you will get one line of extra text with each save
                            using (var writer = new StreamWriter(stream))
                            {
                                await writer.WriteAsync(content);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageDialog.ShowMessage(ex.Message); // Not await: the flag is released at once
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _usingFileSystem, 0);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a .jtd target, writes both texts and languages to it, and shows any
        /// error in a message dialog.
        /// </summary>
        public async void SaveAs()
        {
            try
            {
                var types = new Dictionary<string, IList<string>>();
                types.Add("Just Translate Document", new List<string>() { ".jtd" });
                IFile file = await FilePicker.Current.PickSaveFileAsync(types);

                if (file != null)
                {
                    var data = new FileDataModel();
                    data.Source = SourceModel.Text;
                    data.SourceLanguage = SourceModel.Language;
                    data.Target = TargetModel.Text;
                    data.TargetLanguage = TargetModel.Language;

                    var content = JsonConvert.SerializeObject(data);

                    var stream = await file.OpenAsync(FileAccess.ReadAndWrite);
                    using (stream)
                    {
                        stream.SetLength(0); // or else when overwriting you will get one line of extra text with each save
                        using (var writer = new StreamWriter(stream))
                        {
                            await writer.WriteAsync(content);
                        }
                    }

                    // Set only after a successful write, so the next Save goes to this file.
                    _file = file;
                }
            }
            catch (Exception e)
            {
                await MessageDialog.ShowMessage(e.Message);
            }
        }

        /// <summary>
        /// Saves to the remembered document, or asks for one through SaveAs when none is set.
        /// </summary>
        public async void Save()
        {
            if (_file != null)
            {
                try
                {
                    // SaveFile is async void and returns at its first await, so failures after
                    // that are reported by SaveFile's own catch, not this one.
                    SaveFile(_file);
                }
                catch (Exception ex)
                {
                    await MessageDialog.ShowMessage(ex.Message);
                }
            }
            else
            {
                SaveAs();
            }
        }

        public void OpenRecent()
        {
        }
        
        /// <summary>
        /// Resets the zoom to 1.0 and shows the base font size. It writes the field directly, so no
        /// ZoomFactor change notification is raised.
        /// </summary>
        public void ActualSize()
        {
            _zoomFactor = 1.0;
            SourceModel.FontSize = _fontSize;
            TargetModel.FontSize = _fontSize;
        }

        public void ZoomIn()
        {
            // Each step adds or removes 0.25. Zooming out stops at 0.25, the smallest zoom the
            // options offer, so the font size never reaches 0.
            _zoomFactor += 0.25;
            // The field is changed directly rather than through ZoomFactor, so both editors are
            // updated here; for example, 1.0 with base 12 becomes 1.25 and 15.
            SourceModel.FontSize = _zoomFactor * _fontSize;
            TargetModel.FontSize = _zoomFactor * _fontSize;
        }

        public void ZoomOut()
        {
            // For example, 0.5 becomes 0.25, and 0.25 stays 0.25 because Math.Max takes the larger
            // of 0.25 and 0.
            _zoomFactor = Math.Max(0.25, _zoomFactor - 0.25);
            SourceModel.FontSize = _zoomFactor * _fontSize;
            TargetModel.FontSize = _zoomFactor * _fontSize;
        }

    }
}
