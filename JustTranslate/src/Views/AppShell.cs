/*
 * Acts as the app's root master-detail shell: it builds a cached master menu and navigation detail
 * page, and hooks menu selection, session-timer ticks and the web-address service when
 * constructed. On appearing it applies the stored light or dark theme, animates the hidden detail
 * into view, then runs a licensing gate. Non-store builds pass through the EULA and possibly a nag
 * dialog; other builds validate the license, fall back to showing trial information, or quit. Menu
 * controller interfaces are served by returning WorkBenchModel or the binding context. Theme
 * changes rebuild the shell, detail and master resources around the chosen stylesheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GUI.Dialogs;
using GUI.Interfaces;
using JustTranslate.ViewModels;
using Smart.Core;
using Smart.Forms;
using Xamarin.Forms;
using GUI.Registration;
using GUI.Resources;

namespace JustTranslate.Views
{
    public class AppShell : BaseMasterDetailPage<AppShellModel>, IFileMenuController, IMenuController, IViewMenuController,
        ISocialMediaController, IRegisterController, IHelpMenuController, IAppMenuController, IServiceController, IStyleController
    {
        /// <summary>
        /// Menu id to navigation page, filled lazily by NavigateFromMenu so each menu page is built
        /// once and reused on later selections.
        /// </summary>
        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        /// <summary>
        /// Raised after startup gating lets the app continue (EULA accepted, license valid, or
        /// trial); never raised on the paths that quit.
        /// </summary>
        public event EventHandler InitializedEvent;

        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed shell.
        /// </summary>
        public static AppShell Current { get; private set; }

        /// <summary>
        /// Assigned from outside; the file/view delegates, SendServiceRequest and the trial message
        /// all dereference it, so it must be set before they run.
        /// </summary>
        public WorkBenchPageModel WorkBenchModel { get; set; }

        bool _IsLightMode;
        /// <summary>
        /// Every assignment, even of the same value, reloads the stylesheet; the load is async
        /// void, so the setter returns before styles are applied.
        /// </summary>
        public bool IsLightMode { get => _IsLightMode;
            set
            {
                _IsLightMode = value;
                LoadStyleSheetAsync(_IsLightMode);
            }
        }

        public AppShell()
        {
            Current = this;

            Master = this.GetPageFromCache<AppShellMasterViewModel>() as Page;
            // On macOS the master is hidden and given zero width so the detail fills the window.
            if (Device.RuntimePlatform == Device.macOS)
            {
                Master.IsVisible = false;
                Master.WidthRequest = 0;
            }
            else
            {
                Master.IsVisible = true;
            }
            ((AppShellMaster)Master).ListView.ItemSelected += OnMenuItemSelected;
            ((AppShellMasterViewModel)Master.BindingContext).AppShell = this;

            MasterBehavior = MasterBehavior.SplitOnLandscape;

            Detail = this.GetPageFromCache<AppNavigationPageModel>() as NavigationPage;
            // Detail stays invisible until OnAppearing has finished laying it out and sets opacity
            // back to 1.
            Detail.Opacity = 0;
            IsPresented = true;

            // Each timer period stores the total consumed time in preferences, which the nag
            // dialog later reads.
            SessionTimer.Current.NextTimePeriod += OnNextTimePeriod;

            GUI.Services.WebAddresses.AddressService.InitAddressServiceAsync(this, "JustTranslate.Assets.WebAddresses.json");
        }

        void OnNextTimePeriod(object sender, SessionTimerEventArgs e)
        {
            JustTranslate.ViewModels.Preferences.Current.TimeConsumed = e.TimeConsumed;
        }

        /// <summary>
        /// Clearing first keeps repeated appearances from duplicating the model's toolbar items.
        /// </summary>
        void UpdateToolbarItems()
        {
            Detail.ToolbarItems.Clear();
            foreach (var toolitem in this.GetPageModel<AppShellModel>().ToolbarItems)
            {
                Detail.ToolbarItems.Add(toolitem);
            }
        }

        /// <summary>
        /// Closes the flyout after any selection so the detail page is shown on layouts where the
        /// master overlays it.
        /// </summary>
        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsPresented = false;
        }

        /// <summary>
        /// Forwards app sleep to the detail's binding context only when it implements
        /// IPageVisibilityChange.
        /// </summary>
        public void OnSleep()
        {
            if (Detail.BindingContext is IPageVisibilityChange p)
            {
                p.OnDisappearing();
            }
        }

        /// <summary>
        /// Pushes the shell's IsEnabled down to both child pages so disabling the shell blocks
        /// input to the whole UI.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Detail.IsEnabled = IsEnabled;
                Master.IsEnabled = IsEnabled;
            }
            base.OnPropertyChanged(propertyName);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.UWP)
            {
                Xamarin.Forms.PlatformConfiguration.WindowsSpecific.Page.SetToolbarPlacement(
                    this.On<Xamarin.Forms.PlatformConfiguration.Windows>(),
                    Xamarin.Forms.PlatformConfiguration.WindowsSpecific.ToolbarPlacement.Top);
            }

            // Missing setting defaults to light mode; assigning through the property triggers the
            // stylesheet load.
            IsLightMode = GUI.Services.Settings.AppSettings.Current.GetValueOrDefault("lightMode", true);

            UpdateToolbarItems();

            // Animates the detail to its bounds over 250 ms before titles, presentation and
            // visibility are set.
            await Detail.LayoutTo(DetailBounds, 250u, null);
            if (Detail is NavigationPage nav)
            {
                nav.CurrentPage.Title = "Just Translate";
            }

            Master.Title = "Just Translate";

            IsPresented = false;
            ForceLayout();

            if (Detail.BindingContext is IPageVisibilityChange p)
            {
                p.OnAppearing();
            }

            Detail.Opacity = 1;

            // Non-store products skip license validation below and go through the EULA instead.
            if (!RegistationController.Current.IsStoreProduct)
            {
                var result = await ShowEulaAsync();
                if (result == ContentDialogResult.Yes)
                {
                    Preferences.Current.IsFirstRun = false;
                    InitializedEvent?.Invoke(this, EventArgs.Empty);
                    // Not awaited, so the nag check runs after InitializedEvent has already fired.
                    ShowNagscreenAsync();
                }
                else
                {
                    await Task.Delay(1500);
                    Xamarin.Forms.Application.Current.Quit();
                }

                // Ends here so the store-license validation below never runs for non-store
                // products.
                return;
            }

            var validationResult = await RegistationController.Current .ValidateLicenseAsync(true);
            if (RegistrationResult.Valid == validationResult)
            {
                // Briefly disables the detail for 500 ms before signalling initialization.
                Detail.IsEnabled = false;
                await Task.Delay(500);
                Detail.IsEnabled = true;
                InitializedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // An invalid license still lets a trial continue, after the expiration text is
                // shown; anything else quits after a delay.
                if (RegistationController.Current.IsTrialVersion)
                {
                    Detail.IsEnabled = false;
                    await ShowTrialVersionExpirationDateAsync();                    
                    await Task.Delay(500);
                    Detail.IsEnabled = true;
                    InitializedEvent?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    await Task.Delay(1500);
                    Xamarin.Forms.Application.Current.Quit();
                }
            }
        }

        /// <summary>
        /// For a trial with a known expiration date, writes it using the current culture's full
        /// date-time pattern; with no date the text is left unchanged; for non-trials it is
        /// cleared.
        /// </summary>
        public async Task ShowTrialVersionExpirationDateAsync()
        {
            if (RegistationController.Current.IsTrialVersion)
            {
                var culture = System .Globalization.CultureInfo .CurrentCulture;
                var dtf = culture.DateTimeFormat;

                var date = await RegistationController.Current.GetExpirationDateAsync();
                if(date.HasValue)
                {
                    var dstr = date.HasValue ? date.Value.ToString(dtf.FullDateTimePattern) : null;
                    WorkBenchModel .TrialInformation = "This is a trial version. Expiration date: " + dstr; 
                }
            }
            else
            {
                WorkBenchModel.TrialInformation = "";
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// WorkBenchModel serves both the file and the view menu.
        /// </summary>
        public IFileMenuDelegate GetFileDelegate()
        {
            return WorkBenchModel;
        }

        public IViewMenuDelegate GetViewDelegate()
        {
            return WorkBenchModel;
        }

        /// <summary>
        /// Hard casts throw InvalidCastException if the binding context lacks the interface, unlike
        /// the as-casts in GetRegisterDelegate and GetHelpDelegate, which yield null.
        /// </summary>
        public ISocialMediaDelegate GetSocialMediaDelegate()
        {
            return (ISocialMediaDelegate)BindingContext;
        }

        public IAppMenuDelegate GetAppMenuDelegate()
        {
            return (IAppMenuDelegate)BindingContext;
        }

        /// <summary>
        /// Only WorkBench and About ids are created here; any other id not already cached makes the
        /// indexer below throw KeyNotFoundException.
        /// </summary>
        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuItemType.WorkBench:
                        MenuPages.Add(id, new NavigationPage(new WorkBenchPage()));
                        break;
                    case (int)MenuItemType.About:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
                }
            }

            var newPage = MenuPages[id];
            // Reselecting the page already shown does nothing, not even closing the flyout.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android a 100 ms pause separates the detail swap from closing the flyout.
                    await Task.Delay(100);
                }

                IsPresented = false;
            }
            return;
        }

        /// <summary>
        /// Picks one of four sheets by idiom and theme, e.g. a tablet with isLight false loads
        /// Styles/darkstyle.css.
        /// </summary>
        public async void LoadStyleSheetAsync(bool isLight = true)
        {
            var manager = new StyleSheetManager();
            var styleSheet = Device.Idiom == TargetIdiom.Phone ?
                isLight ? await manager.GetStyleSheetByNameAsync("Styles/lightstyle_mobile.css")
                        : await manager.GetStyleSheetByNameAsync("Styles/darkstyle_mobile.css") :
                isLight ? await manager.GetStyleSheetByNameAsync("Styles/lightstyle.css")
                        : await manager.GetStyleSheetByNameAsync("Styles/darkstyle.css");

            // The existing dictionary becomes a merged dictionary of a new one with the sheet
            // added on top; each call nests earlier dictionaries, including earlier sheets, one
            // level deeper.
            var appResources = new ResourceDictionary();
            appResources.Add(Resources);
            Resources = appResources;
            Resources.Add(styleSheet);

            var detailResources = new ResourceDictionary();
            detailResources.Add(Detail.Resources);
            Detail.Resources = detailResources;
            Detail.Resources.Add(styleSheet);

            var masterResources = new ResourceDictionary();
            masterResources.Add(Master.Resources);
            Master.Resources = masterResources;
            Master.Resources.Add(styleSheet);
        }

        public IRegisterDelegate GetRegisterDelegate()
        {
            return BindingContext as IRegisterDelegate;
        }

        public IHelpDelegate GetHelpDelegate()
        {
            return BindingContext as IHelpDelegate;
        }

        /// <summary>
        /// The dialog's buy command opens the order page through the register delegate; the dialog
        /// result goes back to the caller.
        /// </summary>
        public Task<ContentDialogResult> ShowRegisterPageAsync()
        {
            return new RegistrationDialog()
            {
                BuyOnlineCommand = new BaseCommand((param) =>
                {
                    GetRegisterDelegate().ShowOrderPageAsync();
                })
            }.OpenAsync();
        }

        /// <summary>
        /// The EULA is shown, after a 1500 ms delay, only on first run; otherwise Yes is returned
        /// at once. OnAppearing clears IsFirstRun on acceptance.
        /// </summary>
        async Task<ContentDialogResult> ShowEulaAsync()
        {
            if (Preferences.Current.IsFirstRun)
            {
                await Task.Delay(1500);
                var result = await new EulaDialog().OpenAsync();
                return result;
            }
            else
            {
                var result = await Task.FromResult(ContentDialogResult.Yes);
                return result;
            }
        }

        /// <summary>
        /// With an invalid license, shows a nag dialog seeded with session count, session limit and
        /// consumed time; with a valid one, only briefly disables the detail.
        /// </summary>
        async void ShowNagscreenAsync()
        {
            var result = await RegistationController.Current.ValidateLicenseAsync(true);
            if (RegistrationResult.Valid != result)
            {
                ContentDialogResult dialogCloseResult;

                await Task.Delay(1500);
                var dialog = new NagscreenDialog()
                {
                    Sessions = Preferences.Current.Sessions,
                    MaxSessionTime = Preferences.Current .MaxSessionTime,
                    TimeConsumed = Preferences.Current.TimeConsumed,

                    BuyOnlineCommand = new BaseCommand((param) =>
                    {
                        GetRegisterDelegate().ShowOrderPageAsync();
                    }),

                    RegisterCommand = new BaseCommand(async (param) =>
                    {
                        ((View)param).IsEnabled = false;

                        // The command parameter is cast to both View and NagscreenDialog, so it
                        // must be the dialog itself; a Yes from registration closes the nag with
                        // Yes after 1500 ms.
                        var dlgResult  = await ShowRegisterPageAsync();
                        if(dlgResult == ContentDialogResult.Yes)
                        { 
                            await Task.Delay(1500);
                            Device .BeginInvokeOnMainThread(() =>
                            {
                                ((NagscreenDialog)param).CloseAsync(ContentDialogResult.Yes);
                            });
                        }

                        Device .BeginInvokeOnMainThread(() =>
                        {
                            ((View)param).IsEnabled = true;
                        });

                    })
                };
                dialogCloseResult = await dialog.OpenAsync();

                await Task.Delay(1500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // None quits the app, Yes counts a new session and restarts timing, and any
                    // other result does nothing.
                    if (dialogCloseResult == ContentDialogResult.None)
                    {
                        Application.Current.Quit();
                    }
                    else if(dialogCloseResult == ContentDialogResult.Yes)
                    {
                        // Builds on the dialog's value, e.g. Sessions 3 becomes 4.
                        Preferences.Current.Sessions = dialog.Sessions + 1;
                        SessionTimer.Current.StartTimer();
                    }
                });
            }
            else
            {
                Detail.IsEnabled = false;
                await Task .Delay(500);
                Detail.IsEnabled = true;
            }
        }

        /// <summary>
        /// Passes the service name and properties to WorkBenchModel unchanged.
        /// </summary>
        public void SendServiceRequest(string serviceName, IDictionary properties)
        {
            WorkBenchModel.OnServiceRequest(serviceName, properties);
        }
    }
}
