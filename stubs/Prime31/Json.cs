// Stand-in for Prime31.Json: hands on to Newtonsoft.Json; decodes to Dictionary<string,object>/List<object> (long/double numbers).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
    public static class Json
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static object decode(string json)
        {
            try { return FromToken(JsonConvert.DeserializeObject<JToken>(json, s_settings)); }
            catch (JsonException) { return null; }
        }

        public static T decodeObject<T>(object jsonObject)
        {
            var json = jsonObject as string;
            if (json != null) return JsonConvert.DeserializeObject<T>(json, s_settings);
            return jsonObject == null ? default(T) : JToken.FromObject(jsonObject).ToObject<T>();
        }

        public static string encode(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        static object FromToken(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in (JObject)token) dict[p.Key] = FromToken(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token) list.Add(FromToken(item));
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    return value is long ? value : (object)Convert.ToDouble(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
