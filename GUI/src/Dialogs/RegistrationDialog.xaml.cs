/*
 * Collects a user's name, organization, email and serial number and uses them to activate or
 * deactivate a license through the shared RegistationController.Current. When the dialog appears,
 * the stored registration model fills the fields and a status line, while the constructor enables
 * either the primary (activate) button or the deactivate button depending on whether that model is
 * activated. Field edits and both actions run ValidateFields, which writes the first problem found
 * into the Error label. Activation and deactivation each copy trimmed field values into a freshly
 * loaded model, assign it to the controller's Model, call the controller, and save the model only
 * on success.
 */
using GUI.Registration;
using GUI.Services.AppInfo;
using GUI.Services.I18n;
using lorretix.Utilities;
using System;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace GUI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationDialog : ContentDialog
    {        const string emailRegex = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        /// <summary>
        /// Raised by the secondary button before BuyOnlineCommand runs; the dialog stays open
        /// afterwards.
        /// </summary>
        public event EventHandler BuyOnlineClicekd;

        /// <summary>
        /// Executed with this dialog as its parameter on each secondary-button click; a null
        /// command is skipped.
        /// </summary>
        public ICommand BuyOnlineCommand { get; set; }

        /// <summary>
        /// Set true only after a successful activation and false only after a successful
        /// deactivation; an already activated model returns early from ActivateLicenseAsync without
        /// setting it.
        /// </summary>
        public bool IsRegistered { get; private set; }

        public RegistrationDialog()
        {
            InitializeComponent();

            PrimaryButtonClicked += OnPrimaryButtonClicked;
            SecondaryButtonClicked += OnSecondaryButtonClick;

            // InitButtonsAsync is async void, so the constructor returns before the model loads
            // and the button states change once loading completes.
            InitButtonsAsync();
        }

        private async void InitButtonsAsync()
        {
            RegistrationModel model = await RegistationController.Current.LoadModelAsync(true);

            if (model.IsActivated)
            {
                IsPrimaryButtonEnabled = false;
                DeactivateButton.IsEnabled = true;
                DeactivateButton.Opacity = 1.0;
            }
            else
            {
                IsPrimaryButtonEnabled = true;
                DeactivateButton.IsEnabled = false;
                // The reduced opacity marks the disabled deactivate button visually.
                DeactivateButton.Opacity = 0.6;
            }
        }

        void OnSecondaryButtonClick(object sender, ContentDialogArgs e)
        {
            BuyOnlineClicekd?.Invoke(this, e);

            BuyOnlineCommand?.Execute(this);

            // Keeping ShouldClose false leaves the dialog open after the buy action.
            e.ShouldClose = false;
        }

        /// <summary>
        /// Gives null rather than an empty string for null, empty or whitespace-only input, so
        /// blank fields are stored as null; for example "  Ann " becomes "Ann" and "   " becomes
        /// null.
        /// </summary>
        string TrimString(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                return str.Trim();
            }
            return null;
        }

        void OnPrimaryButtonClicked(object sender, ContentDialogArgs e)
        {
            if (ValidateFields())
            {
                // The close decision must be on e before this handler returns, so the async
                // activation goes through AsyncHelper.RunSync; the dialog closes only when
                // ActivateLicenseAsync returns true.
                e.ShouldClose = AsyncHelper.RunSync(() => ActivateLicenseAsync());
            }
            else
            {
                e.ShouldClose = false;
            }
        }

        /// <summary>
        /// Returns true when the model is already activated or the controller reports Activated; on
        /// Exceeded or any other result it writes a message to Error and returns false, which keeps
        /// the dialog open.
        /// </summary>
        async Task<bool> ActivateLicenseAsync()
        {
            bool result = false;

            RegistrationModel model = await RegistationController.Current.LoadModelAsync(true);

            // When already activated, the values typed into the fields are not applied to the
            // model.
            if (model.IsActivated)
            {
                return true;
            }

            model.Name = TrimString(Name.Text);
            model.Organization = TrimString(Organization.Text);
            model.Email = TrimString(Email.Text);
            model.SerialNumber = TrimString(SerialNumber.Text);
            
            // The new values are assigned to the controller's Model before
            // ActivateApplicationAsync is called, since that call takes no arguments.
            RegistationController.Current.Model = model;

            RegistrationResult error = await RegistationController.Current.ActivateApplicationAsync();

            if (error == RegistrationResult.Activated)
            {
                this.IsRegistered = true;
                model.IsActivated = this.IsRegistered;

                // The save is posted to the main thread and not awaited, so true is returned
                // before the model has been saved.
                Device.BeginInvokeOnMainThread(() =>
                {
                    RegistationController.Current.SaveModelAsync(model);
                });

            }
            else if (error == RegistrationResult.Exceeded)
            {
                string exceededMessage = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Activation_Exceeded",
                    "You have activate {0} on too many devices. Please deactivate one or more installations first.");

                // The {0} placeholder in the localized text is replaced with the product name.
                this.Error.Text = string.Format(exceededMessage, AppInfo.ProductName);

                return false;
            }
            else
            {
                this.Error.Text = I18nManager.Current.GetLocalizeLibString(
                      "Registration_Activation_Fails",
                      "Could not activate your license. Check your Internet connection.");

                return false;
            }

            // Reached only when the result was Activated.
            result = true;

            return result;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // With a null default, the Message label keeps its existing text when the lookup
            // yields null.
            string message = I18nManager.Current.GetLocalizeLibString("Registration_Message", null);

            if (message != null)
            {
                // {0} receives the localized buy-button label and {1} the literal "Buy Online".
                Message.Text = string.Format(
                    message,
                    I18nManager.Current.GetLocalizeLibString("Registration_Btn_Buy", null),
                    "Buy Online");
            }

            RegistrationModel model = await RegistationController.Current.LoadModelAsync(true);

            Name.Text = model.Name;
            Organization.Text = model.Organization;
            Email.Text = model.Email;
            SerialNumber.Text = model.SerialNumber;

            // A status line appears only when a name was saved before, so a model with no name
            // shows no activation state.
            if (model.Name != null)
            {
                if (!model.IsActivated)
                {
                    Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Not_Activated",
                    "License is not activated.");
                }
                else
                {
                    Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Is_Activated",
                    "License is activated.");
                }
            }

            if (Device.RuntimePlatform == Device.macOS)
            {
                // On macOS the serial number entry uses the micro named size.
                this.SerialNumber.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Entry));
            }
        }

        /// <summary>
        /// Runs only when all fields validate; on Deactivated it clears IsRegistered, shows the
        /// not-activated status and saves the model.
        /// </summary>
        async void OnDeactivateClickedAsync(object sender, EventArgs e)
        {
            if (ValidateFields())
            {
                var model = await RegistationController.Current.LoadModelAsync(true);
                model.Name = this.TrimString(this.Name.Text);
                model.Organization = this.TrimString(this.Organization.Text);
                model.Email = this.TrimString(this.Email.Text);
                model.SerialNumber = this.TrimString(this.SerialNumber.Text);
                // IsActivated is cleared before the call, but the model is saved only when the
                // result is Deactivated.
                model.IsActivated = false;

                RegistationController.Current.Model = model;

                RegistrationResult result = await RegistationController.Current.DeactivateApplicationAsync();

                if (result == RegistrationResult.Deactivated)
                {
                    this.IsRegistered = false;
                    this.Error.Text = I18nManager.Current.GetLocalizeLibString("Registration_Not_Activated", "License is not activated.");
                    RegistationController.Current.SaveModelAsync(model);
                }
                // The dialog closes with Ok whatever the deactivation result; CloseAsync is not
                // awaited.
                this.CloseAsync(ContentDialogResult.Ok);
                model = null;
            }
        }

        void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            // A blank name is reported directly; otherwise full validation runs so Error shows the
            // first failing field, or clears.
            if (string.IsNullOrWhiteSpace(Name.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                   "Registration_Error_Name", "You must enter a valid name.");
            }
            else
            {
                ValidateFields();
            }
        }

        bool IsEmailAddress(string text)
        {
            bool result = false;

            if (!string.IsNullOrWhiteSpace(text))
            {
                // The trimmed text is matched ignoring case, so uppercase letters and surrounding
                // spaces are accepted.
                result = Regex.IsMatch(text.Trim(), emailRegex, RegexOptions.IgnoreCase);
            }
            return result;
        }

        /// <summary>
        /// Runs on a focus event rather than on each keystroke.
        /// </summary>
        void OnEmailChanged(object sender, FocusEventArgs e)
        {
            if (!IsEmailAddress(Email.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Error_Mail", "Email address is not valid.");

            }
            else
            {
                ValidateFields();
            }
        }

        void OnSerialNumberChanged(object sender, FocusEventArgs e)
        {
            RegistationController ctrl = RegistationController.Current;
            // Validity of the serial number is decided entirely by the controller's
            // CheckSerialNumber.
            if (!ctrl.CheckSerialNumber(SerialNumber.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Error_Serialnumber", "Serial number is not valid.");
            }
            else
            {
                ValidateFields();
            }
        }

        /// <summary>
        /// Checks name, email and serial number in that order and reports only the first failure; a
        /// blank name together with a bad email shows only the name error. When all pass, Error is
        /// emptied, which also removes any activation status text.
        /// </summary>
        bool ValidateFields()
        {
            bool result = false;

            if (string.IsNullOrWhiteSpace(Name.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Error_Name", "You must enter a valid name.");
            }
            else if (!IsEmailAddress(Email.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Error_Mail", "Email address is not valid.");
            }
            else if (!RegistationController.Current.CheckSerialNumber(SerialNumber.Text))
            {
                Error.Text = I18nManager.Current.GetLocalizeLibString(
                    "Registration_Error_Serialnumber", "Serial number is not valid.");
            }
            else
            {
                result = true;
                Error.Text = "";
            }

            return result;
        }
    }
}
