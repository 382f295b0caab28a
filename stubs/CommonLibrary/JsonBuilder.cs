// Stand-in for the maker's utility library (CommonLibrary): a small writer of JSON objects, on Newtonsoft.Json.
using System;
using System.IO;
using Newtonsoft.Json;

namespace CommonLibrary
{
    public class JsonBuilder
    {
        private readonly StringWriter text = new StringWriter();
        private readonly JsonTextWriter writer;

        public JsonBuilder()
        {
            writer = new JsonTextWriter(text);
        }

        public JsonBuilder WriteObject(Action<JsonBuilder> body)
        {
            writer.WriteStartObject();
            body(this);
            writer.WriteEndObject();
            return this;
        }

        public JsonBuilder WriteObject(string name, Action<JsonBuilder> body)
        {
            writer.WritePropertyName(name);
            return WriteObject(body);
        }

        /// <summary>
        /// Writes a property; with escapeHtml the value's HTML characters are written as \u escapes.
        /// </summary>
        public JsonBuilder WriteProperty(string name, object value, bool escapeHtml = false)
        {
            writer.WritePropertyName(name);
            writer.StringEscapeHandling = escapeHtml ? StringEscapeHandling.EscapeHtml : StringEscapeHandling.Default;
            writer.WriteValue(value);
            writer.StringEscapeHandling = StringEscapeHandling.Default;
            return this;
        }

        public override string ToString()
        {
            writer.Flush();
            return text.ToString();
        }
    }
}
