/*
 * Acts as the app's root master-detail page: it builds the menu and the navigation detail, applies
 * a light or dark style sheet, and runs the licensing flow when first shown. OnAppearing applies
 * the stored theme, rebuilds the toolbar, lays out and reveals the detail, then either shows the
 * EULA and nag screen for non-store builds or validates the license for store builds.
 * InitializedEvent is raised only on the paths that let the user in; the others quit the app.
 * Session timer events keep the consumed trial time in preferences. Menu and service requests are
 * handed on to WorkBenchModel or to the binding context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GUI.Dialogs;
using GUI.Interfaces;
using GUI.Registration;
using GUI.Resources;
using GUI.Services;
using GUI.Services.Platform;
using GUI.Services.WebAddresses;
using GUI.Services.Settings;
using JustTranslate.ViewModels;
using Smart.Core;
using Smart.Forms;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace JustTranslate.Views
{
    public class AppShell : BaseMasterDetailPage<AppShellModel>, IFileMenuController, IMenuController, IViewMenuController, ISocialMediaController, IRegisterController,
        IHelpMenuController, IAppMenuController, IServiceController, IStyleController
    {
        /// <summary>
        /// Set in the constructor, so it refers to the most recently created shell and lets other
        /// code reach it statically.
        /// </summary>
        public static AppShell Current { get; private set; }

        /// <summary>
        /// Assigned from outside; the file and view delegates, trial text and service requests all
        /// use it, so it must be set before any of those run.
        /// </summary>
        public WorkBenchPageModel WorkBenchModel { get; set; }

        /// <summary>
        /// Keyed by menu id so each menu page is built once and reused on later navigation.
        /// </summary>
        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        private bool _IsLightMode;

        /// <summary>
        /// Setting this reloads the style sheet right away, but the load is not awaited, so the new
        /// look appears only after the assets finish loading.
        /// </summary>
        public bool IsLightMode { get => _IsLightMode; set
            {
                _IsLightMode = value;
                LoadStyleSheetAsync(_IsLightMode);
                
            } }

        public AppShell()
        {
            Current = this;

            // The master is created first because its list view and view model are wired back to
            // this shell just below.
            Master = this.GetPageFromCache<AppShellMasterViewModel>() as Page;
            // On macOS the menu is hidden and given zero width, so only the detail area shows.
            if(Device.RuntimePlatform == Device.macOS)
            {
                Master.IsVisible = false;
                Master.WidthRequest = 0;
            }
            else
            {
                Master.IsVisible = true;
            }

            (Master as AppShellMaster).ListView.ItemSelected += OnMenuItemSelected;

            ((AppShellMasterViewModel)Master.BindingContext).AppShell = this;
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            Detail = this.GetPageFromCache<AppNavigationPageModel>() as NavigationPage;
            // The detail stays transparent until OnAppearing has styled and laid it out; opacity
            // is set to 1 only near the end of that method.
            Detail.Opacity = 0;
            IsPresented = true;

            // The consumed session time is written to preferences every period, so it is kept even
            // if the app quits without warning; once the trial has run out, all of it is stored as consumed.
            SessionTimer.Current.NextTimePeriod += OnNextTimePeriod;
            SessionTimer.Current.SessionExpired += OnSessionExpired;

            // Addresses are read from an embedded JSON resource; the call is not awaited, so the
            // constructor finishes before loading ends.
            AddressService.InitAddressServiceAsync(this, "JustTranslate.Assets.WebAddresses.json");
        }

        /// <summary>
        /// Each period reports the total consumed time, which replaces the stored value instead of
        /// adding to it.
        /// </summary>
        private void OnNextTimePeriod(object sender, SessionTimerEventArgs e) => Preferences.Current.TimeConsumed = e.TimeConsumed;

        /// <summary>
        /// On expiry the stored consumed time is set to the maximum, so the next start sees the
        /// trial budget fully used.
        /// </summary>
        private void OnSessionExpired(object sender, EventArgs e) => Preferences.Current.TimeConsumed = Preferences.Current.MaxSessionTime;

        private void UpdateToolbarItems()
        {
            // Runs on the main thread because toolbar items are UI state. Clearing first keeps
            // repeated calls from adding items twice.
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = this.Detail as NavigationPage;
                page.CurrentPage.ToolbarItems.Clear();
                foreach (var toolbarItem in this.GetPageModel<AppShellModel>().ToolbarItems)
                {
                    page.CurrentPage.ToolbarItems.Add(toolbarItem);
                }

            });
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selecting an entry only closes the drawer; no navigation happens in this handler.
            IsPresented = false;  
        }

        public void OnSleep()
        {
            // Only the detail's page model is told; the master gets no notice.
            if (Detail.BindingContext is IPageVisibilityChange page)
                page.OnDisappearing();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Passes the shell's IsEnabled down to both halves, so disabling the shell blocks
            // input in the menu and the detail alike.
            if (propertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                Detail.IsEnabled = this.IsEnabled;
                //also set master to enable, because there may be important buttons there
                Master.IsEnabled = this.IsEnabled;
            }
            base.OnPropertyChanged(propertyName);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.UWP)
            {
                Xamarin.Forms.PlatformConfiguration.WindowsSpecific.Page.SetToolbarPlacement(this.On<Xamarin.Forms.PlatformConfiguration.Windows>(), Xamarin.Forms.PlatformConfiguration.WindowsSpecific.ToolbarPlacement.Top);
            }

            // Falls back to the light theme when no setting has been stored.
            IsLightMode = AppSettings.Current.GetValueOrDefault("lightMode", true);
            UpdateToolbarItems();
            // Layout is awaited so the page model is told it appeared only after the detail has
            // its final bounds.
            await this.Detail.LayoutTo(this.DetailBounds);

            if (this.Detail is NavigationPage page)
            {
                page.CurrentPage.Title = "Just Translate";
            }
               
            Master.Title = "Just Translate";
            IsPresented = false; // show only detail

            ForceLayout();

            // reinvoke page appearing, because this operation is async...
            if (Detail.BindingContext is IPageVisibilityChange pageModel)
                pageModel.OnAppearing();


            Detail.Opacity = 1;


            // Non-store builds go through the EULA and then the nag screen, and return here, so
            // the license check below runs only for store builds.
            if (!RegistationController.Current.IsStoreProduct)
            {
                var result = await ShowEulaAsync();

                /*eula accepted*/
                if (result == ContentDialogResult.Primary)
                {
                    Preferences.Current.IsFirstRun = false;
                    this.InitializedEvent?.Invoke(this, EventArgs.Empty);
                    ShowNagscreenAsync();
                }
                else
                {
                    /*eula refused*/
                    await Task.Delay(1500);
                    // A refused EULA quits after a 1.5 second pause.
                    Application.Current.Quit();
                }

                return;


            }

            // Success and trial both briefly disable the detail for 500 ms before raising
            // InitializedEvent; the trial path first writes the expiration text. Any other result
            // quits after 1.5 seconds.
            var registrationResult = await RegistationController.Current.ValidateLicenseAsync(true);

            if (registrationResult == RegistrationResult.Success)
            {
                this.Detail.IsEnabled = false;
                await Task.Delay(500);
                this.Detail.IsEnabled = true;
                this.InitializedEvent?.Invoke(this, EventArgs.Empty);
            }
            else if (RegistationController.Current.IsTrialVersion)
            {
                this.Detail.IsEnabled = false;
                await this.ShowTrialVersionExpirationDateAsync();
                await Task.Delay(500);
                this.Detail.IsEnabled = true;
                this.InitializedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                await Task.Delay(1500);
                Application.Current.Quit();
            }
        }

        public async Task ShowTrialVersionExpirationDateAsync()
        {
            if (RegistationController.Current.IsTrialVersion)
            {
                // The date uses the current culture's full pattern; under en-US that is "dddd,
                // MMMM d, yyyy h:mm:ss tt". If no date comes back, the existing text is left
                // unchanged. Non-trial builds clear it.
                var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                var expirationDate = await RegistationController.Current.GetExpirationDateAsync();
                if(expirationDate.HasValue)
                {
                    var value = expirationDate.HasValue ? expirationDate.Value.ToString(format.FullDateTimePattern) : null;
                    this.WorkBenchModel.TrialInformation = $"This is a trial version. Expiration date: {value}";
                }
                
            }
            else
            {
                this.WorkBenchModel.TrialInformation = "";
            }
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();
        }

        #region interface implementations

        /// <summary>
        /// File and view delegates come from WorkBenchModel. The social media and app menu
        /// delegates are hard casts of BindingContext and throw if it lacks the interface, whereas
        /// the register and help getters below use as and return null.
        /// </summary>
        public IFileMenuDelegate GetFileDelegate() => WorkBenchModel;
        public IViewMenuDelegate GetViewDelegate() => WorkBenchModel;
        public ISocialMediaDelegate GetSocialMediaDelegate() => (ISocialMediaDelegate)this.BindingContext;
        public IAppMenuDelegate GetAppMenuDelegate() => (IAppMenuDelegate)this.BindingContext;

        /// <summary>
        /// Navigate From Master Menu
        /// </summary>
        /// <returns>The navigate from menu.</returns>
        /// <param name="id">Identifier.</param>
        public async Task NavigateFromMenu(int id)
        {
            // Only ids 0 and 1 build pages; any other id not already cached adds nothing, and the
            // lookup below then throws KeyNotFoundException.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case 0:
                        MenuPages.Add(id, new NavigationPage(new WorkBenchPage()));
                        break;
                    case 1:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;

                }
            }

            var newPage = MenuPages[id];

            // The swap happens only when the target differs, so choosing the page already shown
            // does nothing.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                //delay needed due to oversensitive drawer gestures in android
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }

        /// <summary>
        /// Loads the style sheet from embedded assets
        /// </summary>
        /// <param name="isLight">When set to <c>true</c> is light.</param>
        public async void LoadStyleSheetAsync(bool isLight = true)
        {
            // Phones with known display info narrower than 400 DIP try the small sheet first. For
            // example, a light phone 360 DIP wide gets lightstyle_mobile_small.css. If that
            // returns null, the info is empty or the display is wider, the regular mobile sheet is
            // used. Other idioms use the desktop sheet.
            var manager = new StyleSheetManager();
            StyleSheet styleSheet = null;

            if (Device.Idiom == TargetIdiom.Phone)
            {
                var displayInfo = DeviceInformation.GetMainDisplayInfo();
                if(!displayInfo.IsEmpty && displayInfo.DIPWidth < 400)
                {
                    if (isLight)
                        styleSheet = await manager.GetStyleSheetByNameAsync("Styles/lightstyle_mobile_small.css");
                    else
                        styleSheet = await manager.GetStyleSheetByNameAsync("Styles/darkstyle_mobile_small.css");
                }

                if (styleSheet == null)
                {
                    if (isLight)
                        styleSheet = await manager.GetStyleSheetByNameAsync("Styles/lightstyle_mobile.css");
                    else
                        styleSheet = await manager.GetStyleSheetByNameAsync("Styles/darkstyle_mobile.css");
                }
               
            }
            else
            {
                if(isLight)
                    styleSheet = await manager.GetStyleSheetByNameAsync("Styles/lightstyle.css");
                else
                    styleSheet = await manager.GetStyleSheetByNameAsync("Styles/darkstyle.css");
            }

            // The shell, detail and master each get a fresh dictionary that merges their old
            // resources, with the new sheet added on top, so existing resources stay reachable.
            var resources = new ResourceDictionary();
            resources.Add(this.Resources);
            this.Resources = resources;
            Resources.Add(styleSheet);

            resources = new ResourceDictionary();
            resources.Add(Detail.Resources);
            Detail.Resources = resources;
            Detail.Resources.Add(styleSheet);

            resources = new ResourceDictionary();
            resources.Add(Master.Resources);
            Master.Resources = resources;
            Master.Resources.Add(styleSheet);
        }

        #region IRegisterController

        /// <summary>
        /// Gets the register delegate.
        /// </summary>
        /// <returns>The register delegate.</returns>
        public IRegisterDelegate GetRegisterDelegate()
        {
            // Returns null when the binding context does not implement the interface.
            return this.BindingContext as IRegisterDelegate;
        }

        #endregion

        #region IHelpMenuController

        public IHelpDelegate GetHelpDelegate()
        {
            return this.BindingContext as IHelpDelegate;
        }

        #endregion

        public Task<ContentDialogResult> ShowRegisterPageAsync()
        {
            // The buy command opens the order page through the register delegate. The dialog
            // result goes back to the caller, which is the nag screen's register command.
            var dialog = new RegistrationDialog()
            {
                BuyOnlineCommand = new BaseCommand(param =>
                {
                    this.GetRegisterDelegate().ShowOrderPageAsync();

                })
            };

            return dialog.OpenAsync();
        }


        async Task<ContentDialogResult> ShowEulaAsync()
        {
            /*important to delay it due to running it on the iPhone*/
            if (Preferences.Current.IsFirstRun)
            {
                await Task.Delay(1500);
                var dialog = new EulaDialog();
                return await dialog.OpenAsync();
            }
            else{
                return await Task.FromResult(ContentDialogResult.Primary);
            }
        }

        async void ShowNagscreenAsync()
        {
            // The license is checked again here, and a registered copy skips the nag screen and
            // only gets the brief 500 ms disable of the detail.
            var result = await RegistationController.Current.ValidateLicenseAsync(true);

            /*no nag screen if registered*/
            if(result != RegistrationResult.Success)
            {
                await Task.Delay(1500);
                // The dialog shows the stored session count, budget and consumed time. Its
                // register command expects its parameter to be the dialog itself, since it is cast
                // both to VisualElement and to NagscreenDialog.
                var dialog = new NagscreenDialog()
                {
                    Sessions = Preferences.Current.Sessions,
                    MaxSessionTime = Preferences.Current.MaxSessionTime,
                    TimeConsumed = Preferences.Current.TimeConsumed,
                    BuyOnlineCommand = new BaseCommand(param =>
                    {
                        this.GetRegisterDelegate().ShowOrderPageAsync();
                    }),
                    RegisterCommand = new BaseCommand(async (param) =>
                    {
                        (param as VisualElement).IsEnabled = false;

                        // The sender is disabled while registration is open and re-enabled
                        // afterwards; a successful registration closes the nag screen with Primary
                        // after 1.5 seconds.
                        var registerResult = await ShowRegisterPageAsync();

                        //in case of registration
                        if (registerResult == ContentDialogResult.Primary)
                        {
                            await Task.Delay(1500);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                (param as NagscreenDialog).CloseAsync(ContentDialogResult.Primary);
                            });
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            (param as VisualElement).IsEnabled = true;
                        });
                    }),
                };

                var result1 = await dialog.OpenAsync();

                await Task.Delay(1500);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Primary counts one more session and starts the timer with the stored budget
                    // and consumed time. None quits the app. Any other result leaves the timer
                    // stopped.
                    if (result1 == ContentDialogResult.Primary)
                    {
                        Preferences.Current.Sessions = dialog.Sessions + 1;
                        SessionTimer.Current.MaxSessionTime = Preferences.Current.MaxSessionTime;
                        SessionTimer.Current.TimeConsumed = Preferences.Current.TimeConsumed;
                        SessionTimer.Current.StartTimer();
                    }
                    else if (result1 == ContentDialogResult.None)
                    {
                        Application.Current.Quit();
                    }

                });
            }
            else
            {
                this.Detail.IsEnabled = false;
                await Task.Delay(500);
                this.Detail.IsEnabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Occurs when initialized event has been occurred.
        /// </summary>
        public event EventHandler InitializedEvent;

        /// <summary>
        /// Sends the service request.
        /// </summary>
        /// <param name="serviceName">Service name.</param>
        /// <param name="properties">Properties.</param>
        public void SendServiceRequest(string serviceName, System.Collections.IDictionary properties)
        {
            // Each service request goes straight to WorkBenchModel, so that must be set first.
            this.WorkBenchModel.OnServiceRequest(serviceName, properties);
        }

    }
}
