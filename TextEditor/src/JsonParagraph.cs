/*
 * Json.NET shape for a paragraph record: a required line number, an optional error count, and
 * positions as integer arrays.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TextEditor
{
    [JsonObject()]
    public class JsonParagraph
    {
        [JsonProperty("line", Required = Required.Always)]
        public int LineNumber { get; set; }
        [JsonProperty("errors")]
        public int Errors { get; set; }
        [JsonProperty("positions")]
        public IList<int[]> Positions { get; set; }
    }
}
