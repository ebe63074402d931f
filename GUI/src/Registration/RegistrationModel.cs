/*
 * Holds registration details and converts them to and from a string dictionary by round-tripping
 * through JSON, so the dictionary keys are the JSON property names rather than the C# property
 * names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GUI.Registration
{
    [JsonObject]
	public class RegistrationModel
	{
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("organisation")]
        public string Organization { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        [JsonProperty("is_activated")]
        public bool IsActivated { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("app")]
        public string App { get; set; }

        [JsonProperty("device")]
        public string Device {get;set;}

        public RegistrationModel()
        {
            
        }
        
    }

    public static class RegistrationModelExtension
    {
        /// <summary>
        /// Serializes to JSON and reads the result back as a flat string map; for example,
        /// SerialNumber becomes the key serial_number, and unset string properties appear as keys
        /// with null values.
        /// </summary>
        public static Dictionary<string, string> ToDictionary (this RegistrationModel self)
        {
            return JsonConvert.DeserializeObject<Dictionary<string,string>>(JsonConvert.SerializeObject(self));
        }

        /// <summary>
        /// Keys must use the JSON names, such as is_activated, to fill a property; that entry's
        /// string is read as a bool, so a value that cannot be read as one makes the call throw.
        /// </summary>
        public static RegistrationModel ToRegistrationModel(this Dictionary<string, string> self)
        {
            return JsonConvert.DeserializeObject<RegistrationModel>(JsonConvert.SerializeObject(self));
        }
    }
}
