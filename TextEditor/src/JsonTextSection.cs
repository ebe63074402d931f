/*
 * Json.NET shape for a text span: a required from, an optional to that stays 0 when absent, and
 * its lines as strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TextEditor
{
    public class JsonTextSection
    {
        [JsonProperty("from", Required = Required.Always)]
        public int From { get; set; }

        [JsonProperty("to")]
        public int To { get; set; }
        [JsonProperty("lines")]
        public IList<string> TextLines { get; set; }
    }
}
