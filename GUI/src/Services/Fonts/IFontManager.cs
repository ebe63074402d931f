using System.Collections.Generic;

namespace GUI.Services.Fonts
{
    /// <summary>The fonts installed on the platform, registered with DependencyService.</summary>
    public interface IFontManager
    {
        IEnumerable<string> AvailableFonts { get; }
    }
}
