// Stand-in for the maker's Smart.Json library (not served by any registry): the Newtonsoft.Json API shape,
// handing on to the served Newtonsoft.Json package.
using System;
using System.Reflection;
using NJ = Newtonsoft.Json;
using NS = Newtonsoft.Json.Serialization;

namespace Smart.Json
{
    public enum Required { Default, AllowNull, Always, DisallowNull }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class JsonObjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class JsonPropertyAttribute : Attribute
    {
        public JsonPropertyAttribute() { }
        public JsonPropertyAttribute(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public Required Required { get; set; }
    }

    public class JsonReaderException : Exception
    {
        public JsonReaderException(string message, int lineNumber, int linePosition, Exception inner) : base(message, inner)
        {
            LineNumber = lineNumber;
            LinePosition = linePosition;
        }
        public int LineNumber { get; }
        public int LinePosition { get; }
    }

    public class JsonSerializer : NJ.JsonSerializer
    {
        public JsonSerializer() { ContractResolver = new Serialization.DefaultContractResolver(); }
    }

    public static class JsonConvert
    {
        static readonly NJ.JsonSerializerSettings Settings = new NJ.JsonSerializerSettings { ContractResolver = new Serialization.DefaultContractResolver() };

        public static string SerializeObject(object value) => NJ.JsonConvert.SerializeObject(value, Settings);

        public static T DeserializeObject<T>(string value)
        {
            try { return NJ.JsonConvert.DeserializeObject<T>(value, Settings); }
            // Smart.Json counts columns from 1 at the character in error; Newtonsoft counts the characters before it.
            catch (NJ.JsonReaderException e) { throw new JsonReaderException(e.Message, e.LineNumber, e.LinePosition + 1, e); }
        }
    }
}

namespace Smart.Json.Serialization
{
    /// <summary>Reads Smart.Json's attributes where Newtonsoft.Json reads its own.</summary>
    public class DefaultContractResolver : NS.DefaultContractResolver
    {
        protected override NS.JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var attribute = member.GetCustomAttribute<JsonPropertyAttribute>();
            if (attribute != null)
            {
                if (attribute.PropertyName != null) property.PropertyName = attribute.PropertyName;
                property.Required = (NJ.Required)(int)attribute.Required;
            }
            return property;
        }
    }
}
