/*
 * Code-behind for the workbench page: it makes Source the default responder, hands file and view
 * menu requests to its binding context, mirrors the page's enabled state onto both editors, and
 * equalizes their title widths on layout.
 */
using System;

using GUI.Interfaces;
using Smart.Core;
using TextEditor;
using GUI.Controls;
using GUI.Services.I18n;

using JustTranslate.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JustTranslate.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkBenchPage : ContentPage, IBasePage<WorkBenchPageModel>, IFileMenuController, IMenuController, IViewMenuController {

		public WorkBenchPage() {
			InitializeComponent();

			Source.SetAsDefaultResponder();

			if(Device.Idiom == TargetIdiom.Phone) {
				MainLayout.Margin = new Thickness(0, 0, 0, 0);
			}
		}

		/// <summary>
		/// The explicit cast throws if the binding context does not implement the delegate
		/// interface.
		/// </summary>
		public IFileMenuDelegate GetFileDelegate() => (IFileMenuDelegate)BindingContext;

		public IViewMenuDelegate GetViewDelegate() => (IViewMenuDelegate)BindingContext;

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
			if (propertyName == IsEnabledProperty.PropertyName) {
				Source.IsEnabled = IsEnabled;
				Target.IsEnabled = IsEnabled;

				// On re-enable, focus leaves Target and goes to Source.
				if (IsEnabled) {
					Target.Unfocus();
					Source.Focus();
				}
			}

			base.OnPropertyChanged(propertyName);
		}

		protected override void OnAppearing() { }

		protected override void OnDisappearing() {
			base.OnDisappearing();
		}

		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);

			// Syncs only once both titles have a measured width; for example, widths of 80 and 120
			// both become 120.
			if (Source.TitleWidth > 0 && Target.TitleWidth > 0) {
				double labelwidth = Math.Max(Source.TitleWidth, Target.TitleWidth);

				Source.TitleWidth = labelwidth;
				Target.TitleWidth = labelwidth;
			}
		}

		void OnClicked(object sender, EventArgs e) { }

		void Test_Clicked(object sender, EventArgs e) { }

	}
}
