using GUI.Icons.Module;
using GUI.Services.AppInfo;
using Xamarin.Forms;

namespace GUI.Controls
{
    /// <summary>A button with a border colour, as the library's renderers draw it.</summary>
    public class JButton : Button
    {
    }

    /// <summary>A button that shows the glyph of an icon key (e.g. "fa-undo") in its module's font.</summary>
    public class IconButton : JButton
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconButton), null, propertyChanged: (b, o, n) => ((IconButton)b).UpdateIcon());
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconButton), 16d, propertyChanged: (b, o, n) => ((IconButton)b).FontSize = (double)n);

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }

        void UpdateIcon() => (Text, FontFamily) = Iconize.Glyph(Icon);
    }

    /// <summary>A label that shows the glyph of an icon key in its module's font.</summary>
    public class IconLabel : Label
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconLabel), null, propertyChanged: (b, o, n) => ((IconLabel)b).UpdateIcon());
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconLabel), 16d, propertyChanged: (b, o, n) => ((IconLabel)b).FontSize = (double)n);

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }

        void UpdateIcon() => (Text, FontFamily) = Iconize.Glyph(Icon);
    }

    /// <summary>The title bar of a side menu: the product's name.</summary>
    public class TitleBar : ContentView
    {
        public TitleBar()
        {
            Content = new Label { Text = AppInfo.ProductName, FontAttributes = FontAttributes.Bold, Margin = new Thickness(15, 10) };
        }
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }
}
