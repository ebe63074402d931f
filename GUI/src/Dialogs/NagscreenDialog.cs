/*
 * Trial reminder dialog: it greets the user with the product name, loads a language-specific
 * product info page and picture, and, once Sessions is set, runs a one-second countdown before
 * showing how much trial time is left. The primary button starts disabled and is enabled only by
 * CheckTrialPeriod when time remains, while the secondary button forwards to the buy-online event
 * and command and keeps the dialog open. MaxSessionTime and TimeConsumed should be set before the
 * dialog appears, since OnAppearing and the countdown read them.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using GUI.Controls;
using GUI.Services;
using GUI.Services.AppInfo;
using GUI.Services.I18n;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using System.IO;
using GUI.Enumerations;

namespace GUI.Dialogs 
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class NagscreenDialog : ContentDialog {
        
        public event EventHandler BuyOnlineClicked;

        public ICommand BuyOnlineCommand { set; get; }

		public event EventHandler RegisterClicked;

		public ICommand RegisterCommand { set; get; }

        public TimeSpan MaxSessionTime { set; get; }

        /// <summary>
        /// Starts at zero, so an unset value means no trial time used.
        /// </summary>
        public TimeSpan TimeConsumed { set; get; } = new TimeSpan(0, 0, 0);

        private int _sessions = 0;

        /// <summary>
        /// Each assignment starts a new countdown timer from the assigned value.
        /// </summary>
        public int Sessions
        {
            get
            {
                return _sessions;
            }
            set
            {
                _sessions = value;
                CreateWaitLoop();
            }
        }



					
        
		
		public NagscreenDialog () {
			this.InitializeComponent ();

            IsPrimaryButtonEnabled = false;
			SecondaryButtonClicked += OnBuyOnlineButtonClick;

			string welcomeText = I18nManager.Current.GetLocalizeLibString("Nagscreen_Title", "Welcome to {0}");

			WelcomeLabel.Text = string.Format(welcomeText, AppInfo.ProductName);

            LoadLanguageFiles();
        }

        public async void LoadLanguageFiles()
        {
            try
            {
				string lang = I18nManager.Current.GetDefaultLanguage();
				string path = MakeLanguagePath("Assets/Info/productinfo_{0}.html", lang);
                var infoDialogExists = await new ApplicationRootFolder().CheckExistsAsync(path);

                if (infoDialogExists == ExistenceCheckResult.FileExists)
                {
					Information.Source = string.Format("Assets/Info/productinfo_{0}.html", lang);
				}

				path = MakeLanguagePath("Assets/Info/img/productinfo_{0}.png", lang);
				var infoImgExists = await new ApplicationRootFolder().CheckExistsAsync(path);

				if (infoImgExists != ExistenceCheckResult.FileExists)
				{
					// This template has no {0}, so the shared picture path is the same for every
					// language.
					path = MakeLanguagePath("Assets/Info/img/productinfo.png", lang);
				}
                
				var fallbackExists = await new ApplicationRootFolder().CheckExistsAsync(path);
                if (fallbackExists == ExistenceCheckResult.FileExists)
                {
					var file = await new ApplicationRootFolder().CreateFileAsync(path, CreationCollisionOption.OpenIfExists);
					var bytes = await file.ReadAllBytesAsync();
					// The bytes are read once so the factory can hand out a new stream on each
					// call.
					InfoPicture.Source = ImageSource.FromStream(() => { return new MemoryStream(bytes); });
				}
            } 
            catch(Exception)
            {

            }
            
        }

		private string MakeLanguagePath (string template, string lang)
		{
			return PortablePath.Combine(
				string.Format(template, lang).Split('/'));
		}

		private void CreateWaitLoop()
        {
            var counter = Sessions;

            Device.StartTimer(new TimeSpan(0, 0, 1), () => 
            {
				Device.BeginInvokeOnMainThread(() =>
				{
                    var str_wait = I18nManager.Current.GetLocalizeLibString("Trial_PleaseWait", "Please wait");
					var str_second = I18nManager.Current.GetLocalizeLibString("Trial_WaitTimeUnit", "seconds");

                    // counter-- shows the current value then lowers it; with Sessions = 3 the
                    // ticks show 3, 2, 1, 0, and on the fifth tick the count drops to -2, which
                    // ends the wait.
                    string content = string.Format("{0} ... {1} {2}", str_wait, counter--, str_second);



                    // Expired trial time also ends the wait early, though the timer keeps ticking
                    // until the counter passes -1.
                    if (counter < -1 || (MaxSessionTime - TimeConsumed).Ticks <= 0)
                    {
						TrialInformation.Text = "";
                        CheckTrialPeriod();
                    }
                    else
                    {
						TrialInformation.Text = content;
                    }

				});
				return counter >= -1;
			});
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            var remainingTime = MaxSessionTime - TimeConsumed;
            // Fraction of trial left, e.g. 60 minutes with 20 consumed gives 0.67 (green), with 45
            // consumed 0.25 (red).
            var rest = remainingTime.TotalMinutes / MaxSessionTime.TotalMinutes;
			TrialPeriod.Progress = rest;
            if (rest > 0.5)
            {
				TrialPeriod.ProgressColor = Color.Green;
            }
            else if (rest > 0.3)
            {
				TrialPeriod.ProgressColor = Color.Yellow;
            }
            else
            {
				TrialPeriod.ProgressColor = Color.Red;
			}
        }


        private void CheckTrialPeriod()
        {
            var remainingTime = MaxSessionTime - TimeConsumed;

            if (remainingTime.Ticks > 0)
            {
				var template = I18nManager.Current.GetLocalizeLibString("Trail_Information", "You have {0} minutes left of your {1} minutes trial.");
				// Rounded to whole minutes for display, e.g. 12.6 remaining shows as 13.
				var remainingMinutes = (int)Math.Round((MaxSessionTime - TimeConsumed).TotalMinutes, 0);
				var maxMinutes = (int)Math.Round((MaxSessionTime).TotalMinutes, 0);

				TrialInformation.Text = string.Format(template, remainingMinutes, maxMinutes);

				// Only here can the primary button become enabled.
				IsPrimaryButtonEnabled = true;
            }
            else
            {
				var template = I18nManager.Current.GetLocalizeLibString("Trail_PeriodExpired", "Your trial period has expired.");
				TrialInformation.Text = template;
			}
        }

		void OnRegisterButtonClick(object sender, EventArgs e)
		{
			if (RegisterClicked != null)
				RegisterClicked(this, e);
			// The event is raised before the command, and both receive the dialog as sender or
			// parameter.
			if (RegisterCommand != null)
				RegisterCommand.Execute(this);
		}



		void OnBuyOnlineButtonClick(object sender, ContentDialogArgs e)
		{
			if (BuyOnlineClicked != null)
				BuyOnlineClicked(this, e);
            if (BuyOnlineCommand != null)
                BuyOnlineCommand.Execute(this);
            // Keeps the dialog open after the buy-online action.
            e.ShouldClose = false;
		}
	}
}
