/*
 * Serves one process-wide FontManager that lazily builds and caches three lookup tables: installed
 * font names from the platform IFontManager service, four fixed style entries, and a size list
 * derived from the platform's named Label sizes. Each plural Get method fills its table on first
 * call and returns a fresh list over the cached values. Each single-item getter calls it first,
 * then looks up by key and falls back to the table's first value when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace GUI.Services.Fonts
{
    public class FontManager
    {
        /// <summary>
        /// Not referenced by any member of this class.
        /// </summary>
        const short InitialSize = 24;

        SortedDictionary<string, InstalledFont> fontList;
        Dictionary<string, FontStyle> fontStyles;
        SortedDictionary<string, FontSize> fontSizes; // SortedDictionary because I need them ordered.

        /// <summary>
        /// PublicationOnly lets racing first accesses each construct a FontManager, but only one
        /// instance is kept and returned from then on.
        /// </summary>
        static Lazy<FontManager> implementation =
                new Lazy<FontManager>(() => new FontManager(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static bool IsSupported
        {
            get
            {
                if (implementation.Value == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Current implementation of Font Manager
        /// </summary>
        public static FontManager Current
        {
            get { return implementation.Value; }
        }


        /// <summary>
        /// Get specific font object.
        /// </summary>
        /// <returns></returns>
        public InstalledFont GetInstalledFont(string familyName)
        {
            // Called for its side effect of filling fontList; a null familyName throws
            // ArgumentNullException, which the catch below does not handle.
            GetFonts();
            try
            {
                return fontList[familyName];
            }
            catch (KeyNotFoundException)
            {
                // Unknown names fall back to the first font in sorted-key order; with no fonts
                // installed this throws InvalidOperationException.
                return fontList.Values.First();
            }
        }

        /// <summary>
        /// Get list of fonts supported on the system.
        /// Do not call this function multiple times,
        /// because it will always return a list of new objects.
        /// </summary>
        /// <returns></returns>
        public List<InstalledFont> GetFonts()
        {
            if (fontList == null)
            {
                fontList = new SortedDictionary<string, InstalledFont>();
                var fonts = DependencyService.Get<IFontManager>().AvailableFonts;
                foreach (var f in fonts)
                {
                    // A duplicate name from the service would make Add throw.
                    fontList.Add(f, new InstalledFont { Name = f });
                }
            }
            // The list is new on each call, but it holds the same cached InstalledFont instances.
            return new List<InstalledFont>(fontList.Values);
            
        }

        public FontStyle GetFontStyle(string fontStyle)
        {
            GetFontStyles();
            try
            {
                return fontStyles[fontStyle];
            }
            catch (KeyNotFoundException)
            {
                // Falls back to whichever style the Dictionary enumerates first.
                return fontStyles.Values.First();
            }
        }

        /// <summary>
        /// Matches the attribute value exactly, so Bold|Italic finds only the "Bold Italic" entry;
        /// no match returns the first listed style.
        /// </summary>
        public FontStyle GetFontStyle(FontAttributes fontStyle)
        {
            var styles = GetFontStyles();
            foreach (var s in styles)
            {
                if (s.Style == fontStyle)
                    return s;
            }
            return styles[0];
        }

        /// <summary>
        /// Return a list of FontStyle objects.
        /// </summary>
        /// <returns></returns>
        public List<FontStyle> GetFontStyles()
        {
            if (fontStyles == null)
            {
                var styles = new Dictionary<string, FontStyle>();
                styles.Add("Regular", new FontStyle("Font_Regular", "Regular", FontAttributes.None));
                styles.Add("Bold", new FontStyle("Font_Bold", "Bold", FontAttributes.Bold));
                styles.Add("Italic", new FontStyle("Font_Italic", "Italic", FontAttributes.Italic));
                styles.Add("Bold Italic", new FontStyle("Font_Bold_Italic", "Bold Italic", FontAttributes.Bold|FontAttributes.Italic));
                fontStyles = styles;
            }
            return new List<FontStyle>(fontStyles.Values);
        }

        /// <summary>
        /// Return a font size object for the int size.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public FontSize GetFontSize(int size)
        {
            GetFontSizes(); // instantiate the names collection
            // Sizes are zero-padded to five digits so string keys sort numerically: 8 becomes
            // "00008" and sorts before "00012", whereas "8" would sort after "12".
            var key = string.Format("{0:00000}", size);

            try
            {
                return fontSizes[key];
            }
            catch (KeyNotFoundException)
            {
                // Sizes not in the generated list fall back to the smallest one, since the sorted
                // keys put it first.
                return fontSizes.Values.First();
            }
        }

        /// <summary>
        /// Return a font size object for the string size.
        /// </summary>
        /// <returns></returns>
        public FontSize GetFontSize(string fontSize)
        {
            GetFontSizes(); // instantiate the names collection
            string key = null;
            if (fontSize == null || fontSize == "")
            {
                // Null or empty text looks up size 12, which exists only if the generated list
                // contains it.
                key = string.Format("{0:00000}", 12);
            }
            else
            {
                // Non-numeric text makes Convert.ToInt32 throw FormatException, which is not
                // caught.
                key = string.Format("{0:00000}", Convert.ToInt32(fontSize));
            }
            try
            {
                return fontSizes[key];
            }
            catch (KeyNotFoundException)
            {
                return fontSizes.Values.First();
            }
        }

        /// <summary>
        /// Return a list of font sizes objects.
        /// </summary>
        /// <returns></returns>
        public List<FontSize> GetFontSizes()
        {
            if (fontSizes == null)
            {
                var names = new List<int>();

                double max = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                // Even sizes from 8 up to, but not including, the Large size; with Large at 22
                // this gives 8, 10, ..., 20.
                for (int i = 8; i<max; i = i + 2)
                {
                    names.Add(i);
                }
                
                // Each named size is truncated to int and added only if absent, so the keys built
                // below stay unique.
                int size = (int) Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                if (!names.Contains(size))
                    names.Add(size);
                
                size = (int)Device.GetNamedSize(NamedSize.Small, typeof(Label));
                if (!names.Contains(size))
                    names.Add(size);
                
                size = (int)Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                if (!names.Contains(size))
                    names.Add(size);
                
                size = (int)Device.GetNamedSize(NamedSize.Default, typeof(Label));
                if (!names.Contains(size))
                    names.Add(size);
                
                size = (int)Device.GetNamedSize(NamedSize.Large, typeof(Label));
                if (!names.Contains(size))
                    names.Add(size);
                
                names.Sort();

                fontSizes = new SortedDictionary<string, FontSize>();
                foreach (var n in names)
                {     
                    fontSizes.Add(string.Format("{0:00000}", n), new FontSize(n));
                }
            }
            return new List<FontSize>(fontSizes.Values);
        }

        
    }
}
