/*
 * Turns a JSON object string into plain dictionaries, lists and primitive values, so callers need
 * no Newtonsoft types. It loads the text as a JObject and walks it recursively with ToObject.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiroLix.Json
{
    /// <summary>
    /// JSON を素の .NET の型に直す。オブジェクトは IDictionary&lt;string, object&gt;、配列は List&lt;object&gt;、
    /// 文字列は string（日付らしいものも文字列のまま）、数値は long / double、真偽は bool、null は null。
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// JSON オブジェクトの文字列を読む。最上位がオブジェクトでなければ JsonReaderException。
        /// </summary>
        public static IDictionary<string, object> FromJson(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                // The cast holds because ToObject always returns a Dictionary for an Object token.
                return (IDictionary<string, object>)ToObject(JObject.Load(reader));
            }
        }

        static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    // Keys use the default comparer, so they are case-sensitive. Each property
                    // name gives one entry.
                    var dic = new Dictionary<string, object>();
                    foreach (var p in ((JObject)token).Properties())
                    { dic[p.Name] = ToObject(p.Value); }
                    return dic;
                case JTokenType.Array:
                    // Each element converts recursively, so [[1],[2]] becomes a List<object> that
                    // holds two List<object>.
                    return token.Select(ToObject).ToList();
                default:
                    // Every other token is a JValue here. A JSON null is a JValue whose Value is
                    // null, so it comes back as null.
                    return ((JValue)token).Value;
            }
        }
    }
}
