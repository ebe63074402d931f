/*
 * Json.NET shape of an editor position: a required line and ch column, plus optional sticky, after
 * and xRel values that keep their defaults when absent.
 */
using Newtonsoft.Json;
namespace TextEditor
{
    [JsonObject()]
    public class Position
    {
        [JsonProperty("line", Required = Required.Always)]
        public int Line { get; set; }
        [JsonProperty("ch", Required = Required.Always)]
        public int Column { get; set; }
        [JsonProperty("sticky")]
        public string Sticky { get; set; }
        [JsonProperty("after")]
        public int After { get; set; }
        [JsonProperty("xRel")]
        public double XRel { get; set; }
    }
}
