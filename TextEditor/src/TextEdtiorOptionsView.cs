/*
 * Builds an options panel where a user picks font family, font size, theme and zoom for a text
 * editor that shows reference text from an embedded resource. The constructor fills the picker
 * item lists, makes the view its own binding context, loads the XAML, and then assigns the four
 * bindable properties. The picker change handlers push each choice into the editor and into the
 * matching property. OnPropertyChanged maps each property change back to a picker selection. Both
 * the size and zoom handlers set the editor's font size to the picker size times Zoom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GUI.Services.Fonts;
using GUI.Services.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TextEditor
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TextEdtiorOptionsView : ContentView
	{
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create (nameof (FontFamily), typeof(string), typeof (TextEdtiorOptionsView), "None");
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create (nameof (FontSize), typeof(double), typeof (TextEdtiorOptionsView), 0.0, BindingMode.TwoWay);
		public static readonly BindableProperty ThemeProperty = BindableProperty.Create (nameof (Theme), typeof(Themes), typeof (TextEdtiorOptionsView), Themes.Theme_Default, BindingMode.TwoWay);
		/// <summary>
		/// Zoom is a multiplier, not a percentage: OnZoomChanged stores 1.25 for the "125 %" entry.
		/// </summary>
		public static readonly BindableProperty ZoomProperty = BindableProperty.Create (nameof (Zoom), typeof(double), typeof (TextEdtiorOptionsView), 0.0, BindingMode.TwoWay);

		public IList<string> FontFamilyList { get; private set; }

		public IList<string> ThemesList { get; private set; }

		public IList<string> FontSizesList { get; private set; }

		public IList<string> ZoomList { get; private set; }

		public string ReferenceText { get; set; }

		public string _fontFamily;

		public double _fontSize;

		public FontAttributes _fontAttributes;

		public double Zoom {
			get => (double)GetValue (ZoomProperty);
			set => SetValue (ZoomProperty, value);
		}

		public Themes Theme {
			get => (Themes)GetValue (ThemeProperty);
			set => SetValue (ThemeProperty, value);
		}

		public string FontFamily {
			get => (string)GetValue (FontFamilyProperty);
			set => SetValue (FontFamilyProperty, value);
		}

		public double FontSize {

			get => (double)GetValue (FontSizeProperty);
			set => SetValue (FontSizeProperty, value);
		}

		/// <summary>
		/// These are zoom percentages, kept in ascending order. UpdateAndSetZoomFactor inserts
		/// unlisted values only into a copy.
		/// </summary>
		int[] zoomFactors = new[] { 25, 50, 75, 100, 125, 175, 200, 400 };

		public TextEdtiorOptionsView ()
		{
			FontFamilyList = GetFontFamilies ();
			ThemesList = GetThemes ();
			FontSizesList = GetSizes ();
			ReferenceText = ReadText ();
			ZoomList = GetZoomValues ();

			BindingContext = this;

			_fontAttributes = FontAttributes.None;
			_fontSize = Device.GetNamedSize (NamedSize.Micro, Type.GetType ("Xamarin.Forms.Label"));
			_fontFamily = "Arial";

			// InitializeComponent runs after the lists and binding context are ready, so the XAML
			// bindings see filled lists. It also runs before the property assignments below,
			// because each assignment reaches OnPropertyChanged, which uses the pickers this call
			// creates.
			InitializeComponent ();

			FontFamily = _fontFamily;
			FontSize = _fontSize;
			Theme = Themes.Theme_Night;
			Zoom = 1;
		}

		IList<string> GetZoomValues ()
		{
			return GetZoomValues (zoomFactors);
		}

		/// <summary>
		/// Picker text and later lookups must use the same "{n,3} %" format. For example, 25
		/// becomes " 25 %" and 100 becomes "100 %".
		/// </summary>
		List<string> GetZoomValues (int [] values)
		{
			var list = new List<string> ();

			foreach (var item in values) {
				list.Add ($"{item,3} %");
			}

			return list;
		}

		string ReadText ()
		{
			var assembly = typeof (TextEdtiorOptionsView).GetTypeInfo ().Assembly;

			using (Stream stream = assembly.GetManifestResourceStream ("TextEditor.Assets.referencetext.txt")) {
				using (StreamReader reader = new StreamReader (stream)) {
					return reader.ReadToEnd ();
				}
			}
		}

		/// <summary>
		/// Loads the same embedded text straight into the editor on the main thread. It then sets
		/// InputTransparent, so the editor ignores touches and stays a preview.
		/// </summary>
		void InitializeTextEditor ()
		{
			Device.BeginInvokeOnMainThread (() => {
				var assembly = typeof (TextEdtiorOptionsView).GetTypeInfo ().Assembly;

				using (Stream stream = assembly.GetManifestResourceStream ("TextEditor.Assets.referencetext.txt")) {
					using (StreamReader reader = new StreamReader (stream)) {
						TextEditor.Text = reader.ReadToEnd ();
					}
				}

				TextEditor.InputTransparent = true;
			});
		}

		IList<string> GetSizes ()
		{
			var sizes = new List<string> ();

			for (int i = 8; i < 24; i++) {
				// The width-2 format pads single digits, so 8 becomes " 8". OnFontSizeChanged
				// still parses it, because int.TryParse accepts surrounding whitespace.
				// OnPropertyChanged looks sizes up with the same format.
				sizes.Add ($"{i,2}");
			}

			return sizes;
		}

		IList<string> GetFontFamilies ()
		{
			var list = new List<string> ();

			foreach (var item in FontManager.Current.GetFonts ()) {
				list.Add (item.Name);
			}

			return list;
		}

		IList<string> GetThemes ()
		{
			var list = new List<string> ();

			foreach (Themes theme in Enum.GetValues (typeof (Themes))) {
				// OnThemeChanged maps these strings back with ConvertToTheme, and
				// OnPropertyChanged looks them up with GetProperString. Both conversions must
				// agree for a selection to be found.
				list.Add (ThemesUtils.GetProperString (theme));
			}

			return list;
		}

		void OnFontFamilyChanged (object sender, EventArgs e)
		{
			FontFamily = (string)FontFamilyPicker.SelectedItem;

			this.TextEditor.FontFamily = FontFamily;
		}

		void OnThemeChanged (object sender, EventArgs e)
		{
			var item = (string)ThemesPicker.SelectedItem;
			var theme = ThemesUtils.ConvertToTheme (item);

			this.TextEditor.Theme = theme;
			this.Theme = theme;
		}

		void OnFontSizeChanged (object sender, EventArgs e)
		{
			var item = (string)FontSizePicker.SelectedItem;
			if (int.TryParse (item, out int size)) {
				// FontSize keeps the unzoomed picker size, and only the editor gets the product.
				// For example, size 12 at zoom 1.25 gives 15.
				this.TextEditor.FontSize = size * Zoom;
				FontSize = size;
			}
		}

		void OnZoomChanged (object sender, EventArgs e)
		{
			var item = (string)ZoomPicker.SelectedItem;
			// If the entry is null or does not parse, the handler changes nothing. Otherwise "125
			// %" gives a factor of 125 and a Zoom of 1.25.
			if (item != null && int.TryParse (item.Replace ('%', '\0'), out int factor)) {
				Zoom = factor / 100.0;
				this.TextEditor.FontSize = FontSize * Zoom;
			}
		}

		/// <summary>
		/// Each branch selects the picker entry whose text matches the new property value. IndexOf
		/// returns -1 for a value not in the list, which leaves that picker with no selection.
		/// </summary>
		protected override void OnPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			if (propertyName == FontFamilyProperty.PropertyName) {
				FontFamilyPicker.SelectedIndex = FontFamilyList.IndexOf (FontFamily);
			} else if (propertyName == FontSizeProperty.PropertyName) {
				// A font size that is not a whole number from 8 to 23, such as the Micro named
				// size set in the constructor, has no matching entry.
				FontSizePicker.SelectedIndex = FontSizesList.IndexOf ($"{FontSize,2}");
			} else if (propertyName == ThemeProperty.PropertyName) {
				ThemesPicker.SelectedIndex = ThemesList.IndexOf (ThemesUtils.GetProperString (Theme));
			} else if (propertyName == ZoomProperty.PropertyName) {
				UpdateAndSetZoomFactor ();
			}
		}

		void UpdateAndSetZoomFactor ()
		{
			var factors = zoomFactors;
			// A zoom of 1.25 gives 125, found at index 4. A zoom of 1.5 gives 150, which is not
			// listed, so it is inserted in sorted order into a copy. zoomFactors stays unchanged,
			// so at most one extra entry is shown. A listed zoom is selected by its entry in the
			// items shown, which may hold that extra entry.
			var value = (int)Math.Round (Zoom * 100);
			var index = Array.IndexOf (zoomFactors, value);

			if (index < 0) {
				var list = new List<int> (factors) {
					value
				};

				list.Sort ();

				factors = list.ToArray ();

				var zoomItems = GetZoomValues (factors);
				this.ZoomPicker.ItemsSource = zoomItems;
				this.ZoomPicker.SelectedIndex = zoomItems.IndexOf ($"{value,3} %");
			} else {
				this.ZoomPicker.SelectedIndex = this.ZoomPicker.Items.IndexOf ($"{value,3} %");
			}
		}
	}
}
