/*
 * A data item whose text and description both start empty and are assigned through the base
 * class's SetProperty.
 */
using JustTranslate.Helpers;

namespace JustTranslate.Models
{
    public class Item : BaseDataObject
    {
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }
        
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string text = string.Empty;
        private string description = string.Empty;
    }
}
