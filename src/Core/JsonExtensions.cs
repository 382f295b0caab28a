using Newtonsoft.Json;

namespace GroundSchool.Core
{
    public static class JsonExtensions
    {
        /// <summary>The JSON of the object's public properties, for the pages.</summary>
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
    }
}
