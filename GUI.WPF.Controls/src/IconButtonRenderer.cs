using System;
using System.ComponentModel;
using System.Windows.Media;
using GUI.WPF.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using IconButton = GUI.Controls.IconButton;

[assembly: ExportRenderer(typeof(IconButton), typeof(IconButtonRenderer))]

namespace GUI.WPF.Controls
{
    /// <summary>
    /// The following is a workaround that allows the button to always use the "Segoe MDL2 Assets"
    /// font, as opposed to the app default, which overrides resource name.
    /// </summary>
    class IconButtonRenderer : ButtonRenderer
    {
        protected override void OnElementPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // Only font changes are intercepted; the family is re-resolved against the application
            // pack URI so a resource font name resolves inside the app.
            if (e.PropertyName == Button.FontProperty.PropertyName)
            {
                Control.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), Element.FontFamily);
            }
            // The base handler runs after the family is set, so any font work it does follows this
            // assignment.
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
