/*
 * Looks up a 10-character key on a fixed lookup page when the struct is constructed. It fetches
 * the page as Shift_JIS, takes the content of the description meta tag, and splits that text
 * around the key into a description before it and a JAN code after it. The getters only expose
 * what the constructor found.
 */
using System;
using System.Linq;
using MiroLix.Net;
using MiroLix.Diagnostics;
using MiroLix.Search.HtmlParser;
using System.Text.RegularExpressions;

namespace MiroLix.Search.Amazon
{
    public struct AsinCode
    {
        HtmlDoc htmldoc;
        string _site;
        string _janCode;
        bool _janExist;
        string _description;

        public AsinCode(string key)
        {
            // Every field is assigned before the length check, because a struct constructor must
            // assign all fields before it can return.
            _janExist = false;
            _description = _janCode = string.Empty;
            _site = "http://www.hikaku123.info/amajan/?asin=";

            htmldoc = new HtmlDoc();

            // Any other length leaves all values empty and JanExist false. A null key throws here,
            // outside the try.
            if (key.Length != 10)
            {
                return;
            }

            try
            {
                string url = _site + key;
                HtmlNode body = htmldoc.Get(ref url, "SHIFT_JIS", "").DocumentNode.SelectSingleNode("//html[1]");

                string allTxt = GetJANCode(body);

                string allTxtUpper = allTxt.ToUpper();

                key = key.ToUpper();

                // The key needs a non-alphanumeric character on each side. For example, "ITEM
                // ABCDEFGHIJ 123" matches " ABCDEFGHIJ ", and splitting on that match gives "ITEM"
                // and "123". If nothing follows the key, index 1 throws and the catch leaves the
                // fields empty.
                Regex rg = new Regex("[^0-9a-zA-Z]" + key + "[^0-9a-zA-Z]");
                Match m = rg.Match(allTxt);
                if (allTxtUpper.Contains(key) && m.Success == true)
                {
                    string[] descAndJanCode = allTxt.Split(new string[] { m.Value }, StringSplitOptions.RemoveEmptyEntries);
                    _janCode = descAndJanCode[1].Trim();
                    _description = descAndJanCode[0].Trim();
                    _janExist = true;
                }
                else
                {
                    Debug.WriteLine(allTxtUpper , key );
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }

        string GetJANCode(HtmlNode body)
        {
            string result = string.Empty;

            // The meta tags sit in head, below the html node passed in.
            HtmlNode node_th_jan = HtmlDoc.GetInner(body, ".//meta", "name", "description");
            Debug.WriteLine(node_th_jan != null ? node_th_jan.OuterHtml : string.Empty);
            if (node_th_jan != null)
            {
                if (node_th_jan.Attributes.Contains("content"))
                {
                    string str = node_th_jan.OuterHtml.Trim().ToUpper();
                    // Works on the uppercased outer HTML, so the results are uppercase. For
                    // example, <meta name="description" content="abc"> yields "ABC">, and removing
                    // "> and the quotes leaves ABC.
                    result = str.Substring(str.LastIndexOf("CONTENT=") + "CONTENT=".Length).Trim().Replace("\">", "");
                    result = result.Replace("\"=\"", "");
                    result = result.Replace("\"", "");
                }
            }
            return result;
        }

        public bool JanExist
        {
            get { return _janExist;}
        }

        public string JanCode
        {
            get { return _janCode; }
        }

        public string Desc
        {
            get { return _description ; }
        }
    }
}
