/*
 * Looks up a JAN code and a description for a 10-character ASIN by fetching a Shift_JIS page and
 * reading its description meta tag, all inside the constructor. A key of any other length, or any
 * failure while fetching or parsing, leaves both values empty.
 */
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;


using System;

using Velnefen.Net;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// Query Service for Japanese informations from ASIN
    /// </summary>
    public struct AsinCode
    {
        private HtmlDoc htmldoc;
        private string _site, _janCode, _description;

        // Constructor
        public AsinCode(string key)
        {
            _description = _janCode = string.Empty;
            _site = @"http://www.hikaku123.info/amajan/?asin=";
            htmldoc = new HtmlDoc(-1);
            if (key.Length != 10) return;
            try
            {
                string file = _site + key;
                HtmlDocument doc = htmldoc.Get(ref file, "SHIFT_JIS");
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]");
                string code = GetJANCode(body);
                string CODE = code.ToUpper();
                key = key.ToUpper();
                // Matching ignores case. Text after the last occurrence of the ASIN becomes the
                // JAN code, and text before it becomes the description. Content "Cable B00ABCDEFG
                // 4901234567890" gives description "CABLE", uppercased by GetJANCode, and code
                // "4901234567890".
                if (CODE.Contains(key))
                {
                    _janCode = code.Substring(CODE.LastIndexOf(key) + key.Length).Trim();
                    _description = code.Substring(0, CODE.LastIndexOf(key)).Trim();
                }
            }
            catch { }
        }

        // method to extract GetJANCode from body
        private string GetJANCode(HtmlNode body)
        {
            string result = string.Empty;
            HtmlNode node = HtmlDoc.GetInner(body, "meta", "name", "description");
            if (node != null && node.Attributes.Contains("content"))
            {
                // Works on the uppercased outer HTML: it keeps what follows the last "CONTENT=",
                // then strips a closing quote-and-bracket, quote-equals-quote runs and any
                // remaining quotes.
                string JANcode = node.OuterHtml.Trim().ToUpper();
                JANcode = JANcode.Substring(JANcode.LastIndexOf("CONTENT=") + "CONTENT=".Length).Trim();
                result = JANcode.Replace(@""">",""); 
                result = result.Replace(@""""+"="+@"""", "");
                result = result.Replace(@"""", "");
            }
            return result;
        }

        public string JanCode{ get { return _janCode; } }
        public string Desc { get { return _description; } }
    }

}
