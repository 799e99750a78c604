/*
 * Scrapes a music store site into a category tree and CD records. LoadCategory reads the home page
 * menu map, names each area through _5MusicColumn, and builds L0 roots with L1 section entries
 * (_loadCategoryArea) and L2 artist or list entries (_loadCategorySinger) in parallel. Scrap
 * expands a category into L3 page entries through _GetResultNum and _pageList, then fetches those
 * pages in parallel and turns image links to CDs into _5MusicRecord objects. Do sends a Condition
 * either to a direct CD-number lookup or to a barcode search. Fetch and parse errors are caught
 * inside each method, so callers get partial or empty results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search._5Music
{
	public class _5Music : Search
	{
		/// <summary>
		/// Maps menu hrefs and image srcs to display names and sort indices; both LoadCategory and
		/// _loadCategoryArea read it.
		/// </summary>
		_5MusicColumn _columnKey = new _5MusicColumn();
		/// <summary>
		/// Sets the site root that relative hrefs are appended to, the export file name, the cap on
		/// parallel fetches, the page encoding and the column titles, in this order.
		/// </summary>
		public _5Music()
		{
			Site = "http://www.5music.com.tw/";
			Xml = "5music.xml";
            MaxDegreeOfParallelism = 16;
            Encoding = "UTF-8";
			_header = new List<string>()
            {   "CD編號",
                "cdno",
                "JAN",
                "藝人/團體",
                "專輯名稱",
                "音樂類型",
                "發行公司/日期",
                "製作公司",
                "內含片數",
                "價格",
                "BUYIT有無",
                "Image",
                "説明",
                "曲目",
                "URL"
            };
		}
        /// <summary>
        /// Builds the L0 roots, one per known menu area that yields children, sorts them by index
        /// and adds them to _Category. Returns true even when the home page could not be read, in
        /// which case an empty array is added.
        /// </summary>
        public override bool LoadCategory()
        {
			NewRequst();
			String url = Site;
			var _dir1 = new List<SiteCategory>();
			try
			{
				// The url is passed by ref, so the call can change it.
				HtmlDocument doc = htmldoc.Get(ref url, Encoding, "");
                // Throwing jumps to the catch, so the sort, store and optional export below still
                // run on the empty list.
                if (doc == null || doc.DocumentNode == null) throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                var areas = body.SelectNodes(@".//map[@name = ""menumap2""]/area[@shape = ""rect""]");
                // Each area makes its own page requests, so areas are processed concurrently, with
                // no more workers than areas.
                Parallel.ForEach(areas, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, areas.Count) }, area =>
				{
                    // Hrefs missing from the map give an empty name, so unknown menu areas are
                    // skipped.
                    if (_columnKey[area.Attributes["href"].Value].Length > 0)
					{
						var root = new SiteCategory(_CategoryNodeDoc, "L0");
						root["name"] = _columnKey[area.Attributes["href"].Value];
						root["url"] = HtmlDoc.Decode(Site + area.Attributes["href"].Value.Trim());
                        // Known names get their fixed position; an unknown name gets 18, one past
                        // the 17 table entries, so it sorts last.
                        root["index"] = _columnKey.Index(root["name"]).ToString();
                        foreach (var SiteCategory in _loadCategoryArea(area))
						{
							root.AppendChild(SiteCategory);
						}
						// Roots with no sub-entries are dropped.
						if (root.ChildNodes.Count > 0)
						{
                            // Several workers add at once, so the list and its count are read
                            // under the lock. With 20 areas, the fifth root added reports 25
                            // percent.
                            lock (_dir1)
                            {
                                _dir1.Add(root);
                                ProgressChanged(100d * _dir1.Count / areas.Count, null);
                            }
						}
					}
				});
                // Areas without a name or without children never add a root, so the per-root
                // progress may stop short of 100; this call completes it.
                ProgressChanged(100, null);
			}
			catch (Exception)
			{
            }
            // Parallel completion order is arbitrary, so the roots are put back in menu order
            // here.
            _dir1.Sort(CompareByCategoryIndex);
            this._Category.Add(_dir1.ToArray());
            // Export runs only when the setting is exactly the string "True".
            if (Search._setting["5Music", "Xml"].Equals("True"))
			{
				CategoryExportXml(Xml, string.Empty);
			}
            return true;
        }

        /// <summary>
        /// Compares the "index" values as integers, so "10" sorts after "9", which plain string
        /// comparison would not do.
        /// </summary>
        protected int CompareByCategoryIndex(SiteCategory x, SiteCategory y)
        {
            string _dir1 = x["index"];
            string _dir2 = y["index"];
            if (int.Parse(_dir1) >= int.Parse(_dir2))
                return 1;
            else
                return -1;
        }
		/// <summary>
		/// Returns every CD record found on all result pages of the category. Records are also
		/// pushed one at a time through ProgressChanged as they are found, and a page that fails to
		/// load only drops its own records.
		/// </summary>
		public override List<Record> Scrap(SiteCategory category)
		{
            List<Record> _list = new List<Record>();
			SiteCategory start = category;
			List<SiteCategory> pageList;
            this._GetResultNum(start, out pageList);

            // This also keeps MaxDegreeOfParallelism from being zero, which ParallelOptions
            // rejects.
            if (pageList.Count == 0) return _list;
            Parallel.ForEach(pageList, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, pageList.Count) }, page =>
            {
                string url0 = page["url"];
				try
				{
					// Page entries built from a form carry their request body in "post" and are
					// sent as POST, all others as GET.
					HtmlDocument document = (page.needPostRsq) ? htmldoc.Post4Html(ref url0, "", page["post"], "UTF-8") : htmldoc.Get(url0, "UTF-8", "");
                    if (document == null || document.DocumentNode == null) throw new Exception();
                    var node = document.DocumentNode.SelectSingleNode("//html[1]//body[1]");
					// CD links are recognised by the cdno query parameter in their href.
					var nodes = node.SelectNodes(@".//a[contains (@href, ""cdno="") ]");
                    if (nodes != null)
					{
                        foreach (var node2 in nodes)
						{
                            // Only anchors that wrap an image are taken; text-only anchors with a
                            // cdno href are skipped.
                            if (node2.SelectSingleNode("./img[@src]") != null)
							{
                                _5MusicRecord _record = new _5MusicRecord(this);
								// GetBrief reads the listing anchor first; RefreshDetails runs
								// only when that succeeds, and failed records are not returned.
								if(_record.GetBrief(node2))
                                {
                                    _record.RefreshDetails();
                                    // Workers share _list, so adds are locked; the 0 progress
                                    // value with a record reports an item, not a percentage.
                                    lock (_list) _list.Add(_record);
                                    ProgressChanged(0, _record);
                                }
							}
						}
					}
                }
				catch (Exception)
				{
				}
			});
			return _list;
		}
        /// <summary>
        /// Loads the detail page for the CD number in the first key and returns it as a one-item
        /// list.
        /// </summary>
        private List<Record> DoKeys(Condition cond)
        {
            string url1 = "http://www.5music.com.tw/CDList-C.asp?cdno=" + cond.Keys[0];
            _5MusicRecord _record = null;
            try
            {
                var document = htmldoc.Get(url1, "UTF-8", "");
                if (document == null || document.DocumentNode == null) throw new Exception();
                // The whole page is compared with the site's not-found text, so only a page made
                // up of exactly that text counts as a miss.
                if (!document.DocumentNode.OuterHtml.Equals("無此CD資料"))
                {
                    var node = document.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    _record = new _5MusicRecord(this);
                    if (_record.GetBrief(url1))
                    {
                        _record.RefreshDetails();
                        ProgressChanged(0, _record);
                    }
                }
            }
            catch (Exception)
            {
            }
            return new List<Record> { _record };
        }
        /// <summary>
        /// Looks up CDs by barcode through the site search form. sclass=5 selects barcode search.
        /// Every hit is loaded, reported through ProgressChanged and returned. If there is no hit
        /// or the request fails, the returned list is empty.
        /// </summary>
        private List<Record> DoJan(Condition cond)
        {
            string url1 = "http://www.5music.com.tw/search.asp";
            string value = string.Format("sb=&sclass=5&stxt={0}&x=27&y=6", cond.Keys[0]);
            _5MusicRecord _record = null;
            List<Record> _list = new List<Record>();
            try
            {
                var document = htmldoc.Post4Html(ref url1, Site, value, "UTF-8");
                if (document == null || document.DocumentNode == null) throw new Exception();
                // Hits are first looked for as links inside font tags; the plain td link layout
                // below is tried only when none are found.
                var node1 = document.DocumentNode.SelectNodes(".//td/font/a[@href]");
                if (node1 != null)
                {
                    foreach (var node in node1)
                    {
                        // The searched barcode is handed to each record.
                        _record = new _5MusicRecord(this, cond.Keys[0]);
                        if (_record.GetBrief(HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim())))
                        {
                            _record.RefreshDetails();
                            ProgressChanged(0, _record);
                            _list.Add(_record);
                        }
                    }
                }
                else
                {
                    var node2 = document.DocumentNode.SelectNodes(".//td/a[@href]");
                    if (node2 != null)
                    {
                        foreach (var node in node2)
                        {
                            _record = new _5MusicRecord(this, cond.Keys[0]);
                            if (_record.GetBrief(HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim())))
                            {
                                _record.RefreshDetails();
                                ProgressChanged(0, _record);
                                _list.Add(_record);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return _list;
        }
        /// <summary>
        /// CondKeys means the key is a CD number; every other status is treated as a barcode
        /// search.
        /// </summary>
        public override List<Record> Do(Condition cond)
		{
            if (cond.Status == CondStatus.CondKeys)
                return DoKeys(cond);
            else
                return DoJan(cond);
		}

		/// <summary>
		/// Produces the L3 page entries for a category page and returns true when at least the page
		/// itself was listed. An alphabet bar is expanded letter by letter; otherwise the pager is
		/// read, and a page without a pager becomes a single Page1 entry.
		/// </summary>
		private bool _GetResultNum(SiteCategory page, out List<SiteCategory> pageList)
		{
			bool b = false;
			pageList = new List<SiteCategory>();
			try
			{
				string url0 = page["url"];
				HtmlDocument html = (page.needPostRsq) ? htmldoc.Post4Html(ref url0, "", page["post"], "UTF-8") : htmldoc.Get(url0, "UTF-8", "");
                if (html == null || html.DocumentNode == null) throw new Exception();
                HtmlNode node1 = html.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // This image marks an alphabet bar, whose letter links sit in the cell right after
                // the image's cell.
                HtmlNode node2 = node1.SelectSingleNode(@".//td/img[@src = ""images/nmcut1.jpg""]");
				// Letter entries are named "Letter0", "Letter1" and so on, and the prefix check
				// keeps a letter page from expanding its own bar again.
				if (node2 != null && !((string)page["name"]).StartsWith("Letter"))
				{
					var nodes = node2.ParentNode.NextSibling.SelectNodes("./a[@href]");
					foreach (var node in nodes)
					{
						var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L3");
						SiteCategory["name"] = "Letter" + nodes.IndexOf(node).ToString();
						SiteCategory["url"] = Site + node.Attributes["href"].Value.Trim();
						List<SiteCategory> list2;
						// Each letter page is expanded recursively and its pages are added; true
						// is returned after all letters, whatever each one gave.
						if (_GetResultNum(SiteCategory, out list2))
						{
							pageList.AddRange(list2);
						}
					}
					return true;
				}
                // For form pages other than listartb.asp, the URL is split at "?" so _pageList can
                // send the query as a POST body: "x.asp?mut=A" gives url "x.asp" and prefix
                // "mut=A".
                bool isPost = page.needPostRsq && !url0.Contains("listartb.asp");
                b = _pageList(
                    html, 
                    out pageList, 
                    isPost ? url0.Substring(0, url0.IndexOf("?")) : "",
                    isPost ? url0.Substring(url0.IndexOf("?") + 1) : "");
                if (!b)
				{
					var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L3");
					SiteCategory["name"] = "Page1";
					SiteCategory["url"] = url0;
					// The original POST body is reused only when the fetch left the URL unchanged,
					// since the body belongs to that URL.
					if (url0.Equals(page["url"]))
					{
						SiteCategory["post"] = page["post"];
					}
					pageList.Add(SiteCategory);
					b = true;
				}
            }
			catch (Exception)
			{
			}
			return b;
		}

		/// <summary>
		/// Reads one section page and returns its L1 entries. They come from centred divs (image
		/// links, or the hot column image followed by link divs) and from block_menu4 links, which
		/// both get L2 children from _loadCategorySinger, and from block_menu5 links, which get
		/// none.
		/// </summary>
		private List<SiteCategory> _loadCategoryArea(HtmlNode area)
		{
			var list = new List<SiteCategory>();
            string url0 = HtmlDoc.Decode(Site + area.Attributes["href"].Value);
			try
			{
				var doc = htmldoc.Get(ref url0, Encoding, "");
                if (doc == null || doc.DocumentNode == null) throw new Exception();
                HtmlNode node0 = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // Holds the hot column image once found; menu links after it in the page are
                // excluded further down.
                HtmlNode node1 = null;
                if (node0.SelectNodes(@".//div[@align = ""center""]") != null)
                {
                    foreach (var node in node0.SelectNodes(@".//div[@align = ""center""]"))
                    {
                        HtmlNode node2 = node.SelectSingleNode("./a[@href]");
                        if (node2 != null && node2.SelectSingleNode("./img") != null)
                        {
                            try
                            {
                                HtmlNode node5 = node2.SelectSingleNode("./img");
                                var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L1");
                                // A mapped image src gives the name; otherwise the image's name
                                // attribute is decoded and used.
                                SiteCategory["name"] = _columnKey[node5.Attributes["src"].Value].Length > 0 ?
                                    _columnKey[node5.Attributes["src"].Value] : HtmlDoc.Decode(node5.Attributes["name"].Value).Trim();
                                SiteCategory["url"] = HtmlDoc.Decode(Site + node2.Attributes["href"].Value.Trim());
                                SiteCategory["src"] = HtmlDoc.Decode(Site + node5.Attributes["src"].Value);
                                // Entries named "menua01" and entries with an empty name are not
                                // added.
                                if (!SiteCategory["name"].Equals("menua01") && SiteCategory["name"].Length > 0)
                                {
                                    var list3 = _loadCategorySinger(SiteCategory["url"]);
                                    if (list3.Count > 0)
                                    {
                                        foreach (var SiteCategory2 in list3)
                                        {
                                            SiteCategory.AppendChild(SiteCategory2);
                                        }
                                    }
                                    list.Add(SiteCategory);
                                }
                                continue;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else
                        {
                            HtmlNode node3 = node.SelectSingleNode("./img[@src]");
                            if (node3 != null)
                            {
                                try
                                {
                                    var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L1");
                                    // Images mapped to an empty string, like unknown images, are
                                    // skipped.
                                    if (_columnKey[node3.Attributes["src"].Value].Length > 0 && node3 != null)
                                    {
                                        if (_columnKey.isHotColumn(node3.Attributes["src"].Value))
                                        {
                                            node1 = node3;
                                            SiteCategory["name"] = _columnKey[node3.Attributes["src"].Value];
                                            // After the hot column image, each following element
                                            // that is a div holding a link becomes an L2 entry;
                                            // the walk stops at the first element that is not.
                                            // Whitespace and other non-element nodes between them
                                            // are stepped over.
                                            node2 = node.NextSibling;
                                            while (node2.NodeType != HtmlNodeType.Element)
                                                node2 = node2.NextSibling;
                                            while (node2 != null && node2.Name == "div" && node2.SelectSingleNode("./a[@href]") != null)
                                            {
                                                SiteCategory SiteCategory3 = new SiteCategory(_CategoryNodeDoc, "L2");
                                                HtmlNode node4 = node2.SelectSingleNode("./a[@href]");
                                                SiteCategory3["name"] = HtmlDoc.Decode(node4.InnerText).Trim();
                                                SiteCategory3["url"] = HtmlDoc.Decode(Site + node4.Attributes["href"].Value.Trim());
                                                SiteCategory.AppendChild(SiteCategory3);
                                                node2 = node2.NextSibling;
                                                while (node2 != null && node2.NodeType != HtmlNodeType.Element)
                                                    node2 = node2.NextSibling;
                                            }
                                            // A hot column with no links after it is not added.
                                            if (SiteCategory.SubCategory.Count > 0)
                                                list.Add(SiteCategory);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                if (node0.SelectNodes(@".//div[@class = ""block_menu4""]/a") != null)
                {
                    foreach (var node in node0.SelectNodes(@".//div[@class = ""block_menu4""]/a"))
                    {
                        // Only links at or before the hot column image in the page stream are
                        // kept; with no hot column, all are kept.
                        if (node1 == null || node.StreamPosition <= node1.StreamPosition)
                        {
                            var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L1");
                            SiteCategory["name"] = HtmlDoc.Decode(node.InnerText).Trim();
                            SiteCategory["url"] = HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim());
                            // Links whose text contains the home page label are left out.
                            if (!SiteCategory["name"].Contains("首頁"))
                            {
                                var list2 = _loadCategorySinger(SiteCategory["url"]);
                                if (list2.Count > 0)
                                {
                                    foreach (var SiteCategory2 in list2)
                                    {
                                        SiteCategory.AppendChild(SiteCategory2);
                                    }
                                }
                                list.Add(SiteCategory);
                            }
                        }
                    }
                }
                if (node0.SelectNodes(@".//div[@class = ""block_menu5""]/a") != null)
                {
                    foreach (var node in node0.SelectNodes(@".//div[@class = ""block_menu5""]/a"))
                    {
                        if (node1 == null || node.StreamPosition <= node1.StreamPosition)
                        {
                            var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L1");
                            SiteCategory["name"] = HtmlDoc.Decode(node.InnerText).Trim();
                            SiteCategory["url"] = HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim());
                            // These links are added as L1 entries without fetching their pages.
                            if (!SiteCategory["name"].Contains("首頁")) list.Add(SiteCategory);
                        }
                    }
                }
			}
			catch (Exception)
			{
			}
			return list;
		}
		/// <summary>
		/// Returns the L2 entries listed on a section page. A page that has a pager is a result
		/// listing and yields none; otherwise the first layout found wins: listartb.asp forms, then
		/// links in font tags, then plain td links.
		/// </summary>
		private List<SiteCategory> _loadCategorySinger(string url)
		{
			var list = new List<SiteCategory>();
			try
			{
				var html = htmldoc.Get(ref url, Encoding, "");
                if (html == null || html.DocumentNode == null) throw new Exception();
                List<SiteCategory> list2;
				if (_pageList(html, out list2))
				{
					return list;
				}
				// Each form is followed by sibling td cells whose hidden inputs make up one POST
				// request per cell.
				var nodes = html.DocumentNode.SelectNodes(@".//form[@action = ""listartb.asp""]");
                if (nodes != null)
                {
                    foreach (var node2 in nodes)
                    {
                        HtmlNode node = node2.NextSibling;
                        while (node != null && node.NodeType != HtmlNodeType.Element) node = node.NextSibling;
                        while (node != null && node.Name == "td")
                        {
                            var inputs = node.SelectNodes("./input[@name and @value]");
                            var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L2");
                            string text = string.Empty;
                            foreach (var node3 in inputs)
                            {
                                // Builds "&name=value" pairs with encoded values; the "stxt" input
                                // also gives the entry its name. Inputs sb="" and stxt="AB" give
                                // "&sb=&stxt=AB", trimmed below to "sb=&stxt=AB".
                                text = text + "&" + node3.Attributes["name"].Value + "=" + HtmlDoc.Encode(node3.Attributes["value"].Value);
                                if (node3.Attributes["name"].Value.Equals("stxt"))
                                {
                                    SiteCategory["name"] = HtmlDoc.Decode(node3.Attributes["value"].Value).Trim();
                                }
                            }
                            // Only cells that supplied a non-empty name are kept.
                            if (SiteCategory["name"].Length > 0)
                            {
                                SiteCategory["url"] = HtmlDoc.Decode(Site + "listartb.asp");
                                SiteCategory["post"] = text.TrimStart('&');
                                list.Add(SiteCategory);
                            }
                            node = node.NextSibling;
                            while (node != null && node.NodeType != HtmlNodeType.Element) node = node.NextSibling;
                        }
                    }
                    return list;
                }
				var nodes0 = html.DocumentNode.SelectNodes(@".//td/font/a[@href]");
                if (nodes0 != null)
                {
                    foreach (var node in nodes0)
                    {
                        var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L2");
                        SiteCategory["name"] = HtmlDoc.Decode(node.InnerText).Trim();
                        // Links to single CDs are left out, so only list links become entries.
                        if (SiteCategory["name"].Length > 0 && !node.Attributes["href"].Value.Contains("cdno="))
                        {
                            SiteCategory["url"] = HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim());
                            list.Add(SiteCategory);
                        }
                    }
                    return list;
                }
				var nodes2 = html.DocumentNode.SelectNodes(@".//td/a[@href]");
                if (nodes2 != null)
                {
                    foreach (var node in nodes2)
                    {
                        var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L2");
                        SiteCategory["name"] = HtmlDoc.Decode(node.InnerText).Trim();
                        if (SiteCategory["name"].Length > 0 && !node.Attributes["href"].Value.Contains("cdno="))
                        {
                            SiteCategory["url"] = HtmlDoc.Decode(Site + node.Attributes["href"].Value.Trim());
                            list.Add(SiteCategory);
                        }
                    }
                }
			}
			catch (Exception)
			{
			}
			return list;
		}
		/// <summary>
		/// Reads the pager of a result page into L3 entries named "Page0", "Page1" and so on by
		/// position. Three layouts are tried in turn: a row containing the page label with bold
		/// links, a pages01 cell of links, and a btselchg select whose options become POST entries
		/// built from url and prefix. When none is present it returns false and an empty list.
		/// </summary>
		private bool _pageList(HtmlDocument html, out List<SiteCategory> list, string url = "", string prefix = "")
		{
			bool result = false;
			list = new List<SiteCategory>();
			try
			{
				HtmlNode node0 = html.DocumentNode.SelectSingleNode(@".//tr[contains(. , ""頁次"")]");
				result = node0 != null && node0.SelectNodes(@".//b/a[@href]") != null;
				if (result)
				{
					var nodes = node0.SelectNodes(@".//b/a[@href]");
					foreach (var node in nodes)
					{
						var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L3");
						SiteCategory["name"] = "Page" + nodes.IndexOf(node).ToString();
						// Pager hrefs are relative to the site root.
						SiteCategory["url"] = Site + node.Attributes["href"].Value.Trim();
						list.Add(SiteCategory);
					}
					return result;
				}
				HtmlNode node1 = html.DocumentNode.SelectSingleNode(@".//td[@class = ""pages01""]");
				result = node1 != null;
				if (result)
				{
					var nodes2 = node1.SelectNodes("./a[@href]");
					foreach (var node in nodes2)
					{
						var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L3");
						SiteCategory["name"] = "Page" + nodes2.IndexOf(node).ToString();
						SiteCategory["url"] = Site + node.Attributes["href"].Value.Trim();
						list.Add(SiteCategory);
					}
					return result;
				}

				HtmlNode node2 = html.DocumentNode.SelectSingleNode(@".//select[@name = ""btselchg""]");
				// The result is false before the select is read, so a page without one returns
				// false.
				result = node2 != null;
				var nodes3 = node2.SelectNodes("./option[@value]");
				foreach (var node in nodes3)
				{
					var SiteCategory = new SiteCategory(_CategoryNodeDoc, "L3");
					SiteCategory["name"] = "Page" + nodes3.IndexOf(node).ToString();
					SiteCategory["url"] = url;
					// Option value 3 with prefix "mut=A" gives the body "mut=A&btselchg=3&page=3";
					// an empty prefix leaves a leading "&".
					SiteCategory["post"] = prefix + "&btselchg=" + node.Attributes["value"].Value + "&page=" + node.Attributes["value"].Value;
					list.Add(SiteCategory);
				}
			}
			catch (Exception)
			{
			}
			return result;
		}
	}
    /// <summary>
    /// Lookup tables for the menu: display names by href or image src, sort positions by name, and
    /// the one hot column image.
    /// </summary>
    class _5MusicColumn
    {
        /// <summary>
        /// Returns the mapped name, or an empty string for an unknown key; callers test Length &gt;
        /// 0 instead of null.
        /// </summary>
        public string this[string key]
        {
            get
            {
                _keyColumn.ContainsKey(key);
                return !_keyColumn.ContainsKey(key) ? string.Empty : _keyColumn[key];
            }
        }
        /// <summary>
        /// Returns the fixed position of a top-level name; any other name gets 18, one past the
        /// last position.
        /// </summary>
        public int Index(string key)
        {
            _columnIndex.ContainsKey(key);
            return !_columnIndex.ContainsKey(key) ? _columnIndex.Keys.Count + 1 : _columnIndex[key];
        }
        /// <summary>
        /// Only this image src marks the hot column whose following divs are read as links.
        /// </summary>
        public bool isHotColumn(string key)
        {
            return key.Equals("images/music/mn3_8.jpg");
        }
        /// <summary>
        /// Positions of the top-level sections, 0 to 16. The keys match the names that the href
        /// entries of _keyColumn map to, so every known menu area gets a fixed place.
        /// </summary>
        private IDictionary<string, int> _columnIndex = new Dictionary<string, int>
        {
            { "華語", 0 },
            { "日語", 1 },
            { "韓語", 2 },
            { "西洋", 3 },
            { "爵士", 4 },
            { "台語", 5 },
            { "兒童音樂", 6 },
            { "周邊商品", 7 },
            { "影音舘", 8 },
            { "古典舘", 9 },
            { "發燒.跨界", 10 },
            { "世界音樂", 11 },
            { "心靈.宗教", 12 },
            { "演奏系列", 13 },
            { "圖書周邊", 14 },
            { "黑膠唱片", 15 },
            { "藍光BD", 16 }
        };
        /// <summary>
        /// Keys are top-level menu hrefs or sub-menu image srcs. Several images share one name, and
        /// images mapped to an empty string are treated like unknown ones.
        /// </summary>
        private IDictionary<string, string> _keyColumn = new Dictionary<string, string>
        {
            { "cdmuscd2.asp?mut=A", "華語" },
            { "cdmuscd.asp?mut=D", "古典舘" },
            { "cdmuscd11.asp?mut=F", "日語" },
            { "cdmuscd8.asp?mut=F", "發燒.跨界" },
            { "cdmuscd4.asp?mut=J", "韓語" },
            { "cdmus-c.asp?mut=WM", "世界音樂" },
            { "cdmuscd3.asp?mut=C", "西洋" },
            { "cdmuscdau.asp?mut=I", "心靈.宗教" },
            { "cdmuscd10j.asp?mut=D", "爵士" },
            { "cdmuscd9h.asp?mut=K", "演奏系列" },
            { "cdmus-c.asp?mut=C", "台語" },
            { "cdmus-c.asp?mut=R", "圖書周邊" },
            { "cdmus-c.asp?mut=L", "兒童音樂" },
            { "cdmus-c.asp?mut=LP", "黑膠唱片" },
            { "cdmuscd5.asp?mut=LP", "周邊商品" },
            { "cdmuscd7.asp?mut=B", "藍光BD" },
            { "cdmuscd6.asp?mut=A", "影音舘" },
            { "images/music/mn3_8.jpg", "熱門藝人" },
            { "images/music/mn1_3.jpg", "新貨上架" },
            { "images/music/mn1_5.jpg", "男藝人" },
            { "images/music/mn1_7.jpg", "女藝人" },
            { "images/music/mn1_9.jpg", "樂團/團體" },
            { "images/music/mn1_37.jpg", "相聲/表演藝術" },
            { "images/music/mn1_11.jpg", "電影/電視原聲帶" },
            { "images/music/mn1_15.jpg", "華語合輯" },
            { "images/music/mn1_17.jpg", "經典復刻" },
            { "images/music/mn1_19.jpg", "民歌經典" },
            { "images/music/mn1_21.jpg", "華語演唱會" },
            { "images/music/mn1_23.jpg", "華語音樂劇" },
            { "images/music/mn1_25.jpg", "粵語專輯" },
            { "images/music/mn1_27.jpg", "布袋戯" },
            { "images/music/mn1_29.jpg", "客家音樂" },
            { "images/music/mn1_31.jpg", "原住民音樂" },
            { "images/music/mn1_33.jpg", "少數民族音樂" },
            { "images/music/mn1_35.jpg", "華語DVD" },
            { "images/music/mn1_39.jpg", "XRCD/SACD/LP" },
            { "images/music/mn0_27.jpg", "藍光BD" },
            { "images/music/mn0_3.jpg", "新貨上架" },
            { "images/music/mn0_5.jpg", "歌劇" },
            { "images/music/mn0_7.jpg", "音樂劇" },
            { "images/music/mn0_9.jpg", "古典熱門作曲家" },
            { "images/music/mn0_11.jpg", "古典熱門指揮家" },
            { "images/music/mn0_13.jpg", "依曲式/樂器分類" },
            { "images/music/mn0_15.jpg", "依曲目分類" },
            { "images/music/mn0_17.jpg", "依指揮家分類" },
            { "images/music/mn0_19.jpg", "依藝人分類" },
            { "images/music/mn0_21.jpg", "來台演出藝人專區" },
            { "images/music/mn0_23.jpg", "XRCD/SACD/LP" },
            { "images/music/mn0_25.jpg", "古典DVD" },
            { "images/music/mn10_2.jpg", "男藝人" },
            { "images/music/mn10_4.jpg", "女藝人" },
            { "images/music/mn10_6.jpg", "樂團/團體" },
            { "images/music/mn10_8.jpg", "合輯" },
            { "images/music/mn10_10.jpg", "原聲帶" },
            { "images/music/mn10_12.jpg", "演唱會" },
            { "images/music/mn10_14.jpg", "日本演歌" },
            { "images/music/mn10_16.jpg", "日本DVD" },
            { "images/music/mn10_18.jpg", "明星周邊" },
            { "images/music/mn3_0.jpg", "" },
            { "images/music/mn3_11.jpg", "男藝人" },
            { "images/music/mn3_12.jpg", "女藝人" },
            { "images/music/mn3_13.jpg", "樂團/團體" },
            { "images/music/mn3_2.jpg", "合輯" },
            { "images/music/mn3_4.jpg", "韓劇OST" },
            { "images/music/mn3_10.jpg", "韓劇流行DVD" },
            { "images/music/mn2_0.jpg", "" },
            { "images/music/mn2_2.jpg", "新貨上架" },
            { "images/music/mn2_4.jpg", "依藝人字母排序" },
            { "images/music/mn2_6.jpg", "電影原聲帶/配樂" },
            { "images/music/mn2_8.jpg", "音樂劇" },
            { "images/music/mn2_10.jpg", "演唱會" },
            { "images/music/mn2_28.jpg", "法文歌曲" },
            { "images/music/mn2_30.jpg", "居爾特" },
            { "images/music/mn2_12.jpg", "舞曲" },
            { "images/music/mn2_14.jpg", "電音" },
            { "images/music/mn2_16.jpg", "沙發音樂" },
            { "images/music/mn2_18.jpg", "嘻發音樂" },
            { "images/music/mn2_20.jpg", "重金屬" },
            { "images/music/mn2_24.jpg", "西洋合輯" },
            { "images/music/mn2_26.jpg", "西洋DVD" },
            { "images/music/mn11_2.jpg", "童謠" },
            { "images/music/mn11_8.jpg", "幼教古典音樂" },
            { "images/music/mn11_16.jpg", "胎教音樂" }
        };
    }
}
