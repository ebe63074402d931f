/*
 * Holds one text edit deserialized from JSON: the range From to To, the inserted lines in Text and
 * the removed lines in Removed, and Json.NET rejects it if any field is missing.
 */
using Newtonsoft.Json;

namespace TextEditor
{
    [JsonObject]
    public class TextChangedObject
    {
        [JsonProperty("from", Required = Required.Always)]
        public Position From { get; set; }
        [JsonProperty("to", Required = Required.Always)]
        public Position To { get; set; }
        [JsonProperty("text", Required = Required.Always)]
        public string[] Text { get; set; }
        [JsonProperty("removed", Required = Required.Always)]
        public string[] Removed { get; set; }
        [JsonProperty("origin", Required = Required.Always)]
        public string Origin { get; set; }
    }
}
