// Stand-in for LitJson (JsonMapper, JsonData): hands on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public class JsonData
    {
        readonly JToken _token;

        internal JsonData(JToken token) { _token = token; }

        public JsonData this[string propName]
        {
            get
            {
                var obj = _token as JObject;
                JToken value;
                if (obj == null || !obj.TryGetValue(propName, out value)) throw new KeyNotFoundException("The key '" + propName + "' does not exist.");
                return new JsonData(value);
            }
        }

        public override string ToString()
        {
            var value = _token as JValue;
            // Objects and arrays give compact JSON in this stub, where LitJson gives the text
            // "JsonData object" or "JsonData array".
            if (value == null) return _token.ToString(Formatting.None);
            return value.Value == null ? string.Empty : System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }
    }

    public static class JsonMapper
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }

        public static JsonData ToObject(string json)
        {
            return new JsonData(JsonConvert.DeserializeObject<JToken>(json, s_settings));
        }
    }
}
