/*
 * Checks the two JSON readers. DJson works as a dynamic object: nested objects become DJson,
 * leaves become strings and arrays convert to string arrays, and its serializer writes an
 * anonymous object. JsonParser gives dictionaries, lists of objects, strings and doubles.
 */
using System.Collections.Generic;
using System.Text;
using MiroLix.IO.Json;
using MiroLix.Json;
using Xunit;

namespace MiroLix.Tests
{
    public class JsonTests
    {
        [Fact]
        public void DJsonParseGivesNestedMembersAndConvertsArraysToStringArrays()
        {
            // Amazon.SEO_RelatedKeys: element [1] of the completion array is assigned to string[].
            dynamic completion = DJson.Parse("[\"kw\",[\"kw a\",\"kw b\"]]");
            // The assignment to string[] is the conversion under test.
            string[] keys = completion[1];
            Assert.Equal(new[] { "kw a", "kw b" }, keys);

            // Conoha: nested objects are DJson, leaves are plain strings.
            dynamic entry = DJson.Parse("{\"japan\":{\"IdentityService\":\"http://127.0.0.1/v2.0\",\"at\":\"2014-05-04T10:00:00\"}}");
            Assert.IsType<DJson>(entry.japan);
            Assert.Equal("http://127.0.0.1/v2.0/tokens", entry.japan.IdentityService + "/tokens");
            // Date-like text stays a string and is not parsed as a date.
            Assert.Equal("2014-05-04T10:00:00", (string)entry.japan.at);
        }

        [Fact]
        public void DJsonSerializeWritesAnonymousObjects()
        {
            var temp = new { up_id = "B00TEST", url = "http://127.0.0.1/dp/B00TEST", title = "商品 \"A\"" };
            // Members are written in the anonymous type's declaration order. Inner quotes are
            // escaped with backslashes, and the non-ASCII title is written without escapes.
            Assert.Equal("{\"up_id\":\"B00TEST\",\"url\":\"http://127.0.0.1/dp/B00TEST\",\"title\":\"商品 \\\"A\\\"\"}",
                DJson.Serialize(temp, Encoding.UTF8));
        }

        [Fact]
        public void JsonParserGivesDictionariesListsAndStrings()
        {
            // The colorImages form AmazonRecord reads: "landing" may be a list or a string.
            var dic = JsonParser.FromJson("{\"initial\":[{\"landing\":[\"http://127.0.0.1/1.jpg\",[500,500]]},{\"large\":\"http://127.0.0.1/2.jpg\",\"n\":1.5,\"d\":\"2014-05-04\"}]}");
            var initial = dic["initial"] as List<object>;
            Assert.Equal(2, initial.Count);
            var first = (initial[0] as IDictionary<string, object>)["landing"] as List<object>;
            Assert.Equal("http://127.0.0.1/1.jpg", first[0] as string);
            Assert.IsType<List<object>>(first[1]);
            var second = initial[1] as IDictionary<string, object>;
            Assert.Equal("http://127.0.0.1/2.jpg", second["large"] as string);
            // Numbers come back as boxed doubles, so 1.5 compares equal.
            Assert.Equal(1.5, second["n"]);
            Assert.Equal("2014-05-04", second["d"] as string);
        }
    }
}
