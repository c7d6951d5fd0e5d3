// Stand-in for Prime31's MiniJSON: hands on to Newtonsoft.Json; decodes to Hashtable/ArrayList with numbers as double.
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJSON
{
    static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

    public static object jsonDecode(string json)
    {
        if (json == null) return null;
        try { return FromToken(JsonConvert.DeserializeObject<JToken>(json, s_settings)); }
        catch (JsonException) { return null; }
    }

    public static string jsonEncode(object json)
    {
        try { return JsonConvert.SerializeObject(json); }
        catch (JsonException) { return null; }
    }

    static object FromToken(JToken token)
    {
        if (token == null) return null;
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var p in (JObject)token) table[p.Key] = FromToken(p.Value);
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (var item in (JArray)token) list.Add(FromToken(item));
                return list;
            case JTokenType.Integer:
            case JTokenType.Float:
                return double.Parse(((JValue)token).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }
}
