/*
 * Coordinates the workbench's translate, read-aloud and dictation actions around a bound page
 * model. Translation takes the next domain in rotation from TranslationDomains, runs a
 * TranslationClient behind a busy dialog, writes the result into the model's target text and turns
 * a failed status into a localized message. Read-aloud and dictation are toggles: a held
 * SpeechClient or a dictation subscription marks a run as active, and calling the same handler
 * again stops it. Setting Model moves a listener onto the new source model, so a language change
 * restarts active dictation in the new language.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using jalada.Components.GUI.Views;
using Smart.Core;
using GUI.Services.I18n;
using GUI.Dialogs;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Smart.ViaVoice;
using ContentDialogResult = GUI.Dialogs.ContentDialogResult;

namespace JustTranslate.Translation
{
    public class TranslationController : BindableObject
    {
        public static readonly BindableProperty PageProperty =
             BindableProperty.Create("Page", typeof(Page), typeof(TranslationController));

        public static readonly BindableProperty ModelProperty =
             BindableProperty.Create("Model", typeof(WorkBenchPageModel), typeof(TranslationController));

        public static readonly BindableProperty AnchorProperty =
             BindableProperty.Create("Anchor", typeof(Grid), typeof(TranslationController));

        /// <summary>
        /// One shared instance is created on first access to Current; with PublicationOnly, threads
        /// that race may each build one, but all of them receive the first instance published.
        /// </summary>
        private static Lazy<TranslationController> s_current =
           new Lazy<TranslationController>(() => new TranslationController(), LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Non-null while a read-aloud run is active; OnTextToSpeech checks it to decide whether to
        /// start a run or stop one.
        /// </summary>
        private SpeechClient _speechClient;

        /// <summary>
        /// Non-null while dictation runs; disposing it ends the subscription to recognized phrases.
        /// </summary>
        private IDisposable _voiceListener;

        public event EventHandler SourceLanguageChanged;
        public event EventHandler TargetLanguageChanged;

        public static TranslationController Current
        {
            get { return s_current.Value; }
        }

        public WorkBenchPageModel Model
        {
            get { return (WorkBenchPageModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Set to 400 by the constructor and changed only through SetDemoTextLimit; here it fills
        /// the placeholder in the quota message.
        /// </summary>
        public short DEMO_TEXT_LIMIT { get; private set; }

        public TranslationController()
        {
            DEMO_TEXT_LIMIT = 400;
        }

        public void SetDemoTextLimit(short limit)
        {
            DEMO_TEXT_LIMIT = limit;
        }

        /// <summary>
        /// Neither call is awaited, so the caller continues while the dialog opens or closes.
        /// </summary>
        private void IndicateTranslationRunning(bool OnOff)
        {
            if (OnOff)
                BusyDialog.ShowBusyStateAsync();
            else
                BusyDialog.CloseAsync();
        }

        /// <summary>
        /// Remembers the source model that carries the handler, so the handler can be detached when
        /// Model is replaced.
        /// </summary>
        private EditorViewModel _model;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only a change of Model rewires the listener; detaching from the previous source
            // model first keeps reassignments from stacking handlers.
            if (propertyName == ModelProperty.PropertyName)
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }

                if (Model != null)
                {
                    Model.SourceModel.PropertyChanged += OnModelPropertyChanged;
                }

                _model = Model != null ? Model.SourceModel : null;
            }
        }

        /// <summary>
        /// When the source language changes during dictation, the old subscription is disposed and
        /// the field set to null, so the call to OnSpeechToText takes its start branch and
        /// subscribes again with the new language.
        /// </summary>
        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Language")
            {
                if(_voiceListener != null)
                {
                    _voiceListener.Dispose();
                    _voiceListener = null;
                    OnSpeechToText(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Does nothing for empty or whitespace source text. Each call builds a new client on the
        /// next rotated domain, so consecutive translations cycle through the domain list.
        /// </summary>
        public async void OnTranslate(object sender, EventArgs args)
        {
            if (!String.IsNullOrWhiteSpace(Model.SourceText))
            {
                try
                {
                    var client = new TranslationClient(TranslationDomains.Current.NextDomain);
                    client.SubscriptionContingentExceeded += OnSubscriptionContingentExceeded;
                    IndicateTranslationRunning(true);

                    await Task.Delay(200);


                    // Only Success goes on to connect; any other result keeps this status and
                    // falls through to the error dialog.
                    var status = await client.CheckInternetStatus();

                    if (status == TranslationClientStatus.Success)
                    {
                        var connection = await client.OpenConnectionAsync(Model);

                        var text = await client.TranslateTextAsync(connection);
                        Model.TargetText = text;

                        // Reading the client's status again lets a failure reported during
                        // translation reach the same error dialog, even though the target text has
                        // already been set.
                        status = client.Status;
                    }

                    // The busy dialog is closed before the message opens. A status other than the
                    // three named ones leaves the message unset, while the title is still set.
                    if (status != TranslationClientStatus.Success)
                    {
                        IndicateTranslationRunning(false);

                        var messageDlg = new MessageDialog();
                        messageDlg.IsCancelButtonVisible = false;
                        if (status == TranslationClientStatus.NoConnection)
                            messageDlg.Message = I18nManager.Current.GetLocalizeLibString("Internet_TryAgain", "Please check your internet connection or try again later.");
                        else if (status == TranslationClientStatus.ServiceUnreachable)
                            messageDlg.Message = I18nManager.Current.GetLocalizeAppString("Translation_ServiceUnreachable", "The Translation-Service is unreachable. Please check your internet connection or try again later.");
                        else if (status == TranslationClientStatus.ServiceRefused)
                            messageDlg.Message = I18nManager.Current.GetLocalizeAppString("Translation_ServiceRefused", "Connection could not be established with host. Please check your internet connection or try again later.");
                        messageDlg.Title = I18nManager.Current.GetLocalizeLibString("Internet_Error", "Internet Error");
                        await messageDlg.OpenAsync();
                    }
                }
                catch (NoInternetAccessException ex)
                {
                    // ShowInternetAccessError is not awaited, so the finally block closes the busy
                    // dialog while this message is still open.
                    ShowInternetAccessError(ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure leaves the target text unchanged and shows its message.
                    IndicateTranslationRunning(false);
                    await MessageDialog.ShowMessage(ex.Message);
                }
                finally
                {
                    // Runs on every path, including success, so a close is requested again even
                    // where a failure branch already closed the dialog.
                    IndicateTranslationRunning(false);
                }
            }
        }

        private async void ShowInternetAccessError(string message)
        {
            await new MessageDialog
            {
                Message = message,
                Title = I18nManager.Current.GetLocalizeLibString("Internet_NoConnection", "No Internet Access")
            }
            .OpenAsync();
        }

        /// <summary>
        /// The quota dialog fills {0} with DEMO_TEXT_LIMIT, so the default limit gives a message
        /// about text up to 400 characters. The primary Buy button opens the order page; Close does
        /// nothing further.
        /// </summary>
        private async void OnSubscriptionContingentExceeded(object sender, TranslationClientExceededEventArgs e)
        {
            var dialog = new MessageDialog();
            dialog.FullSizeDesired = false;
            dialog.Title = "The source text is too long!";
            var hint1 = String.Empty;
            // The localized title replaces the literal title set just above.
            dialog.Title = I18nManager.Current.GetLocalizeAppString("Registration_Quota_Title", "The source text is too long!");
            hint1 = I18nManager.Current.GetLocalizeAppString("Registration_Quota_Hint", "The Demo-Version supports only text up to {0} characters. Please shorten your text or buy a license.");
            dialog.Message = String.Format(hint1, this.DEMO_TEXT_LIMIT);
            dialog.PrimaryButtonText = I18nManager.Current.GetLocalizeAppString("Quota_Buy", "Buy");
            dialog.SecondaryButtonText = I18nManager.Current.GetLocalizeAppString("Quota_Close", "Close");
            var result = await dialog.OpenAsync();
            if(result == ContentDialogResult.Primary)
            {
                AppShell.Current.GetRegisterDelegate().ShowOrderPageAsync();
            }
        }

        /// <summary>
        /// Starts reading the target text aloud when no client is active and there is text, and
        /// otherwise stops the active client. With no active client and empty target text, nothing
        /// happens.
        /// </summary>
        public async void OnTextToSpeech(object sender, EventArgs args)
        {
            if (_speechClient == null && !String.IsNullOrWhiteSpace(Model.TargetText))
            {
                // This run keeps its own client, so a later toggle can stop and replace it.
                var speechClient = _speechClient = new SpeechClient();
                try
                {
                    speechClient.CleanUp();                    
                    var connection = await speechClient.OpenConnectionAsync(Model);
                    await speechClient.SpeakAsync(connection);
                }
                catch (NoInternetAccessException ex)
                {
                    ShowInternetAccessError(ex.Message);
                }
                catch (OperationCanceledException)
                {
                    // Stopped before the speaking began.
                }
                finally
                {
                    // The reference is cleared at the end unless a newer client has replaced it,
                    // so the next call starts a new client instead of stopping one.
                    if (_speechClient == speechClient)
                        _speechClient = null;
                }
            }
            else if (_speechClient != null)
            {
                // Stops it whether it is playing or still fetching the next clip.
                _speechClient.Stop();
                // Clearing the field at once lets the next call start a fresh run even before the
                // stopped run reaches its finally block.
                _speechClient = null;
            }
        }

        /// <summary>
        /// A second call while dictation is active disposes the subscription instead of starting a
        /// new one. A source language of "*" falls back to the current culture.
        /// </summary>
        public void OnSpeechToText(object sender, EventArgs args)
        {
            if(_voiceListener == null)
            {
                if (Model.SourceModel.Language != "*")
                {
                    try
                    {
                        // If the language name cannot become a culture, its HResult is shown in
                        // hex, and dictation still starts with whatever language recognition
                        // already had.
                        SpeechRecognition.Current.CurrentLanguage = new System.Globalization.CultureInfo(Model.SourceModel.Language);
                    }
                    catch(Exception ex)
                    {
                        MessageDialog.ShowMessage(string.Format("Language not supported (0x{0:X})", ex.HResult));
                    }
                    
                }
                else
                {
                    SpeechRecognition.Current.CurrentLanguage = System.Globalization.CultureInfo.CurrentCulture;
                }

                try
                {
                    // Each recognized phrase is inserted into the source document followed by a
                    // space, so consecutive phrases stay apart. If subscribing throws, the field
                    // stays null and the next call tries again.
                    _voiceListener = SpeechRecognition.Current.ContinuousDictation()
                                    .Subscribe(phrase =>
                                    {
                                        Model.SourceModel.TextDocument.InsertText(phrase + " ");
                                    });
                }
                catch(Exception ex)
                {
                    MessageDialog.ShowMessage(ex.Message);
                }
            }
            else
            {
                _voiceListener.Dispose();
                _voiceListener = null;
            }
        }
    }
}
