/*
 * Json.NET shapes for selections: Selection maps the required anchor and head positions to Start
 * and End, and Selections holds the required ranges list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TextEditor
{
    [JsonObject()]
    public class Selection
    {
        [JsonProperty("anchor", Required = Required.Always)]
        public Position Start { get; set; }
        [JsonProperty("head", Required = Required.Always)]
        public Position End { get; set; }
    }

    [JsonObject()]
    public class Selections
    {
        /// <summary>
        /// Private, yet Json.NET still fills it because of the JsonProperty attribute.
        /// </summary>
        [JsonProperty("ranges", Required = Required.Always)]
        private List<Selection> Ranges { get; set; }
    }
}
