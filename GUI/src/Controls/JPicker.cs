/*
 * Defines a picker control that adds bindable colors for hover and focus states and border
 * settings, and exposes the border values through IBorderElement. Each value lives in a bindable
 * property defaulting to Color.Default or -1 and is read and written through a plain wrapper
 * property. When the inherited background, border or text color changes, OnPropertyChanged derives
 * the matching hover color before passing the change on to the base picker. Hover colors therefore
 * follow those base colors, but a hover value set directly stays only until the next such change.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GUI.Controls
{
    public class JPicker : Picker, IBorderElement
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty FocusBackgroundColorProperty = BindableProperty.Create(nameof(FocusBackgroundColor), typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty FocusBorderColorProperty = BindableProperty.Create(nameof(FocusBorderColor), typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty FocusTextColorProperty = BindableProperty.Create("FocusColor", typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty HoverBackgroundColorProperty = BindableProperty.Create(nameof(HoverBackgroundColor), typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty HoverBorderColorProperty = BindableProperty.Create(nameof(HoverBorderColor), typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty HoverTextColorProperty = BindableProperty.Create("HoverTextColor", typeof(Color), typeof(JPicker), Color.Default);
        public static readonly BindableProperty NewTextColorProperty = BindableProperty.Create("NewTextColor", typeof(Color), typeof(Editor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(LanguagePicker), -1d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);

        /// <summary>
        /// Hides Picker.TextColor and stores its value in NewTextColorProperty. Setting it
        /// therefore does not change the inherited TextColorProperty, and so does not trigger the
        /// hover text update in OnPropertyChanged.
        /// </summary>
        public Color TextColor
        {
            get { return (Color)GetValue(NewTextColorProperty); }
            set { SetValue(NewTextColorProperty, value); }
        }

        public Color HoverBackgroundColor
        {
            get { return (Color)GetValue(HoverBackgroundColorProperty); }
            set { SetValue(HoverBackgroundColorProperty, value); }
        }

        public Color HoverBorderColor
        {
            get { return (Color)GetValue(HoverBorderColorProperty); }
            set { SetValue(HoverBorderColorProperty, value); }
        }

        public Color HoverTextColor
        {
            get { return (Color)GetValue(HoverTextColorProperty); }
            set { SetValue(HoverTextColorProperty, value); }
        }

        public Color FocusBackgroundColor
        {
            get { return (Color)GetValue(FocusBackgroundColorProperty); }
            set { SetValue(FocusBackgroundColorProperty, value); }
        }

        public Color FocusBorderColor
        {
            get { return (Color)GetValue(FocusBorderColorProperty); }
            set { SetValue(FocusBorderColorProperty, value); }
        }

        public Color FocusTextColor
        {
            get { return (Color)GetValue(FocusTextColorProperty); }
            set { SetValue(FocusTextColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        /// <summary>
        /// These members report the registered defaults so that IBorderElement consumers can
        /// compare against them. For example, CornerRadiusDefaultValue yields -1 and
        /// BorderColorDefaultValue yields Color.Default.
        /// </summary>
        int IBorderElement.CornerRadiusDefaultValue
        {
            get { return (int)CornerRadiusProperty.DefaultValue; }
        }
        Color IBorderElement.BorderColorDefaultValue
        {
            get { return (Color)BorderColorProperty.DefaultValue; }
        }

        double IBorderElement.BorderWidthDefaultValue
        {
            get { return (double)BorderWidthProperty.DefaultValue; }
        }

        /// <summary>
        /// IsSet is true only when a value was explicitly assigned on this instance, even if that
        /// value equals the default.
        /// </summary>
        bool IBorderElement.IsCornerRadiusSet()
        {
            return IsSet(CornerRadiusProperty);
        }

        bool IBorderElement.IsBackgroundColorSet()
        {
            return IsSet(BackgroundColorProperty);
        }

        bool IBorderElement.IsBorderColorSet()
        {
            return IsSet(JPicker.BorderColorProperty);
        }

        bool IBorderElement.IsBorderWidthSet()
        {
            return IsSet(BorderWidthProperty);
        }

        /// <summary>
        /// This uses the same check as IsBackgroundColorSet, since both test
        /// BackgroundColorProperty.
        /// </summary>
        bool IBorderElement.IsBackgroundSet() => IsSet(BackgroundColorProperty);

        public void OnBorderColorPropertyChanged(Color oldValue, Color newValue)
        {
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (BackgroundColorProperty.PropertyName == propertyName)
            {
                // Keeps the background's RGB but fixes the alpha at half. For example, an opaque
                // red background of (1, 0, 0, 1) gives a hover background of (1, 0, 0, 0.5).
                var color = new Color(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, .5);
                HoverBackgroundColor = color;
            }
            else if (BorderColorProperty.PropertyName == propertyName)
            {
                HoverBorderColor = BorderColor;
            }
            else if (TextColorProperty.PropertyName == propertyName)
            {
                // base.TextColor reads the inherited TextColorProperty, not the hiding TextColor
                // property declared above.
                HoverTextColor = base.TextColor;
            }

            // The hover setters above each re-enter this method under their own property name and
            // fall through to here. Listeners therefore see the hover change raised before the
            // change that caused it.
            base.OnPropertyChanged(propertyName);
        }
    }
}
