/*
 * Shows a modal popup and lets a caller await the button that closed it. OpenAsync disables the
 * main page, pushes the popup and awaits a TaskCompletionSource. Each button click goes through
 * Raise or straight to CloseAsync, which removes the popup, restores the main page's enabled state
 * and completes that task. The primary and secondary handlers can keep the dialog open through
 * ContentDialogArgs.ShouldClose. The title, button texts and visibility are bound to the dialog's
 * own bindable properties, so setting them after construction updates the buttons.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GUI.Dialogs
{
    /// <summary>
    /// The value OpenAsync yields: Primary and Secondary come from those buttons, and None comes
    /// from the cancel button or from a CloseAsync call without an argument.
    /// </summary>
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary,
        Ok,
        Canceled,
        Yes
    }

    /// <summary>
    /// Passed to the PrimaryButtonClicked and SecondaryButtonClicked handlers. Raise reads
    /// ShouldClose once after every handler has run, so the value left by the last handler that set
    /// it decides.
    /// </summary>
    public class ContentDialogArgs : EventArgs
    {
        /// <summary>Set to false by a handler to keep the dialog open.</summary>
        public bool ShouldClose { get; set; } = true;
    }

    /// <summary>
    /// A modal popup with a title, content and up to three buttons: primary, secondary and cancel (which
    /// closes it with None). While it is open the application's main page is disabled.
    /// </summary>
    public class ContentDialog : PopupPage
    {
        /// <summary>
        /// Setting DialogContent places the view inside _content, which sits between the title and
        /// the button row; null empties that area.
        /// </summary>
        public static readonly BindableProperty DialogContentProperty = BindableProperty.Create(nameof(DialogContent), typeof(View), typeof(ContentDialog), null, propertyChanged: (b, o, n) => ((ContentDialog)b)._content.Content = (View)n);
        /// <summary>
        /// By default the primary button reads OK and the cancel button reads Cancel. The secondary
        /// text is null, which hides that button through NotEmptyConverter.
        /// </summary>
        public static readonly BindableProperty PrimaryButtonTextProperty = BindableProperty.Create(nameof(PrimaryButtonText), typeof(string), typeof(ContentDialog), "OK");
        public static readonly BindableProperty SecondaryButtonTextProperty = BindableProperty.Create(nameof(SecondaryButtonText), typeof(string), typeof(ContentDialog), null);
        public static readonly BindableProperty CancelButtonTextProperty = BindableProperty.Create(nameof(CancelButtonText), typeof(string), typeof(ContentDialog), "Cancel");
        public static readonly BindableProperty IsPrimaryButtonEnabledProperty = BindableProperty.Create(nameof(IsPrimaryButtonEnabled), typeof(bool), typeof(ContentDialog), true);
        public static readonly BindableProperty IsCancelButtonVisibleProperty = BindableProperty.Create(nameof(IsCancelButtonVisible), typeof(bool), typeof(ContentDialog), true);
        public static readonly BindableProperty FullSizeDesiredProperty = BindableProperty.Create(nameof(FullSizeDesired), typeof(bool), typeof(ContentDialog), false);
        public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(ContentDialog), -1d);
        public static readonly BindableProperty MaximumHeightRequestProperty = BindableProperty.Create(nameof(MaximumHeightRequest), typeof(double), typeof(ContentDialog), -1d);

        readonly ContentView _content = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Created anew by each OpenAsync call. It stays null until the first open, and while it is
        /// null CloseAsync does nothing.
        /// </summary>
        TaskCompletionSource<ContentDialogResult> _result;
        /// <summary>
        /// Holds the main page's IsEnabled from before opening and is restored on close, so a page
        /// that was already disabled stays disabled.
        /// </summary>
        bool _mainPageWasEnabled;

        public event EventHandler<ContentDialogArgs> PrimaryButtonClicked;
        public event EventHandler<ContentDialogArgs> SecondaryButtonClicked;

        public ContentDialog()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, StyleId = "DialogTitle" };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var primary = DialogButton("PrimaryButton", PrimaryButtonTextProperty, OnPrimaryClicked);
            primary.SetBinding(IsEnabledProperty, new Binding(nameof(IsPrimaryButtonEnabled), source: this));
            var secondary = DialogButton("SecondaryButton", SecondaryButtonTextProperty, OnSecondaryClicked);
            secondary.SetBinding(IsVisibleProperty, new Binding(nameof(SecondaryButtonText), source: this, converter: new NotEmptyConverter()));
            var cancel = DialogButton("CancelButton", CancelButtonTextProperty, (s, e) => CloseAsync(ContentDialogResult.None));
            cancel.SetBinding(IsVisibleProperty, new Binding(nameof(IsCancelButtonVisible), source: this));
            // The button row is aligned to the right, in the order secondary, cancel, primary.
            Content = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children = { title, _content, new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { secondary, cancel, primary } } }
                }
            };
        }

        /// <summary>
        /// StyleId names the button for styles, its Text follows the named bindable property of
        /// this dialog, and clicked is attached once.
        /// </summary>
        Button DialogButton(string name, BindableProperty textProperty, EventHandler clicked)
        {
            var button = new Button { StyleId = name };
            button.SetBinding(Button.TextProperty, new Binding(textProperty.PropertyName, source: this));
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// Turns a string into true when it is neither null nor empty. It works in one direction
        /// only, so ConvertBack is not supported.
        /// </summary>
        class NotEmptyConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !string.IsNullOrEmpty(value as string);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }

        public View DialogContent { get => (View)GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }
        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
        public string CancelButtonText { get => (string)GetValue(CancelButtonTextProperty); set => SetValue(CancelButtonTextProperty, value); }
        public bool IsPrimaryButtonEnabled { get => (bool)GetValue(IsPrimaryButtonEnabledProperty); set => SetValue(IsPrimaryButtonEnabledProperty, value); }
        public bool IsCancelButtonVisible { get => (bool)GetValue(IsCancelButtonVisibleProperty); set => SetValue(IsCancelButtonVisibleProperty, value); }
        public bool FullSizeDesired { get => (bool)GetValue(FullSizeDesiredProperty); set => SetValue(FullSizeDesiredProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty); set => SetValue(MaximumHeightRequestProperty, value); }

        void OnPrimaryClicked(object sender, EventArgs e) => Raise(PrimaryButtonClicked, ContentDialogResult.Primary);

        void OnSecondaryClicked(object sender, EventArgs e) => Raise(SecondaryButtonClicked, ContentDialogResult.Secondary);

        /// <summary>
        /// A new args object starts with ShouldClose set to true, so with no handler attached the
        /// click closes the dialog with the given result. A handler that sets it to false keeps the
        /// dialog open and the OpenAsync task pending.
        /// </summary>
        void Raise(EventHandler<ContentDialogArgs> handler, ContentDialogResult result)
        {
            var args = new ContentDialogArgs();
            handler?.Invoke(this, args);
            if (args.ShouldClose)
                CloseAsync(result);
        }

        /// <summary>Shows the dialog; the task ends with the result it is closed with.</summary>
        public async Task<ContentDialogResult> OpenAsync()
        {
            // Replacing the completion source lets the same dialog be opened again after it has
            // closed.
            _result = new TaskCompletionSource<ContentDialogResult>();
            var mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                _mainPageWasEnabled = mainPage.IsEnabled;
                mainPage.IsEnabled = false;
            }
            // PushAsync ends once the popup is shown; the method then waits on the task that
            // CloseAsync completes.
            await PopupNavigation.Instance.PushAsync(this);
            return await _result.Task;
        }

        public async Task CloseAsync(ContentDialogResult result = ContentDialogResult.None)
        {
            // Returns at once when the dialog was never opened or its result is already set.
            if (_result == null || _result.Task.IsCompleted)
                return;
            // The popup is removed and the main page's state is restored before the result is set,
            // so code after an awaited OpenAsync runs with the main page restored.
            await PopupNavigation.Instance.RemovePageAsync(this);
            var mainPage = Application.Current?.MainPage;
            if (mainPage != null)
                mainPage.IsEnabled = _mainPageWasEnabled;
            _result.TrySetResult(result);
        }
    }
}
