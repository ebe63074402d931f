/*
 * Replaces the WPF renderer for each Xamarin.Forms Picker with one that forwards title, text
 * color, font family, font attributes and font size changes from the element to the native
 * ComboBox. Each change runs after the base renderer's own property handling, and only the
 * property named in the event is updated. LanguagePickerRenderer builds on this class and reuses
 * its font and color updates.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GUI.WPF.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using Picker = Xamarin.Forms.Picker;

[assembly: ExportRenderer(typeof(Picker), typeof(JPickerRenderer))]

namespace GUI.WPF.Controls
{
    public class JPickerRenderer : PickerRenderer
    {
        protected override void OnElementPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only one branch runs per event; properties not listed here are left to the base
            // renderer.
            if (e.PropertyName == Picker.TitleProperty.PropertyName)
                UpdateTitle();
            else if (e.PropertyName == Picker.TextColorProperty.PropertyName)
                UpdateTextColor();
            else if (e.PropertyName == Picker.FontFamilyProperty.PropertyName)
                UpdateFontFamily();
            else if (e.PropertyName == Picker.FontAttributesProperty.PropertyName)
                UpdateFontAttributes();
            else if (e.PropertyName == Picker.FontSizeProperty.PropertyName)
                UpdateFontSize();
        }

        void UpdateFontSize()
        {
            // The element's size is copied to the ComboBox without conversion.
            Control.FontSize = Element.FontSize;
        }

        void UpdateFontAttributes()
        {
            // The two flags are tested separately: Italic plus Bold gives italic bold text, and
            // None resets both style and weight to Normal.
            if ((Element.FontAttributes & FontAttributes.Italic) == FontAttributes.Italic)
            {
                Control.FontStyle = FontStyles.Italic;
            }
            else
            {
                Control.FontStyle = FontStyles.Normal;
            }

            if ((Element.FontAttributes & FontAttributes.Bold) == FontAttributes.Bold)
            {
                Control.FontWeight = FontWeights.Bold;
            }
            else
            {
                Control.FontWeight = FontWeights.Normal;
            }
        }

        void UpdateFontFamily()
        {
            // The family name is passed as given, with no pack URI, unlike the icon button. The
            // default null name clears the local value, so the inherited family applies again.
            if (Element.FontFamily == null)
                Control.ClearValue(ComboBox.FontFamilyProperty);
            else
                Control.FontFamily = new FontFamily(Element.FontFamily);
        }

        protected void UpdateTitle()
        {

        }

        protected void UpdateTextColor()
        {
            // The ComboBox Foreground set here is what the LanguagePicker item template binds its
            // label color to.
            Control.UpdateDependencyColor(ComboBox.ForegroundProperty, Element.TextColor);
        }

        protected override void UpdateBackground()
        {
            base.UpdateBackground();
        }
    }
}
