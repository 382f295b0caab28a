/*
 * Turns any dictionary into a JSON object string using Newtonsoft.Json's default settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GroundSchool.Core.Utils
{
    public static class JavaScriptRoutines
    {
        public static string DictionaryToJson<TKey, TValue>(IDictionary<TKey, TValue> dictionary) => JsonConvert.SerializeObject(dictionary);
    }
}
