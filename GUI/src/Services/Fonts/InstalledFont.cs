/*
 * Data holders for font choices in the UI. FontStyle pairs an id and a display name with
 * Xamarin.Forms font attributes, and its Translation looks the id up in the lib bundle, falling
 * back to the name. FontSize pairs a size with a label; by default the label is the size as text,
 * so 12 is labelled "12".
 */
namespace GUI.Services.Fonts
{
    public class InstalledFont
    {
        public string Name { get; set; }
        public InstalledFont()
        {
        }
    }

    public class FontStyle
    {
        public FontStyle(string id, string name, Xamarin.Forms.FontAttributes style)
        {
            Id = id;
            Name = name;
            Style = style;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public Xamarin.Forms.FontAttributes Style { get; set; }
        public string Translation { get => I18n.I18nManager.Current.GetLocalizeLibString(Id, Name); }
    }

    public class FontSize
    {
        public FontSize(int size)
        {
            Name = string.Format("{0}", size);
            Size = size;
        }

        public FontSize(string name, int size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; set; }
        public int Size { get; set; }
    }
}
