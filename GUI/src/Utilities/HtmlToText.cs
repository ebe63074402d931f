/*
 * Splits HTML with one regex into tags, text runs and lone '<' characters, then keeps only line
 * breaks and decoded text.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GUI.Utilities
{
    /// <summary>Turns an HTML fragment into plain text: a line break for br and for each paragraph end.</summary>
    public static class HtmlToText
    {
        public static string ConvertHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            var text = new StringBuilder();
            // A '<' that doesn't open a tag is kept as text, so "a<b" stays "a<b".
            foreach (Match m in Regex.Matches(html, @"<(/?)(\w+)[^>]*>|[^<]+|<"))
            {
                var tag = m.Groups[2].Value.ToLowerInvariant();
                // A closing p adds a newline only if one isn't already there, so "<p>a<br></p>"
                // gives "a\n".
                if (tag == "br")
                    text.Append('\n');
                else if (tag == "p" && m.Groups[1].Value == "/" && text.Length > 0 && text[text.Length - 1] != '\n')
                    text.Append('\n');
                else if (!m.Groups[2].Success)
                    text.Append(WebUtility.HtmlDecode(m.Value));
            }
            return text.ToString();
        }
    }
}
