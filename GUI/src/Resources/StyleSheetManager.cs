/*
 * Loads an embedded style sheet from the assembly of the running Application's type and parses it
 * into a StyleSheet. The work is synchronous, so the task is already complete when returned.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace GUI.Resources
{
    /// <summary>Loads the application's embedded style sheets by their path, e.g. "Styles/lightstyle.css".</summary>
    public class StyleSheetManager
    {
        public Task<StyleSheet> GetStyleSheetByNameAsync(string name)
        {
            var assembly = Application.Current.GetType().GetTypeInfo().Assembly;
            // Folders become dots in manifest names. The leading dot keeps the name "style.css"
            // from matching "X.lightstyle.css".
            var suffix = "." + name.Replace('/', '.');
            // The first resource with the suffix wins, and null means none matched.
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix));
            if (resource == null)
                return Task.FromResult<StyleSheet>(null);
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                return Task.FromResult(StyleSheet.FromReader(reader));
        }
    }
}
