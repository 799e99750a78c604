/*
 * Holds one hotel scraped from the site. Its area picks one of three key sets of JalanRecordKey:
 * set 0 for Japan, set 1 for the listed overseas areas, and set 2 for the rest. GetBrief reads the
 * name and link from a result block and fetches the map page for coordinates. RefreshDetails then
 * fetches the detail page, fills each key through its XPath and adds the number, coordinates and
 * link. Because the details use the link and coordinates, GetBrief must run first. Data and
 * GetExtendedInfo give the values back in key order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;
using MiroLix.Search;
using WF = System.Windows.Forms;
using DR = System.Drawing;
using System.Text.RegularExpressions;

namespace MiroLix.Search.Hotel
{
    public class JalanRecord : Record
    {
        private JalanArea _area;

        /// <summary>
        /// Applies the same area-to-set mapping as the constructor, so Jalan's header has exactly
        /// the columns that a record of that area fills.
        /// </summary>
        public static string[] Keys(JalanArea area)
        {
            JalanRecordKey key;
            switch (area)
            {
                case JalanArea.Japan:
                    key = new JalanRecordKey(0);
                    break;
                case JalanArea.Korea:
                case JalanArea.HongKong:
                case JalanArea.BeiJing:
                case JalanArea.ShangHai:
                case JalanArea.DaLian:
                case JalanArea.Guam:
                case JalanArea.Saipan:
                case JalanArea.Hawaii:
                    key = new JalanRecordKey(1);
                    break;
                case JalanArea.Other:
                default:
                    key = new JalanRecordKey(2);
                    break;
            }
            return key.Keys;
        }

        private string _lon = string.Empty;
        private string _lat = string.Empty;
        /// <summary>
        /// Starts on set 0 so that a record made with the one-argument constructor matches its
        /// Japan area.
        /// </summary>
        private JalanRecordKey _infomation = new JalanRecordKey(0);

        public JalanRecord(ISearch engine)
            : base(engine)
        {
            _area = JalanArea.Japan;
        }

        /// <summary>
        /// Repeats the Keys mapping to give the record the key set its area's header uses.
        /// </summary>
        public JalanRecord(ISearch engine, JalanArea area)
            : this(engine)
        {
            _area = area;

            switch (_area)
            {
                case JalanArea.Japan:
                    _infomation = new JalanRecordKey(0);
                    break;
                case JalanArea.Korea:
                case JalanArea.HongKong:
                case JalanArea.BeiJing:
                case JalanArea.ShangHai:
                case JalanArea.DaLian:
                case JalanArea.Guam:
                case JalanArea.Saipan:
                case JalanArea.Hawaii:
                    _infomation = new JalanRecordKey(1);
                    break;
                case JalanArea.Other:
                default:
                    _infomation = new JalanRecordKey(2);
                    break;
            }
        }

        /// <summary>
        /// Takes the name and link from the title anchor of the result block. An overseas link (one
        /// containing "kaigai" in any case) loses its query string, so "...kaigai/x/?a=1" becomes
        /// "...kaigai/x/". The map page is read even when no anchor is found. The result comes from
        /// the base class.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            HtmlNode a = node.SelectSingleNode(".//a[@class =\"s16_00 fb\"]");

            if (a != null)
            {
                _name = HtmlDoc.Decode(a.InnerText);

                _link = Engine.Site + HtmlDoc.Decode(a.Attributes["href"].Value);

                if (_link.IndexOf("?") > 0 && _link.ToLower().Contains("kaigai"))
                {
                    _link = _link.Substring(0, _link.IndexOf("?"));
                }
            }

            _GetLatLon(node);

            return base.GetBrief(node);
        }

        /// <summary>
        /// Fetches the detail page at _link and fills _infomation. It returns true only when no
        /// exception occurs; on failure, values set before the error stay in place.
        /// </summary>
        public override bool RefreshDetails()
        {
            bool result = false;

            try
            {
                HtmlDocument doc = htmldoc.Get(_link, "UTF-8", "");

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                // The number element is looked up by id first and by class second.
                HtmlNode yadNo = root.SelectSingleNode(".//p[@id = \"yado_header_num\"]") != null ?
                                    root.SelectSingleNode(".//p[@id = \"yado_header_num\"]") :
                                    root.SelectSingleNode(".//p[@class = \"yado_header_num\"]");

                if (yadNo != null)
                {
                     // The number follows a full-width colon, so a text ending in "：12345" gives
                     // "12345". A numeric number replaces the link's query string, turning
                     // "...?x=1" into "...?yadNo=12345".
                     int len = yadNo.InnerText.IndexOf("：");
                     if (len != 0)
                     {
                         _id[Code.OTHER] = yadNo.InnerText.Substring(len + 1);

                         if (int.TryParse(_id[Code.OTHER], out len) && _link.IndexOf("?") > 0)
                         {
                             _link = _link.Substring(0, _link.IndexOf("?"));
                             _link = _link + "?yadNo=" + _id[Code.OTHER];
                         }
                     }
                }
                foreach (string key in _infomation.Keys)
                {
                    string xpath = _infomation.KeyXPath(key);

                    if (!xpath.Equals(string.Empty))
                    {
                        HtmlNode node = doc.DocumentNode.SelectSingleNode(xpath);
                        if (node != null)
                        {
                            if (node.Name.Equals("img"))
                            {
                                _infomation[key] = HtmlDoc.Decode(node.Attributes["src"].Value);
                            }
                            else
                            {
                                // TrimStart removes any leading characters that occur in the key,
                                // not the key as one prefix; this strips a label that repeats the
                                // key at the start of the text.
                                _infomation[key] = HtmlDoc.Decode(node.InnerText).Trim().TrimStart(key.ToCharArray()).Trim();
                            }
                        }
                    }
                }

                // These keys are set after the XPath loop, so they override anything the loop
                // wrote to them.
                _infomation["宿番号"] = _id[Code.OTHER];
                _infomation["緯度"] = _lat;
                _infomation["経度"] = _lon;
                _infomation["じゃらんURL"] = _link;

                result = true;
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Values in key order, matching the header from Keys for the same area.
        /// </summary>
        public string[] Data
        {
            get
            {
                List<string> list = new List<string>();

                foreach (string key in _infomation.Keys)
                {
                    list.Add(_infomation[key]);
                }

                return list.ToArray<string>();
            }
        }

        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            // Only the header's columns (the keys _info was seeded with) are filled, so the row
            // keeps the header's width and order.
            foreach (string key in _infomation.Keys.Where(k => _info.ContainsKey(k)))
            {
                _info[key] = _infomation[key];
            }
            // Name and URL come from the brief fields, not from the key set.
            if (_info.ContainsKey("Name")) _info["Name"] = _name;
            if (_info.ContainsKey("URL")) _info["URL"] = _link;

            reference = _info;
            // reference is passed on to the base call, and its out value is what the caller
            // finally gets.
            return base.GetExtendedInfo(out reference);
        }

        /// <summary>
        /// Follows the parent link of the block's MAP image to the map page and reads the
        /// coordinates from its script. It tries degree strings first; if either value is still
        /// empty, it tries iniPx for longitude and iniPy for latitude, and each match overwrites
        /// only its own field. It returns true only when both are set, and false on any exception.
        /// </summary>
        private bool _GetLatLon(HtmlNode node)
        {
            bool result = false;

            try
            {
                // The MAP image inside this hotel's block only; a hotel without one keeps no
                // coordinates.
                HtmlNode img = node.SelectSingleNode(".//img[@alt =\"MAP\"]");
                if (img != null)
                {
                    HtmlNode hn = img.ParentNode;
                    string url = Engine.Site + HtmlDoc.Decode(hn.Attributes["href"].Value);
                    HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");

                    if (doc == null || doc.DocumentNode == null)
                    {
                        throw new Exception();
                    }
                    // Degree strings with four dot-separated parts are taken as they appear in the
                    // map page script, read from the raw HTML (InnerText leaves script text out).
                    Regex regex = new Regex("lon = String\\(degreeToMilsec\\(\\\"[0-9]*\\.[0-9]*\\.[0-9]*\\.[0-9]*\\\"\\)\\)");
                    Match m = regex.Match(doc.DocumentNode.InnerHtml);

                    if (m.Success)
                    {
                        _lon = m.Value.Replace("lon = String(degreeToMilsec(\"", "").Replace("\"))", "");
                    }

                    regex = new Regex("lat = String\\(degreeToMilsec\\(\\\"[0-9]*\\.[0-9]*\\.[0-9]*\\.[0-9]*\\\"\\)\\)");
                    m = regex.Match(doc.DocumentNode.InnerHtml);

                    if (m.Success)
                    {
                        _lat = m.Value.Replace("lat = String(degreeToMilsec(\"", "").Replace("\"))", "");
                    }

                    if (_lat.Equals(string.Empty) || _lon.Equals(string.Empty))
                    {
                        regex = new Regex("iniPx = [0-9\\.\\-]*");
                        m = regex.Match(doc.DocumentNode.InnerHtml);

                        if (m.Success)
                        {
                            // The "iniPx =" prefix and any semicolon are removed, so "iniPx =
                            // 139.7" yields "139.7".
                            _lon = m.Value.Replace("iniPx =", "").Replace(";", "").Trim();
                        }

                        regex = new Regex("iniPy = [0-9\\.\\-]*");
                        m = regex.Match(doc.DocumentNode.InnerHtml);

                        if (m.Success)
                        {
                            _lat = m.Value.Replace("iniPy =", "").Replace(";", "").Trim();
                        }
                    }

                    if (!_lat.Equals(string.Empty) && !_lon.Equals(string.Empty))
                    {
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
