using MiroLix.Search;
using Xunit;

namespace MiroLix.Tests
{
    public class JScriptTests
    {
        const string Callback = "jQuery1830003955902066081762_1399127805199";

        [Fact]
        public void CcrJsonpGivesTheHtmlThroughGetParametersAndEval()
        {
            // The steps of Ccr._GetProductListUrl on a JSONP answer.
            var doc = Callback + "({\"html\":\"<td><div class=\\\"g_article\\\">a (1) \\u00e9<\\/div><\\/td>\"});";
            var json = JScript.GetParameters(doc, Callback);
            Assert.Equal("{\"html\":\"<td><div class=\\\"g_article\\\">a (1) \\u00e9<\\/div><\\/td>\"}", json);
            json = json.Replace("\":\"", "\",\"");
            Assert.Equal("<td><div class=\"g_article\">a (1) é</div></td>", JScript.Eval(json));
        }

        [Fact]
        public void GetParametersGivesNullWithoutTheCallOrItsClosingParenthesis()
        {
            Assert.Null(JScript.GetParameters("<html>error</html>", Callback));
            // A missing closing parenthesis also gives null, even though the call itself is
            // present.
            Assert.Null(JScript.GetParameters(Callback + "({\"html\":\")\"", Callback));
        }
    }
}
