/*
 * Holds a paragraph's text and a hash string; the single-argument constructor formats the text's
 * GetHashCode as eight uppercase hex digits, and IsEmpty counts whitespace-only text as empty.
 */
using System;

namespace JustTranslate.Translation
{
    public class TextParagraph
    {
        public string Text { get; set; }

        public string HashCode { get; set; }

        public bool IsEmpty => (Text == null || Text.Length == 0 || Text.Trim() == "");

        public TextParagraph(string aText, string aHashCode)
        {
            Text = aText;
            HashCode = aHashCode;
        }

        public TextParagraph(string aText)
        {
            Text = aText;
            HashCode = string.Format("{0:X8}", aText.GetHashCode());
        }

    }
}
