/*
 * Extends the Xamarin.Forms Entry with bindable colors for border, background and text in three
 * states: normal, hover and focus. Each CLR property is a thin wrapper over GetValue and SetValue
 * on a static BindableProperty, so the colors can be set from XAML, styles or data bindings. Every
 * property starts at Color.Default. The class itself only stores these values, and nothing in it
 * tracks hover or focus, so whatever reads the properties decides when each color set applies.
 */
using Xamarin.Forms;

namespace GUI.Controls
{
    public class JEntry : Entry
    {
        /// <summary>
        /// The getter and setter go through NewTextColorProperty, so this value is stored apart
        /// from the text color property kept by the base Entry.
        /// </summary>
        public Color TextColor
        {
            get { return (Color)GetValue(NewTextColorProperty); }
            set { SetValue(NewTextColorProperty, value); }
        }

        /// <summary>
        /// The hover group below and the focus group after it hold plain values; this class does
        /// not switch between them.
        /// </summary>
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

        /// <summary>
        /// Plain border color, used when neither the hover nor the focus colors are meant to apply.
        /// </summary>
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Each registration uses Color.Default as the default, so a color that is never set reads
        /// back as Color.Default.
        /// </summary>
        public static BindableProperty BorderColorProperty =
           BindableProperty.Create(propertyName: "BorderColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);
    
        public static BindableProperty FocusBackgroundColorProperty =
           BindableProperty.Create(propertyName: "FocusBackgroundColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty FocusBorderColorProperty =
            BindableProperty.Create(propertyName: "FocusBorderColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty FocusTextColorProperty =
            BindableProperty.Create(propertyName: "FocusColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty HoverBackgroundColorProperty =
            BindableProperty.Create(propertyName: "HoverBackgroundColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty HoverBorderColorProperty =
            BindableProperty.Create(propertyName: "HoverBorderColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty HoverTextColorProperty =
            BindableProperty.Create(propertyName: "HoverTextColor", returnType: typeof(Color), declaringType: typeof(JEntry), defaultValue: Color.Default);

        public static BindableProperty NewTextColorProperty =
            BindableProperty.Create(propertyName: "NewTextColor", returnType: typeof(Color), declaringType: typeof(Editor), defaultValue: Color.Default);
    }
}
