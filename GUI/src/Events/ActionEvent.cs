/*
 * JSON message with a required action name and an optional data string.
 */
using System;
using Newtonsoft.Json;

namespace GUI.Events
{
    [JsonObject]
    public class ActionEvent
    {
        /// <summary>
        /// Newtonsoft rejects JSON that lacks action or sets it to null.
        /// </summary>
        [JsonProperty("action", Required = Required.Always)]
        public string Action { get; set; }
        [JsonProperty("data")]
        public string Data { get; set; }

        public ActionEvent()
        {

        }
    }
}
