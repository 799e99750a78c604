/*
 * Wraps a Newtonsoft JToken so callers can walk parsed JSON with dynamic member and index access.
 * Parse builds the root, and every access goes through Wrap. Wrap turns JSON nulls into null and
 * primitives into their raw .NET value, and puts objects and arrays into a new DJson, so a chain
 * like d.items[0].name keeps working until it reaches a primitive.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiroLix.IO.Json
{
    /// <summary>
    /// Newtonsoft.Json の JToken を dynamic で読むための入れ物。
    /// オブジェクト・配列は DJson のまま返し、値は string / long / double / bool / null で返す。
    /// 配列は string[] などの配列型へ代入すると変換される。
    /// </summary>
    public class DJson : DynamicObject
    {
        readonly JToken _token;

        DJson(JToken token)
        {
            _token = token;
        }

        /// <summary>
        /// JSON 文字列を読む。日付らしい文字列も文字列のまま残す。
        /// </summary>
        public static dynamic Parse(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                // A top-level primitive such as "5" comes back from Wrap as its plain value, not
                // as a DJson.
                return Wrap(JToken.ReadFrom(reader));
            }
        }

        /// <summary>
        /// オブジェクト（匿名型を含む）を JSON 文字列にする。encoding で表せない文字はその符号化の代替文字になる。
        /// </summary>
        public static string Serialize(object obj, Encoding encoding)
        {
            var json = JsonConvert.SerializeObject(obj);
            return encoding.GetString(encoding.GetBytes(json));
        }

        static object Wrap(JToken token)
        {
            // JSON null and undefined both become C# null, so a property set to null reads as null
            // instead of failing the member lookup.
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            { return null; }
            // JValue covers strings, numbers and booleans. Its Value is handed out as is, so later
            // dynamic calls act on the plain .NET value.
            if (token is JValue)
            { return ((JValue)token).Value; }
            return new DJson(token);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;
            var obj = _token as JObject;
            // Member access works only on objects. Returning false makes the dynamic binder throw
            // a RuntimeBinderException, the same as for a missing name.
            if (obj == null)
            { return false; }
            JToken child;
            // Property names must match exactly, including case.
            if (!obj.TryGetValue(binder.Name, out child))
            { return false; }
            result = Wrap(child);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = null;
            if (indexes.Length != 1)
            { return false; }
            var key = indexes[0];
            // Only int or long indexes reach arrays. An index outside the array returns false
            // instead of reading past it; for example, d[3] on a three-element array fails
            // binding.
            if (_token is JArray && (key is int || key is long))
            {
                var array = (JArray)_token;
                var i = Convert.ToInt32(key);
                if (i < 0 || i >= array.Count)
                { return false; }
                result = Wrap(array[i]);
                return true;
            }
            // String keys on objects reach names that aren't valid identifiers, such as
            // d["first-name"].
            if (_token is JObject && key is string)
            {
                JToken child;
                if (!((JObject)_token).TryGetValue((string)key, out child))
                { return false; }
                result = Wrap(child);
                return true;
            }
            return false;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = null;
            try
            {
                // Newtonsoft converts the whole token to the target type, for example ["a","b"]
                // assigned to string[]. A failure returns false, which the binder reports as a
                // failed conversion.
                result = _token.ToObject(binder.Type);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString()
        {
            // Formatting.None gives compact JSON on a single line.
            return _token.ToString(Formatting.None);
        }
    }
}
