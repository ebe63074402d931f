/*
 * Rotates through translation service domains that are read line by line from the embedded
 * resource Domains.txt. The shared instance is built on first access to Current, and each read of
 * NextDomain moves a cursor forward and wraps to the first entry after the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace JustTranslate.Translation
{
    class TranslationDomains
    {
        static TranslationDomains s_current;

        public List<string> Domains { get; private set; }

        /// <summary>
        /// Starts at -1 so the first read returns entry 0; with three domains, reads return entries
        /// 0, 1, 2, 0 and so on.
        /// </summary>
        int index;

        public static TranslationDomains Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new TranslationDomains();
                }
                return s_current;
            }
        }

        public string NextDomain
        {
            get
            {
                return this.GetNextDomain();
            }
        }

        public TranslationDomains()
        {
            this.ReadDomains();
            index = -1;
        }

        private string GetNextDomain()
        {
            index++;
            // With an empty list, index becomes 0 and the lookup below throws.
            if (index >= Domains.Count)
                index = 0;
            return Domains[index];
        }

        private void ReadDomains()
        {
            var assy = typeof(TranslationDomains).GetTypeInfo().Assembly;
            var stream = assy.GetManifestResourceStream("JustTranslate.Assets.Domains.txt");
            this.Domains = new List<string>();
            using (var reader = new StreamReader(stream))
            {
                var line = reader.ReadLine();
                // Every line, blank ones included, becomes an entry in the order it appears in the
                // file.
                while (line != null)
                {
                    this.Domains.Add(line);
                    line = reader.ReadLine();
                }
            }
        }
    }
}
