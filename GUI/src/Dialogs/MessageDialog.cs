/*
 * Simple message box: the static ShowMessage helpers build a dialog, fill in its text and optional
 * title, hide the cancel button and return the task from OpenAsync so callers can await the user's
 * answer.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GUI.Services;
using GUI.Services.AppInfo;
using GUI.Services.I18n;

namespace GUI.Dialogs 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageDialog : ContentDialog 
	{
        /// <summary>
        /// Reads and writes the text of the MessageText element directly, so there is no backing
        /// field.
        /// </summary>
        public string Message  
        { 
            get
            { 
                return MessageText.Text;
            } 
            set
            { 
                MessageText.Text = value; 
            } 
        } 
        
		
		public MessageDialog () 
		{
			this.InitializeComponent ();
            HeightRequest = 300;
		}


		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The title is shown in a separate label, so each change of Title is copied into it.
			if (propertyName == TitleProperty.PropertyName)
				TitleElement.Text = Title;

			base.OnPropertyChanged(propertyName);
		}

		public static Task<ContentDialogResult> ShowMessage(string message)
		{
			return ShowMessage(null, message);
		}

		public static Task<ContentDialogResult> ShowMessage(string title, string message)
		{
			var md = new MessageDialog();
			md.IsCancelButtonVisible = false;
			md.Message = message;
			if (string.IsNullOrEmpty(title))
			{
				md.TitleElement.IsVisible = false;
			} else
			{
				md.Title = title;
			}

			return md.OpenAsync();
		}
	}
}
