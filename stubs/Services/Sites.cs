// Stand-in for the web services: the answers of the sites the app calls, written from what its
// code sends. The translation site (https://translate<suffix from Domains.txt>/m), the speech
// service (http://services.example/services/services.php, task=speak), the newsletter service
// (https://subscribers.example/...) and the licence server, which, like every other host, refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.Services
{
    public static class Sites
    {
        public static string SubscribersFile;
        static readonly object s_lock = new object();

        /// <summary>Host names served as the translation site: "translate" + each line of Domains.txt.</summary>
        public static readonly HashSet<string> TranslationHosts = ReadTranslationHosts();

        static HashSet<string> ReadTranslationHosts()
        {
            using (var reader = new StreamReader(typeof(Sites).Assembly.GetManifestResourceStream("Domains.txt")))
                return new HashSet<string>(reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)
                    .Select(l => ("translate" + l).ToLowerInvariant()));
        }

        public static (int code, string type, byte[] body) Handle(Request req)
        {
            var host = req.Url.Host.ToLowerInvariant();
            var path = req.Url.AbsolutePath;
            if (host.Contains("licen") || host.Contains("activation"))
                return Refuse(req);
            if (TranslationHosts.Contains(host) && path == "/m")
                return Translate(Form(req));
            if (host == "services.example" && path == "/services/services.php")
                return Speech(Form(req));
            if (host == "subscribers.example" && path.StartsWith("/d8/restful-add-subscriber/") && req.Method == "POST")
                return Subscribe(Form(req));
            return Refuse(req);
        }

        static (int, string, byte[]) Refuse(Request req)
        {
            Console.WriteLine("[refused] " + req.Method + " " + req.Url);
            return (403, "application/json", Encoding.UTF8.GetBytes("{\"status\":\"refused\"}"));
        }

        /// <summary>Query fields, overlaid by the fields of a form-urlencoded body.</summary>
        static Dictionary<string, string> Form(Request req)
        {
            var fields = new Dictionary<string, string>();
            var body = Encoding.UTF8.GetString(req.Body);
            foreach (var part in (req.Url.Query.TrimStart('?') + "&" + body).Split('&'))
            {
                var eq = part.IndexOf('=');
                if (eq > 0)
                    fields[Decode(part.Substring(0, eq))] = Decode(part.Substring(eq + 1));
            }
            return fields;
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static string Field(Dictionary<string, string> f, string name, string fallback = "") => f.TryGetValue(name, out var v) ? v : fallback;

        // ---- translation site ----------------------------------------------------------------

        // One concept per column; every pair of these languages translates through the columns.
        static readonly Dictionary<string, string[]> s_words = new Dictionary<string, string[]>
        {
            ["en"] = "hello world good morning evening thanks yes no house cat dog water book friend and is my".Split(' '),
            ["de"] = "hallo Welt gut Morgen Abend danke ja nein Haus Katze Hund Wasser Buch Freund und ist mein".Split(' '),
            ["fr"] = "bonjour monde bon matin soir merci oui non maison chat chien eau livre ami et est mon".Split(' '),
            ["es"] = "hola mundo bueno mañana tarde gracias sí no casa gato perro agua libro amigo y es mi".Split(' '),
            ["it"] = "ciao mondo buono mattina sera grazie sì no casa gatto cane acqua libro amico e è mio".Split(' '),
        };

        static readonly Regex s_tokens = new Regex(@"<[^>]*>|\p{L}+");

        static int IndexOf(string lang, string word) =>
            Array.FindIndex(s_words[lang], w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase));

        static string Lang(string code) => code.Split('-', '_')[0].ToLowerInvariant();

        /// <summary>Source language "*" or "auto" (or unknown): the language with the most known words, English on a tie.</summary>
        static string Detect(string text)
        {
            var words = s_tokens.Matches(text).Select(m => m.Value).Where(w => w[0] != '<').ToList();
            return s_words.Keys.OrderByDescending(l => words.Count(w => IndexOf(l, w) >= 0)).First();
        }

        /// <summary>Word by word: tags stay as they are, known words take the target's word (capitalised
        /// when the source word is capitalised only as a sentence start), unknown words stay.</summary>
        public static string TranslateText(string text, string sl, string tl)
        {
            sl = Lang(sl);
            tl = Lang(tl);
            if (!s_words.ContainsKey(sl))
                sl = Detect(text);
            if (!s_words.ContainsKey(tl) || sl == tl)
                return text;
            return s_tokens.Replace(text, m =>
            {
                var word = m.Value;
                int i = word[0] == '<' ? -1 : IndexOf(sl, word);
                if (i < 0)
                    return word;
                var target = s_words[tl][i];
                return char.IsUpper(word[0]) && !char.IsUpper(s_words[sl][i][0]) ? char.ToUpper(target[0]) + target.Substring(1) : target;
            });
        }

        static (int, string, byte[]) Translate(Dictionary<string, string> f)
        {
            string hl = Field(f, "hl", "en"), sl = Field(f, "sl", "auto"), tl = Field(f, "tl", "en");
            var page = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Translate</title></head><body>");
            if (f.TryGetValue("q", out var q))
            {
                var result = TranslateText(q, sl, tl);
                Console.WriteLine("[translate] " + sl + "->" + tl + " " + q.Length + " chars");
                // The markup of the text (<p>…<br></p>) arrives in q and goes back escaped, so the
                // client reads it from the element's text and keeps the paragraphs.
                page.Append("<div class=\"t0\">" + WebUtility.HtmlEncode(result) + "</div>");
            }
            page.Append("<form action=\"/m\" method=\"get\">");
            foreach (var (name, value) in new[] { ("hl", hl), ("sl", sl), ("tl", tl), ("ie", "UTF-8"), ("prev", "_m") })
                page.Append("<input type=\"hidden\" name=\"" + name + "\" value=\"" + WebUtility.HtmlEncode(value) + "\">");
            page.Append("<input type=\"text\" name=\"q\" value=\"\"><input type=\"submit\" value=\"Translate\"></form></body></html>");
            return (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(page.ToString()));
        }

        // ---- speech service ------------------------------------------------------------------

        static (int, string, byte[]) Speech(Dictionary<string, string> f)
        {
            if (Field(f, "task") != "speak")
                return (400, "text/plain", Encoding.UTF8.GetBytes("unknown task"));
            // serviceXML is AngleSharp's ToHtml() of an XML document (HTML serialisation, HTML
            // entities), so the fields are read with a pattern, not an XML parser.
            var xml = Field(f, "serviceXML");
            string text = XmlField(xml, "text"), language = XmlField(xml, "language");
            Console.WriteLine("[speak] " + language + " " + text.Length + " chars");
            return (200, "audio/wav", Wav(text));
        }

        static string XmlField(string xml, string name) =>
            WebUtility.HtmlDecode(Regex.Match(xml, "<" + name + ">(.*?)</" + name + ">", RegexOptions.Singleline).Groups[1].Value);

        /// <summary>PCM 8 kHz mono 16-bit: 60 ms of tone per character (silence for blanks).</summary>
        public static byte[] Wav(string text)
        {
            const int rate = 8000, perChar = 480;
            int n = Math.Max(1, text.Length) * perChar;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write("RIFF"u8); w.Write(36 + n * 2); w.Write("WAVE"u8);
            w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8); w.Write(n * 2);
            for (int i = 0; i < n; i++)
            {
                char c = text.Length == 0 ? ' ' : text[i / perChar];
                w.Write(char.IsWhiteSpace(c) ? (short)0 : (short)(6000 * Math.Sin(2 * Math.PI * (200 + c % 32 * 20) * i / rate)));
            }
            w.Flush();
            return ms.ToArray();
        }

        // ---- newsletter ------------------------------------------------------------------------

        static (int, string, byte[]) Subscribe(Dictionary<string, string> f)
        {
            var email = Field(f, "email");
            Console.WriteLine("[newsletter] " + email);
            if (SubscribersFile != null)
                lock (s_lock)
                    File.AppendAllText(SubscribersFile, email + "\t" + Field(f, "name") + "\t" + Field(f, "app") + " " + Field(f, "app_version") + "\t" + Field(f, "os") + "\n");
            return (200, "application/hal+json", Encoding.UTF8.GetBytes("{\"status\":\"subscribed\"}"));
        }
    }
}
