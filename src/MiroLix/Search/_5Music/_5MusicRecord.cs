/*
 * Builds one music-CD search record from a site listing. GetBrief takes the listing's URL or link
 * node and saves the link in _link. It pulls the digits after "cdno=" into the info map, the OTHER
 * id and the name. RefreshDetails then downloads that link and fills the existing info keys from
 * the labelled table cells. It also adds the image, a buy-button flag, a description and a track
 * list. GetExtendedInfo copies the EAN id into "JAN" before the base class builds the reference,
 * so a GetBrief call must come before RefreshDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Search;
using System.Text.RegularExpressions;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search._5Music
{
    class _5MusicRecord : Record
    {
        public _5MusicRecord(ISearch engine)
            : base(engine)
        {
        }

        /// <summary>
        /// The jan value becomes the EAN id, which GetExtendedInfo later exposes as "JAN".
        /// </summary>
        public _5MusicRecord(ISearch engine, string jan)
            : this(engine)
        {
            this.ID[Code.EAN] = jan;
        }

        public bool GetBrief(string url)
        {
            bool result=false;
            try
            {
                _link = url;
                Regex myReg = new Regex("cdno=[0-9]*");
                Match myMatch = myReg.Match(_link);
                if (myMatch.Success)
                {
                    // Strips the prefix from the match, so a URL containing "cdno=12345&x=1"
                    // yields "12345" for the info entry, the OTHER id and the name; a bare "cdno="
                    // matches with zero digits and yields an empty string.
                    _info["cdno"] = ID[Code.OTHER] = _name= myMatch.Value.Replace("cdno=","");
                    _info["URL"] = _link;
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public override bool GetBrief(HtmlNode node)
        {
            try
            {
                // Unlike the string overload, the URL is stored even when no cdno is found, and a
                // missing href is swallowed so the base class still decides the result.
                _link=this.Engine.Site+node.Attributes["href"].Value;
                Regex myReg = new Regex("cdno=[0-9]*");
                Match myMatch = myReg.Match(_link);
                if (myMatch.Success)
                {
                    _info["cdno"] = ID[Code.OTHER] = _name = myMatch.Value.Replace("cdno=", "");
                }
                _info["URL"] = _link;
            }
            catch (Exception)
            {
            }
            return base.GetBrief(node);
        }

        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            // "JAN" is only set for a non-empty EAN, so records built without a jan leave any
            // existing value untouched.
            if (ID[Code.EAN].Length > 0) _info["JAN"] = ID[Code.EAN];
            return base.GetExtendedInfo(out reference);
        }

        public override bool RefreshDetails()
        {
            bool result = false;
            try
            {
                // Any fetch or parse failure throws into the catch below, leaving the result
                // false.
                HtmlDocument document = htmldoc.Get(_link, "UTF-8", "");
                if (document == null || document.DocumentNode == null)
                    throw new Exception();
                HtmlNode node = document.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                for (int i = 0; i < this._info.Keys.Count - 1; i++)
                {
                    string key=this._info.Keys.ToList()[i];
                    // Finds a cell whose text begins with the key followed by " :", e.g. key "曲目"
                    // matches a cell reading "曲目 : ...".
                    HtmlNode intern = node.SelectSingleNode(String.Format(".//tr/td[starts-with (. , \"{0} :\")]", key));
                    if (intern != null)
                    {
                        HtmlNode value=intern.NextSibling;
                        // Skips whitespace and text nodes so the value is the next element after
                        // the label cell.
                        for(;value!=null&& value.NodeType!=HtmlNodeType.Element;value=value.NextSibling);
                        if (value != null && value.Name == "td")
                        {
                            // Link children are removed first so their text does not end up in the
                            // stored value.
                            HtmlNodeCollection remove = value.SelectNodes("./a");
                            if (remove != null)
                            {
                                foreach (HtmlNode r in remove)
                                {
                                    value.RemoveChild(r);
                                }
                            }
                            // Trailing dashes and spaces are cut, so "Label - -" becomes "Label".
                            this._info[key] = HtmlDoc.Decode(value.InnerText).Trim().TrimEnd(new char[] { '-', ' ' });
                        }

                    }
                }

                //●レコード会社：
                Regex myReg = new Regex(@"\d{4}/\d{1,2}/\d{1,2}");
                {
                    Match myMatch = myReg.Match(this._info["發行公司/日期"]);
                    if (myMatch.Success)
                    {
                        string data = this._info["發行公司/日期"];
                        int index = data.IndexOf(myMatch.Value, 0);
                        if (index > 0)
                        {
                            // Marks where the date begins with "|": "Label 2010/5/3" gives index 6
                            // and becomes "Label|2010/5/3". Substring(0, index - 1) drops the one
                            // character just before the date.
                            this._info["發行公司/日期"] = data.Substring(0, index - 1) + "|" + data.Substring(index);
                        }
                    }

                    //Image
                    {
                        HtmlNode data = node.SelectSingleNode(".//div[@oncontextmenu = \"return false\"]/img[contains(@src , \"cdpic\")]");
                        if (data != null)
                        {
                            this._info["Image"] = Engine.Site + HtmlDoc.Decode(data.Attributes["src"].Value);
                        }
                    }

                    {
                        HtmlNode data = node.SelectSingleNode(".//input[@onclick = \"addshop()\"]");
                        // Appends "有" when the add-to-shop button exists, otherwise "無", to
                        // whatever value the key already holds.
                        this._info["BUYIT有無"] += (data == null ? "無" : "有");
                    }

                    {
                        HtmlNode data = node.SelectSingleNode(".//div[@class = \"block01\"]");
                        if (data != null)
                        {

                            if (data.ChildNodes.Where(x => x.NodeType == HtmlNodeType.Text || x.Name == "br") != null)
                            {
                                foreach (HtmlNode br in data.ChildNodes.Where(x => x.NodeType == HtmlNodeType.Text || x.Name == "br"))
                                {
                                    // Raw OuterHtml is kept, so line breaks stay as br markup in
                                    // the description.
                                    this._info["説明"] += br.OuterHtml;
                                }
                            }
                        }
                    }

                    {
                        HtmlNode data = node.SelectSingleNode(".//div[@class = \"block02\"]");
                        if (data != null && data.SelectNodes(".//tr")!=null)
                        {
                            foreach (HtmlNode tr in data.SelectNodes(".//tr"))
                            {
                                // Only rows with no nested rows are read, so the text of an outer
                                // row is not added twice.
                                if (tr.SelectSingleNode(".//tr") == null)
                                {
                                    string text = HtmlDoc.Decode(tr.InnerText).Trim();
                                    if (text.Length > 0)
                                    {
                                        this._info["曲目"] += text;
                                        this._info["曲目"] += "<br>";
                                    }
                                }
                            }
                        }
                        // Reached only if every step above completed without throwing.
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
