/*
 * Holds the state of a text editing screen as bindable properties (theme, title, language and
 * language list, text, font, document and button visibility) and exposes commands that act on the
 * Text property. Every property setter hands its backing field to SetField from the base view
 * model. The constructor sets the font fields from Font.Default and builds the new, load, save and
 * text-changed commands. Load and save run a file picker limited to .txt, read or write the whole
 * of Text, and report any exception through a message dialog. The text-changed command forwards
 * its string parameter to subscribers of TextChangedEvent.
 */
using PCLExt.FileStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Smart.Core;
using TextEditor;
using GUI.Dialogs;
using GUI.Models;
using Smart.Forms.UI;

namespace JustTranslate.ViewModels
{
    public class EditorViewModel : BaseViewModel
    {
        /// <summary>
        /// These backing fields are public, but assigning them directly skips SetField, so changes
        /// meant for bindings should go through the matching properties.
        /// </summary>
        public TextEditor.Themes _theme;
        public string _title;
        public string _language;
        public IList<LanguageModel.Language> _languages;
        public string _text;
        public string _fontFamily;
        public double _fontSize;
        public FontAttributes _fontAttributes;
        ITextDocument _textDocument;
        ICommand _languageChangeCommand;
        ICommand _newTextCommand;
        ICommand _loadTextCommand;
        ICommand _saveTextCommand;
        ICommand _textChangedCommand;
        /// <summary>
        /// Raised only by TextChangedCommand, with this view model as sender and the command
        /// parameter as the text.
        /// </summary>
        public event EventHandler<string> TextChangedEvent;
        public bool _showListenButton;
        ICommand _listenCommand;
        public bool _showTalkButton;
        public bool _showShareButton;
        ICommand _talkCommand;


        public EditorViewModel() : base()
        {
            // The three font fields start with Font.Default's values and keep them until
            // FontFamily, FontSize or FontAttributes are set.
            var font = Font.Default;
            _fontAttributes = font.FontAttributes;
            _fontSize = font.FontSize;
            _fontFamily = font.FontFamily;
            
            // Assigns through the Text property rather than _text, so the change runs through
            // SetField; nothing is saved first.
            NewTextCommand = new BaseCommand(param =>
            {
                Text = string.Empty;
            });

            // The command does not handle errors itself: every exception inside the picker flow is
            // caught in OpenTextDocumentAsync and shown as a message.
            LoadTextCommand = new BaseCommand(async param =>
            {
                await OpenTextDocumentAsync();
            });

            SaveTextCommand = new BaseCommand(async param =>
            {
                await SaveTextDocumentAsync();
            });

            TextChangedCommand = new BaseCommand(param =>
            {
                // The cast lets a null parameter through as null, but any non-string parameter
                // throws InvalidCastException; with no subscribers, ?. skips the call.
                TextChangedEvent?.Invoke(this, (string)param);
            });

            var runtimePlatform = Device.RuntimePlatform;
            bool buscarTraducciones = runtimePlatform == Device.WPF;
        }

        public TextEditor.Themes Theme
        {
            get { return _theme; }
            set { SetField(ref _theme, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetField(ref _title, value); }
        }

        public string Language
        {
            get { return _language; }
            set { SetField(ref _language, value); }
        }

        public IList<LanguageModel.Language> Languages
        {
            get { return _languages; }
            set { SetField(ref _languages, value); }
        }

        public string Text
        {
            get { return _text; }
            set { SetField(ref _text, value); }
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

        public ITextDocument TextDocument
        {
            get { return _textDocument; }
            set { SetField(ref _textDocument, value); }
        }

        // Cambiar el idioma en el que se está redactando
        public ICommand LanguageChangeCommand
        {
            get { return _languageChangeCommand; }
            set { SetField(ref _languageChangeCommand, value); }
        }

        // Crear nuevo documento
        public ICommand NewTextCommand
        {
            get { return _newTextCommand; }
            set { SetField(ref _newTextCommand, value); }
        }

        // Importar texto
        public ICommand LoadTextCommand
        {
            get { return _loadTextCommand; }
            set { SetField(ref _loadTextCommand, value); }
        }

        // Guardar texto
        public ICommand SaveTextCommand
        {
            get { return _saveTextCommand; }
            set { SetField(ref _saveTextCommand, value); }
        }

        public ICommand TextChangedCommand
        {
            get { return _textChangedCommand; }
            set { SetField(ref _textChangedCommand, value); }
        }

        public bool ShowListenButton
        {
            get { return _showListenButton; }
            set { SetField(ref _showListenButton, value); }
        }

        public ICommand ListenCommand
        {
            get { return _listenCommand; }
            set { SetField(ref _listenCommand, value); }
        }

        public bool ShowTalkButton
        {
            get { return _showTalkButton; }
            set { SetField(ref _showTalkButton, value); }
        }

        public bool ShowShareButton
        {
            get { return _showShareButton; }
            set { SetField(ref _showShareButton, value); }
        }

        public ICommand TalkCommand
        {
            get { return _talkCommand; }
            set { SetField(ref _talkCommand, value); }
        }

        /// <summary>
        /// Mostrar un selector de archivos y abrir un archivo (texto plano)
        /// </summary>
        /// <returns></returns>
        private async Task OpenTextDocumentAsync()
        {
            try
            {
                // Filter for the picker: the label "Text" maps to the single extension .txt.
                var dict = new Dictionary<string, IList<string>>();
                dict.Add("Text", new List<string> { ".txt" });

                IFile file = await FilePicker.Current.PickSingleFileAsync(dict);

                // Ok has escogido fichero:
                if (file != null)
                {
                    // The StreamReader takes the opened stream and disposes it at the end of the
                    // using block; the whole file replaces Text in one assignment.
                    using (var streamReader = new StreamReader(await file.OpenAsync(PCLExt.FileStorage.FileAccess.Read)))
                    {
                        // Se rellena el panel Text
                        Text = await streamReader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from picking, opening or reading and shows only ex.Message;
                // Text keeps its old value if the failure comes before the assignment.
                await MessageDialog.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Mostrar un selector de archivos y guardar un archivo (texto plano)
        /// </summary>
        /// <returns></returns>
        private async Task SaveTextDocumentAsync()
        {
            try
            {
                var dict = new Dictionary<string, IList<string>>();
                dict.Add("Text", new List<string> { ".txt" });

                // Same .txt filter as for opening; when the picker returns null, nothing is
                // written.
                IFile file = await FilePicker.Current.PickSaveFileAsync(dict);

                // Ok has escogido fichero:
                if (file != null)
                {
                    // ReadAndWrite does not truncate an existing file, so it is emptied first and a
                    // shorter text leaves no old bytes after it.
                    using (var streamWriter = new StreamWriter(await file.OpenAsync(PCLExt.FileStorage.FileAccess.ReadAndWrite)))
                    {
                        // Truncation comes before the write, and WriteLineAsync adds a line
                        // terminator after Text, so "abc" is saved as "abc" plus
                        // Environment.NewLine and comes back with that terminator on the next
                        // load.
                        streamWriter.BaseStream.SetLength(0);
                        // Se guarda todo el doc en un unico fichero:
                        await streamWriter.WriteLineAsync(Text);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from picking, opening or writing and shows only the exception's
                // message.
                await MessageDialog.ShowMessage(ex.Message);
            }
        }
    }
}
