/*
 * Collects a name and email in a dialog, checks the email's shape when the primary button is
 * pressed, and posts it with app and platform details as a form to a subscription service.
 * ShowAsync attaches the button handler before opening, so it is the entry point. The handler
 * keeps the dialog open on every click, and only a successful post closes it. Any failure shows an
 * alert and leaves the dialog open for another try.
 */
using GUI.Controls;
using GUI.Services;
using GUI.Services.AppInfo;
using GUI.Services.I18n;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GUI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsletterDialog : ContentDialog
    {
        /// <summary>
        /// Keeps the task from OpenAsync, the same one handed back to the caller of ShowAsync.
        /// </summary>
        private Task<ContentDialogResult> dialogTask;


        public NewsletterDialog()
        {
            InitializeComponent();
        }


        /// <summary>Starts showing the dialog.</summary>
        /// <returns>A task representing the result of the dialog.</returns>
        public Task<ContentDialogResult> ShowAsync()
        {
            PrimaryButtonClicked += OnPrimaryButtonClick;

            dialogTask = OpenAsync();
            return dialogTask;
        }
        private void OnPrimaryButtonClick(object sender, ContentDialogArgs e)
        {
            // Stops the click from closing the dialog; the async post decides later.
            e.ShouldClose = false;
            if (IsEmailSyntaxValid(Email.Text))
            {
                // Not awaited, so the handler returns at once while the request runs.
                registerEmailAsync();
            }
            else
            {
                Email.TextColor = Xamarin.Forms.Color.Red;
                Application.Current.MainPage.DisplayAlert("Alert", "Incorrect email format.", "OK");
            }
        }

        private bool IsEmailSyntaxValid(string emailToValidate)
        {
            // Regex.IsMatch throws on null, so null is rejected here first.
            if (emailToValidate == null)
                return false;

            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                  @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

            Regex re = new Regex(strRegex);
            if (re.IsMatch(emailToValidate))
                return true;
            else
                return false;
        }
        private async void registerEmailAsync()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Basic {BASIC_AUTH_CREDENTIALS}");

                    var postData = new Dictionary<string, string>
                     {
                         { "name", this.Name.Text },
                         { "email", this.Email.Text },
                         { "app", AppInfo.ProductName },
                         { "app_version", AppInfo.VersionString },
                         { "os",  Device.RuntimePlatform },
                         { "os_version",  "-.-.-" }
                     };
                    var content = new FormUrlEncodedContent(postData);
                    var response = await httpClient.PostAsync("https://subscribers.example/d8/restful-add-subscriber/addSubscriber?_format=hal_json", content);
                    // Throws on a non-success status, sending that case to the catch block's
                    // alert.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // Closes the dialog after a successful post, passing Canceled as the
                        // result.
                        this.CloseAsync(ContentDialogResult.Canceled);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Cannot subscribe newsletter! Please verify that you are connected to the Internet or try again later.", "OK");
                    }
                }
            }
            catch (Exception)
            {
                // Catches network errors and the status exception, so none escapes this async void
                // method.
                await Application.Current.MainPage.DisplayAlert("Alert", "Cannot subscribe newsletter! Please verify that you are connected to the Internet or try again later.", "OK");
            }
        }
    }
}
