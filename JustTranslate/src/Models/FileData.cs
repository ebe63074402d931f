/*
 * Data model types: a base class that gives each new instance a fresh GUID string as its Id, and
 * the JSON shape of a saved translation file, whose properties map to snake_case keys through
 * Newtonsoft.Json attributes.
 */
namespace JustTranslate.Models
{
    using System;
    using Newtonsoft.Json;

    public class BaseDataObject : Helpers.ObservableObject
    {
        public BaseDataObject()
        {
            // Each instance gets a distinct id unless a caller overwrites it later.
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public DateTimeOffset UpdatedAt { get; set; }

        public string AzureVersion { get; set; }
    }

    [JsonObject]
    public class FileDataModel
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("source_language")]
        public string SourceLanguage { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("target_language")]
        public string TargetLanguage { get; set; }

        [JsonProperty("target")]
        public string Target { get; set; }
    }
}
