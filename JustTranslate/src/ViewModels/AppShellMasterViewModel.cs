/*
 * Builds the side-menu entries for the app shell's master pane once, in the constructor, and
 * publishes them through MenuItems for binding. Each entry pairs an icon key and a title with a
 * command that forwards, when invoked, to the shell's help, social-media or app-menu delegate, to
 * a dialog, or to the registration controller. Optional groups are appended depending on trial
 * state, store build and runtime platform. Each group after the first begins with a separator
 * entry, so visible sections stay divided whichever groups are included.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GUI.Dialogs;
using GUI.Elements;
using GUI.Registration;
using GUI.Services.I18n;
using JustTranslate.Views;
using Smart.Core;
using Xamarin.Forms;
using MenuItem = GUI.Elements.MenuItem;

namespace JustTranslate.ViewModels
{
	internal class AppShellMasterViewModel : BasePageModel
	{
		private ObservableCollection<MenuItem> _menuItems;
		/// <summary>
		/// Set once, at the end of the constructor; the assignment goes through the base model's
		/// SetField.
		/// </summary>
		public ObservableCollection<MenuItem> MenuItems
		{
			get => _menuItems;
			set => SetField(ref _menuItems, value);
		}

		/// <summary>
		/// Shell reference for the commands below; they read it only when a menu item is invoked,
		/// not while the list is built.
		/// </summary>
		public AppShell AppShell { get; set; }

		public AppShellMasterViewModel()
		{
			// Each localized title passes a resource key followed by a default English text.
			I18nManager loc = I18nManager.Current;

			// The first section is always present: Preferences, a separator, then the three help
			// entries.
			List<MenuItem> items = new List<MenuItem>
			{
				new MenuItem
				{
					Icon = "fa-cog",
					Title = loc.GetLocalizeLibString("Menu_Preferences", "Preferences"),
					Command = new BaseCommand((param) => { AppShell.Current.GetAppMenuDelegate().ShowPreferencesAsync(); })
				},
				new MenuItem
				{
					IsSeparator = true
				},
				new MenuItem
				{
					Icon = "fa-question",
					Title = loc.GetLocalizeLibString("Menu_Help", "Help"),
					Command = new BaseCommand((param) => AppShell.GetHelpDelegate().ShowHelp())
				},
				new MenuItem
				{
					Icon = "fa-life-ring",
					Title = loc.GetLocalizeLibString("Menu_FirstSteps", "First Steps"),
					Command = new BaseCommand((param) => AppShell.GetHelpDelegate().ShowFirstSteps())
				},
				new MenuItem
				{
					Icon = "fa-medkit",
					Title = loc.GetLocalizeLibString("Menu_Support", "Support"),
					Command = new BaseCommand((param) => AppShell.GetHelpDelegate().ShowSupportPage())
				}
			};

			// until full version is purchased
			if (RegistationController.Current.IsTrialVersion)
			{
				// Shown only while the registration controller reports a trial version, adding a
				// Buy entry that awaits the purchase flow.
				items.AddRange(new[]{
					new MenuItem
					{
						IsSeparator = true
					},
					new MenuItem
					{
						Icon = "fa-shopping-bag",
						Title = I18nManager.Current.GetLocalizeLibString("Registration_Btn_Buy", "Buy Online"),
						Command = new BaseCommand(async (param) => await RegistationController.Current.PurchaseFullVersionAsync())
					}
				});
			}

			// do not show it for store product builds
			if (!RegistationController.Current.IsStoreProduct)
			{
				// Shown only when the build is not a store product.
				items.AddRange(new[]{
					new MenuItem
					{
						IsSeparator = true
					},
					new MenuItem
					{
						Icon = "md-security",
						Title = loc.GetLocalizeLibString("Menu_Register", "Register"),
						Command = new BaseCommand((param) => { AppShell.ShowRegisterPageAsync(); })
					}
				});
			}

			// Added for every build: newsletter and social links, then privacy and About after
			// their own separator.
			items.AddRange(new[]{
				new MenuItem
				{
					IsSeparator = true
				},
				new MenuItem
				{
					Icon = "fa-newspaper-o",
					Title = loc.GetLocalizeLibString("Menu_Newsletter", "Newsletter"),
					Command = new BaseCommand(async (param) => await new NewsletterDialog().ShowAsync())
				},
				new MenuItem
				{
					Icon = "fa-twitter",
					Title = "Twitter",
					Command = new BaseCommand((param) => AppShell.GetSocialMediaDelegate().ShowTwitter())
				},
				new MenuItem
				{
					Icon = "fa-facebook",
					Title = "Facebook",
					Command = new BaseCommand((param) => AppShell.GetSocialMediaDelegate().ShowFacebook())
				},
				new MenuItem
				{
					Icon = "fa-home",
					Title = loc.GetLocalizeLibString("Menu_Homepage", "Home Page"),
					Command = new BaseCommand((param) => AppShell.GetSocialMediaDelegate().ShowHomePage())
				},
				new MenuItem
				{
					IsSeparator = true
				},
				new MenuItem
				{
					Icon = "fa-lock",
					Title = loc.GetLocalizeLibString("Menu_PrivacyPolicy", "Privacy Policy"),
					Command = new BaseCommand((param) => AppShell.GetHelpDelegate().ShowPrivacyPolicy())
				},
				new MenuItem
				{
					Icon = "fa-info-circle",
					Title = loc.GetLocalizeLibString("Menu_About", "About"),
					Command = new BaseCommand(async (param) => { await new AboutDialog(Application.Current.MainPage).OpenAsync(); })
				}
			});

			// This does not work for UWP because on UWP there are multiple windows but the
			// links on this page all open new windows so the UWP loading animation stays
			// So we only show this menu item if the platform is WPF

			if (Device.RuntimePlatform == Device.WPF)
			{
				// Appended last, so on WPF Quit is always the final menu entry.
				items.AddRange(new[]{
				new MenuItem
				{
					IsSeparator = true
				},
				new MenuItem
				{
					Icon = "fa-power-off",
					Title = loc.GetLocalizeLibString("Menu_Quit", "Quit"),
					Command = new BaseCommand((param) => Application.Current.Quit())
				}
			});
			}

			// The list is copied once, so trial, store and platform state are captured at
			// construction and not re-evaluated.
			MenuItems = new ObservableCollection<MenuItem>(items);
		}
	}
}
