/*
 * Renders the shared LanguagePicker as a ComboBox whose items show an icon and a text label, using
 * a XAML template parsed at run time. The element's ItemsSource is handed to the ComboBox
 * directly, and the selected index is kept in step both ways: element index changes are pushed to
 * the control, and user selections are written back to the element. Font and color updates come
 * from JPickerRenderer. Dispose detaches the selection handler and drops the item source, once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using GUI.WPF.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Platform.WPF;

[assembly: ExportRenderer(typeof(GUI.Controls.LanguagePicker), typeof(LanguagePickerRenderer))]

namespace GUI.WPF.Controls
{
    public class LanguagePickerRenderer : JPickerRenderer
    {
        /// <summary>
        /// Makes Dispose run its cleanup and the base disposal only on the first call.
        /// </summary>
        bool _isDisposed;

        /// <summary>
        /// Does not call the base implementation, so the native ComboBox and its setup all come
        /// from this method.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                // The ComboBox is created once and reused when the element is replaced.
                if (Control == null)
                {
                    SetNativeControl(new ComboBox());
                    Control.SelectionChanged += OnControlSelectionChanged;
                }
                ApplyDataTemplate();
                UpdateTitle();
                // Items are taken directly from the element's source, so each entry must expose
                // ImageSource and Display. They are set before the index, with the selection
                // handler off, so the selection the new source clears is not pushed into the
                // element.
                Control.SelectionChanged -= OnControlSelectionChanged;
                Control.ItemsSource = Element.ItemsSource;
                Control.SelectionChanged += OnControlSelectionChanged;
                // With the handler attached again, setting the index raises SelectionChanged,
                // which writes the same index back to the element.
                UpdateSelectedIndex();
                UpdateTextColor();
            }
        }

        protected void ApplyDataTemplate()
        {
            // Each item's ImageSource goes through the converter, resolved from the assembly named
            // in the conv namespace, and Display becomes the label text.
            string xamlTemplate = @"<DataTemplate xmlns:conv=""clr-namespace:GUI.WPF.Converter;assembly=lorretix.Components.GUI.WPF"" > <DataTemplate.Resources><conv:AssetPathToUriConverter x:Key=""AssetPathToUriConverter""/></DataTemplate.Resources><WrapPanel Margin=""0 1 0 1"" ><Image Width=""24"" Height=""24"" Source=""{Binding ImageSource, Converter={StaticResource AssetPathToUriConverter}}"" Stretch=""Fill"" VerticalAlignment=""Center"" HorizontalAlignment=""Center"" Margin=""0,0,5,0""></Image> <Label Content=""{Binding Display}"" Foreground=""{TemplateBinding ComboBox.Foreground}"" VerticalAlignment=""Center"" HorizontalAlignment=""Center""/> </WrapPanel></DataTemplate>";
            var context = new ParserContext();
            context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
            // Maps the default and x prefixes, which the template string uses without declaring
            // them.
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            // Parsed on every call, so each new element gets its own template; malformed XAML or
            // an unloadable converter assembly throws here.
            DataTemplate template = (DataTemplate)XamlReader.Parse(xamlTemplate, context);
            Control.ItemTemplate = template;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // SelectedIndex is the only property added to those the JPickerRenderer chain already
            // handles.
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
                UpdateSelectedIndex();
        }

        void UpdateSelectedIndex()
        {
            Control.SelectedIndex = Element.SelectedIndex;
        }

        void OnControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Element != null)
            {
                // The element then reports its change, which sets Control.SelectedIndex to the
                // value it already has, so the exchange ends there.
                Element.SelectedIndex = Control.SelectedIndex;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {

                if (Control != null)
                {
                    Control.SelectionChanged -= OnControlSelectionChanged;
                    // Drops the control's reference to the element's collection.
                    Control.ItemsSource = null;
                }
            }
            // Set on both paths, so any later call returns at the guard.
            _isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
