using System;
using System.Collections.Generic;
using GUI.Dialogs;
using GUI.Elements;
using GUI.Interfaces;
using GUI.Registration;
using GUI.Services.Platform;
using GUI.Services.WebAddresses;
using Smart.Core;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using JustTranslate.Dialogs;
using JustTranslate.Views;

namespace JustTranslate.ViewModels
{
    public class AppShellModel : BasePageModel, IRegisterDelegate, ISocialMediaDelegate, IHelpDelegate, IAppMenuDelegate
    {
        private IList<ToolbarItem> _toolbarItems;

        public AppShellModel()
        {
            string imageFolder = "";
            if (Device.RuntimePlatform != Device.Android)
            {
                imageFolder = "Assets/UI/";
            }

            var toolbarItems = new List<ToolbarItem>();
            bool isLight = Preferences.Current.IsLightTheme;
            toolbarItems.Add(new LightDarkToggleItem
            {
                Text = "Style",
                IsOn = !isLight,
                IsLightMode = isLight,

                OnLightIcon = imageFolder + "sun_light.png",
                OnDarkIcon = imageFolder + "sun_dark.png",
                OffLightIcon = imageFolder + "moon_light.png",
                OffDarkIcon = imageFolder + "moon_dark.png",
                Command = new BaseCommand((sender) => { this.OnStyleChanged((LightDarkToggleItem)sender); })
            });
            toolbarItems.Add(new LightDarkToolbarItem
            {
                Text = "Options",
                IsLightMode = isLight,
                LightIcon = imageFolder + "gear_light.png",
                DarkIcon = imageFolder + "gear_dark.png",
                Command = new BaseCommand((para) => { AppShell.Current.GetAppMenuDelegate().ShowPreferencesAsync(); })
            });
#if !__UWP__
            if (Device.Idiom != TargetIdiom.Phone)
            {
                var windowInterface = DependencyService.Get<IWindowSupport>();
                if (windowInterface != null)
                {
                    toolbarItems.Add(new LightDarkToggleItem
                    {
                        Text = "Fullscreen",
                        IsOn = windowInterface.IsFullScreen(),
                        IsLightMode = isLight,

                        OnLightIcon = imageFolder + "minimize_light.png",
                        OnDarkIcon = imageFolder + "minimize_dark.png",
                        OffLightIcon = imageFolder + "maximize_light.png",
                        OffDarkIcon = imageFolder + "maximize_dark.png",
                        Command = new BaseCommand((sender) =>
                        {
                            if (windowInterface.IsFullScreen())
                            {
                                windowInterface.ExitFullScreen();
                            }
                            else
                            {
                                windowInterface.EnterFullScreen();
                            }
                        })
                    });
                }
            }
            else
            {
                var windowInterface = DependencyService.Get<IWindowSupport>();
                if (windowInterface != null)
                {
                    windowInterface.EnterFullScreen();
                    AppShell.Current.ForceLayout();
                }
            }
#endif
            ToolbarItems = toolbarItems;
        }
        void OnStyleChanged(LightDarkToggleItem sender)
        {
            foreach (LightDarkToolbarItem item in ToolbarItems)
            {
                item.IsLightMode = (bool)sender.IsOn;
            }
            Preferences.Current.IsLightTheme = (bool)sender.IsOn;
            AppShell.Current.LoadStyleSheetAsync((bool)sender.IsOn);
        }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
            private set { SetField(ref _toolbarItems, value); }
        }

        public void ShowFacebook()
        {
            Device.OpenUri(new Uri(AddressService.Current.FaceBook));
        }

        public void ShowHomePage()
        {
            Device.OpenUri(new Uri(AddressService.Current.HomePage));
        }
        public void ShowNewsletter()
        {
            Device.OpenUri(new Uri(AddressService.Current.Newsletter));
        }
        public void ShowTwitter()
        {
            Device.OpenUri(new Uri(AddressService.Current.Twitter));
        }

        public async void ShowRegisterPage()
        {
            await AppShell.Current.ShowRegisterPageAsync();
        }

        public void ShowPrivacyPolicy()
        {
            Device.OpenUri(new Uri(AddressService.Current.PrivacyPolicy));
        }

        public async void ShowOrderPageAsync()
        {
            await RegistationController.Current.PurchaseFullVersionAsync();
        }

        public async void ShowFirstSteps()
        {
            FirstStepsDialog dialog = new FirstStepsDialog();
            await dialog.OpenAsync();
        }
        public async void ShowHelp()
        {
            HelpDialog dialog = new HelpDialog();
            await dialog.OpenAsync();
        }

        public void ShowSupportPage()
        {
            Device.OpenUri(new Uri(AddressService.Current.SupportPage));
        }

        public async void ShowPreferencesAsync()
        {
            OptionsDialog dialog = new OptionsDialog()
            {
                FontFamily = JustTranslate.Views.AppShell.Current.WorkBenchModel.FontFamily,
                FontSize = JustTranslate.Views.AppShell.Current.WorkBenchModel.FontSize,
                Zoom = JustTranslate.Views.AppShell.Current.WorkBenchModel.ZoomFactor,
                Theme = JustTranslate.Views.AppShell.Current.WorkBenchModel.Theme

            };
            var result = await dialog.OpenAsync();
            if (ContentDialogResult.Primary == result)
            {
                JustTranslate.Views.AppShell.Current.WorkBenchModel.FontFamily = dialog.FontFamily;
                JustTranslate.Views.AppShell.Current.WorkBenchModel.FontSize = dialog.FontSize;
                JustTranslate.Views.AppShell.Current.WorkBenchModel.ZoomFactor = dialog.Zoom;
                JustTranslate.Views.AppShell.Current.WorkBenchModel.Theme = dialog.Theme;
                JustTranslate.Views.AppShell.Current.WorkBenchModel.SaveData();
            }
        }

        public async void ShowAboutDialogAsync()
        {
            AboutDialog dialog = new AboutDialog(Application.Current.MainPage);
            await dialog.OpenAsync();
        }
    }
}
