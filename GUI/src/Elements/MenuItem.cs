using System.Windows.Input;

namespace GUI.Elements
{
    /// <summary>An entry of a side menu: a titled icon with a command, or a separator line.</summary>
    public class MenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        public bool IsSeparator { get; set; }
    }
}
