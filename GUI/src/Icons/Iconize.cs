/*
 * Maps icon keys such as "fa-undo" to a glyph character and the font family that draws it. Each
 * IconModule subclass fixes one font name and its key table. Iconize.With adds modules to a static
 * list, and Glyph looks a key up in that list in the order the modules were added. Modules should
 * be added before any control asks for a glyph, or the control shows the key itself as text.
 */
using System.Collections.Generic;
using System.Linq;

namespace GUI.Icons.Module
{
    /// <summary>An icon font: its family name and the glyph of each icon key it knows.</summary>
    public abstract class IconModule
    {
        /// <summary>
        /// Modules differ only in their font name and table. A module with an empty table never
        /// matches a key.
        /// </summary>
        protected IconModule(string fontFamily, IDictionary<string, char> icons)
        {
            FontFamily = fontFamily;
            Icons = icons;
        }

        public string FontFamily { get; }
        public IDictionary<string, char> Icons { get; }
    }

    public class EntypoPlusModule : IconModule
    {
        public EntypoPlusModule() : base("entypo-plus", new Dictionary<string, char> { ["ep-export"] = '\uE715', ["ep-mic"] = '\uE74C', ["ep-print"] = '\uE779' }) { }
    }

    public class FontAwesomeModule : IconModule
    {
        public FontAwesomeModule() : base("FontAwesome", new Dictionary<string, char>
        {
            ["fa-clipboard"] = '\uF0EA', ["fa-cog"] = '\uF013', ["fa-facebook"] = '\uF09A', ["fa-file-o"] = '\uF016',
            ["fa-files-o"] = '\uF0C5', ["fa-floppy-o"] = '\uF0C7', ["fa-folder-open-o"] = '\uF115', ["fa-home"] = '\uF015',
            ["fa-info-circle"] = '\uF05A', ["fa-life-ring"] = '\uF1CD', ["fa-lock"] = '\uF023', ["fa-medkit"] = '\uF0FA',
            ["fa-newspaper-o"] = '\uF1EA', ["fa-power-off"] = '\uF011', ["fa-question"] = '\uF128', ["fa-refresh"] = '\uF021',
            ["fa-repeat"] = '\uF01E', ["fa-shopping-bag"] = '\uF290', ["fa-twitter"] = '\uF099', ["fa-undo"] = '\uF0E2',
            ["fa-volume-up"] = '\uF028'
        }) { }
    }

    public class IoniconsModule : IconModule
    {
        public IoniconsModule() : base("Ionicons", new Dictionary<string, char> { ["ion-scissors"] = '\uF34B', ["ion-search"] = '\uF21F' }) { }
    }

    public class MaterialModule : IconModule
    {
        public MaterialModule() : base("Material Icons", new Dictionary<string, char> { ["md-security"] = '\uE32A' }) { }
    }

    public class MeteoconsModule : IconModule
    {
        /// <summary>
        /// The table is empty, so no key resolves to this module's font.
        /// </summary>
        public MeteoconsModule() : base("Meteocons", new Dictionary<string, char>()) { }
    }

    public class SimpleLineIconsModule : IconModule
    {
        public SimpleLineIconsModule() : base("simple-line-icons", new Dictionary<string, char>()) { }
    }

    public class TypiconsModule : IconModule
    {
        public TypiconsModule() : base("typicons", new Dictionary<string, char>()) { }
    }

    public class WeatherIconsModule : IconModule
    {
        public WeatherIconsModule() : base("Weather Icons", new Dictionary<string, char>()) { }
    }

    /// <summary>The registered icon modules; a key such as "fa-undo" is found in the module that knows it.</summary>
    public static class Iconize
    {
        /// <summary>
        /// Shared by the whole application and never emptied; registering the same module twice
        /// adds it twice.
        /// </summary>
        static readonly List<IconModule> Modules = new List<IconModule>();

        /// <summary>
        /// Returns a builder so that registrations chain, as in Iconize.With(a).With(b). Every call
        /// appends to the same static list.
        /// </summary>
        public static IconizeBuilder With(IconModule module)
        {
            Modules.Add(module);
            return new IconizeBuilder();
        }

        /// <summary>
        /// When two modules know a key, the one registered first wins. A null key or an unknown key
        /// gives null.
        /// </summary>
        public static IconModule FindModuleOf(string key) => key == null ? null : Modules.FirstOrDefault(m => m.Icons.ContainsKey(key));

        /// <summary>The glyph of the key and the font that draws it (the key itself when no module knows it).</summary>
        public static (string Text, string FontFamily) Glyph(string key)
        {
            // For an unknown key, such as "fa-unknown", the result is the key itself with a null
            // font family, so the control shows the key as plain text.
            var module = FindModuleOf(key);
            return module == null ? (key, null) : (module.Icons[key].ToString(), module.FontFamily);
        }
    }

    public class IconizeBuilder
    {
        public IconizeBuilder With(IconModule module) => Iconize.With(module);
    }
}
