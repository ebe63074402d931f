/*
 * Hosts an editor beside a title inside a flex layout. Setting the title width triggers a
 * relayout, and the view's enabled state is copied onto the inner editor. Each size allocation
 * picks the layout's vertical justification from how tall it is compared with the New element.
 */
using GUI;
using GUI.Controls;
using Smart.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TextEditor;

namespace JustTranslate.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditorView : ContentView, IBaseView<ViewModels.EditorViewModel>
	{

// INITIALIZATION _______________________________________________________________
// Construction

		public EditorView()
		{
			InitializeComponent();
		}


// ACCESS _______________________________________________________________________
// Other

		public double TitleWidth
		{
			// The getter returns the rendered width, which can lag a newly set WidthRequest until
			// layout runs.
			get { return Title.Width; }
			set
			{
				Title.WidthRequest = value;
				FlexLayout.ForceLayout();
			}
		}


// CONFIGURATION ________________________________________________________________
// Other

		public void SetAsDefaultResponder()
		{
			Editor.IsDefaultResponder = true;
		}


// INTERFACE ____________________________________________________________________
// Property Change

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			// Set Enabled state manually
			if (propertyName == IsEnabledProperty.PropertyName)
				Editor.IsEnabled = IsEnabled;

			base.OnPropertyChanged(propertyName);
		}


// Layout

		double _titleWidth = -1;
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (_titleWidth < 0)
				_titleWidth = Title.Width;

			// Skips allocations with zero or negative size, which occur before real layout.
			if (width > 0 && height > 0)
			{
				// With New 40 high, a 70-high layout is below 80 and gets Start, while a 100-high
				// layout gets Center.
				if (FlexLayout.Height < 2 * New.Height)
				{
					FlexLayout.JustifyContent = FlexJustify.Start;
				}
				else
				{
					FlexLayout.JustifyContent = FlexJustify.Center;
				}
			}
		}

	}
}
