/*
 * A dialog that exposes the editor's zoom, theme, font family and font size as its own properties,
 * each forwarding reads and writes straight to the embedded options view, so callers can set and
 * read back these settings without reaching into the view.
 */
namespace JustTranslate.Dialogs
{
    using GUI.Dialogs;
    using TextEditor;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsDialog : ContentDialog
    {
        public OptionsDialog()
        {
            InitializeComponent();
            // Using the dialog itself as the binding context lets its XAML bind to these
            // forwarding properties.
            BindingContext = this;

            if(Device.RuntimePlatform == Device.macOS)
            {
                MinimumWidthRequest = 720;
            }
        }

        public double Zoom
        {
            get { return TextEdtiorOptionsView.Zoom; }
            set { TextEdtiorOptionsView.Zoom = value; }
        }

        public Themes Theme
        {
            get { return TextEdtiorOptionsView.Theme; }
            set { TextEdtiorOptionsView.Theme = value; }
        }

        public string FontFamily
        {
            get { return TextEdtiorOptionsView.FontFamily; }
            set { TextEdtiorOptionsView.FontFamily = value; }
        }

        public double FontSize
        {
            get { return TextEdtiorOptionsView.FontSize; }
            set { TextEdtiorOptionsView.FontSize = value; }
        }
    }
}
