/*
 * Scrapes a Japanese shopping mall site: it builds a category tree from the site's genre pages,
 * splits keyword searches into subcategories, and pages through search results to turn each
 * listing into a RakutenJpRecord. LoadCategory reads genre images into L0 and L1 nodes,
 * _LoadGenreCategory adds L2 nodes, and _LoadSubCategory expands them one level further. Scrap
 * calls DoScrap, which uses getPageList to split a result set into price ranges small enough to
 * page through; DoScrapSub then fetches every page of each range. Work runs in Parallel loops that
 * fill shared lists, and progress callbacks scale a 0–100 share down by the number of sibling
 * items.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;

using MiroLix.Net;
using MiroLix.Diagnostics;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Rakuten
{
	public class RakutenJp : Rakuten
	{
		/// <summary>
		/// getPageList compares its page estimate against this cap and halves the price range
		/// whenever the estimate is larger.
		/// </summary>
		const int _MaxPage = 666;		//全価格帯で出力できる最大ページ
		/// <summary>
		/// Division fills {0} with the keywords after turning spaces into '+'.
		/// </summary>
		const string _Query = "http://search.rakuten.co.jp/search/mall?v=&s=&p=&min=&max=&g=&sitem={0}&st=&nitem=";
		/// <summary>
		/// Every Parallel loop in this class bounds its options with Math.Min against
		/// MaxDegreeOfParallelism, so the value 1 set here makes each loop handle one item at a
		/// time.
		/// </summary>
		public RakutenJp() : base()
		{
			Site = "http://www.rakuten.co.jp";
			Xml = "RakutenJp.xml";
			Area = Nation.Japan;
			_header = new List<string>() { "Featured Code", "Name", "URL" };
			// Most page fetches below decode with this encoding; the genre index in LoadCategory
			// is fetched as UTF-8 instead.
			Encoding = "euc-jp";
			MaxDegreeOfParallelism = 1;
		}
		
		/// <summary>
		/// A constructor using search
		/// </summary>
		/// <param name="search"></param>
		public RakutenJp(Search search) : this()
		{
			{
				// Main categories become one entry of _Category and sub categories the next, so
				// the order of the two Add calls fixes their positions.
				List<SiteCategory> list = new List<SiteCategory>();
				foreach (SiteCategory category in search.MainCategories)
				{
					list.Add(category);
				}
				_Category.Add(list.ToArray());
			}
			{
				List<SiteCategory> list = new List<SiteCategory>();
				foreach (SiteCategory category in search.SubCategories)
				{
					list.Add(category);
				}
				_Category.Add(list.ToArray());
			}
		}
		
		/// <summary>
		/// Browse Category
		/// </summary>
		/// <returns></returns>
		public override bool LoadCategory()
		{
			NewRequst();	//httpリクエストを新規に作成する
			
			//	カテゴリーメニューの取得の取得
			List<SiteCategory> categories = new List<SiteCategory>();
			try
			{
				// Any failure from here on jumps to the catch, and the categories gathered so far,
				// possibly none, are still sorted and added.
				HtmlDocument document = htmldoc.Get("http://event.rakuten.co.jp/genre/", "UTF-8");
				if (document == null || document.DocumentNode == null)
					throw new Exception();
				
				HtmlNode tableNode = document.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				double percentage = 0;
				
				// Each table cell holding a div image with a non-empty alt is one top-level genre,
				// and that alt text becomes the L0 name.
				var _divImgs = tableNode.SelectNodes(".//div/img[@alt != \"\"]").Where(i => i.ParentNode.ParentNode.Name.Equals("td"));
				foreach (var divImg in _divImgs)
				{
					var td = divImg.ParentNode.ParentNode as HtmlNode;
					SiteCategory _cat1 = new SiteCategory(_CategoryNodeDoc, "L0");
					_cat1["name"] = divImg.Attributes["alt"].Value;

					// A cell with no linked images is kept as an L0 node without children.
					var _aImgs = td.SelectNodes(".//a/img[@alt != \"\"]");
					if (_aImgs == null || _aImgs.Count == 0)
					{
						categories.Add(_cat1);
						continue;
					}
					Parallel.ForEach(_aImgs, new ParallelOptions { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, _aImgs.Count) }, _img =>
					{
						
						// An L1 node takes its name from the linked image's alt and its url from
						// the decoded href of the enclosing anchor.
						SiteCategory _cat2 = new SiteCategory(_CategoryNodeDoc, "L1");
						_cat2["name"] = _img.Attributes["alt"].Value;
						_cat2["url"] = HtmlDoc.Decode(_img.ParentNode.Attributes["href"].Value);
						
						//子要素を取得
						_LoadGenreCategory(_cat2, delta =>
						{
							lock (_myLock)
							{
								// Each L1 child reports deltas that add up toward 100, divided by
								// the link count in its cell and by the cell count; with 4 cells
								// and 5 links, a delta of 100 adds 100/5/4 = 5. The lock keeps the
								// running total consistent across parallel callbacks.
								percentage += (delta / _aImgs.Count) / _divImgs.Count();
								ProgressChanged(percentage, null);
							}
						});
						_cat1.AppendChild(_cat2);
					});

					categories.Add(_cat1);
				}

			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			
			// Sorted by name, then appended to _Category after any levels the constructor added.
			categories.Sort(CompareByCategoryName);
			_Category.Add(categories.ToArray());
			
			//一時ファイルに保存
			if (Search._setting["rakutenJp", "Xml"].Equals("True"))
				CategoryExportXml(Xml);
			
			return true;
		}

		/// <summary>
		/// Loads the L2 children of an L1 node from the page's side menu and expands each of them
		/// one level further. It returns the children sorted by name. When the menu or its items
		/// are missing, it reports 100 and returns an empty list.
		/// </summary>
		IEnumerable<SiteCategory> _LoadGenreCategory(SiteCategory category, Action<double> report = null)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			string url;
			try
			{
				//Request category
				url = category["url"];
				HtmlDocument document = htmldoc.GetAutoEncodingOff(url, Encoding);
				if (document == null || document.DocumentNode == null)
					throw new Exception();
				
				var _tableNode = document.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectSingleNode(".//div[@class = \"riCmnSideBgIn\"]");
				if (_tableNode == null)
				{
					if (report != null) report(100);
					return _list;
				}
				IEnumerable<HtmlNode> _lis = _tableNode.SelectNodes(".//li[contains(@class, \"riFtBd\")]");
				if (_lis == null)
				{
					Debug.WriteLine(url, "DebugUrl");

					if (report != null) report(100);
					return _list;
				}
				// Also gathers the riFtBd-class direct children of the first match's grandparent;
				// Union merges them with the first set, so a node found both ways appears once.
				var _lisSelf = _lis.First().ParentNode.ParentNode.SelectNodes("./*[contains(@class, \"riFtBd\")]");
				if (_lisSelf != null) _lis = _lis.Union(_lisSelf.Cast<HtmlNode>());

				Parallel.ForEach(_lis, new ParallelOptions { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, _lis.Count()) }, li =>
				{
					HtmlNode a = li.SelectSingleNode("./a[@href]");
					if (a != null)
					{
						SiteCategory _cat = new SiteCategory(_CategoryNodeDoc, "L2");
						string _name = HtmlDoc.Decode(a.InnerText);
						_cat["url"] = HtmlDoc.Decode(a.Attributes["href"].Value);

						//胴体人形等を取り除く
						Regex regex = new Regex(@"\([^\)]*\)");
						// Only the first half-width parenthesized group is matched, and Replace
						// removes every copy of that text: "Toys (Dolls)" becomes "Toys ".
						Match m = regex.Match(_name);
						if (m.Success)
							_name = _name.Replace(m.Value, "");
						_cat["name"] = _name;

						// Level 3 with max 4 passes the guard in _LoadSubCategory (3 + 1 ≤ 4), so
						// exactly one level of L3 children is loaded; each delta is divided by the
						// number of L2 items.
						_LoadSubCategory(_cat, 3, 4, delta => report(delta / _lis.Count()));

						_list.Add(_cat);
						category.AppendChild(_cat);
					}
				});

			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			_list.Sort(CompareByCategoryName);
			return _list;
		}
		
		/// <summary>
		/// Adds one level of children, named "L" + level, to a category by reading the first
		/// arrow-list ul on its page that has a "down" or "down bold" item. The children are
		/// appended to the category and also returned, sorted by name.
		/// </summary>
		IEnumerable<SiteCategory> _LoadSubCategory(SiteCategory category, int level = 0, int max = 1, Action<double> report = null)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			// With level 3 and max 4 the page is loaded; with level 4 and max 4 an empty list
			// comes back without a request.
			if (level + 1 > max)
				return _list;

			try
			{
				//Request category
				string url = category["url"];
				HtmlDocument document = htmldoc.Get(ref url, Encoding);
				if (document == null || document.DocumentNode == null)
					throw new Exception();
				
				//参照するソースによってひとつ後ろにずれる
				var node_uls = document.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//ul[contains(@class, \"rsrAsideArrowLi\")]");
				if (node_uls == null || node_uls.Count() == 0)
				{
					if (report != null) report(100);
					return _list;
				}

				foreach (var node in node_uls)
				{
					HtmlNode liNode = null;
					// A "down" item is preferred, and "down bold" is the fallback.
					if (node.SelectSingleNode(".//li[@class = \"down\"]") == null)
						liNode = node.SelectSingleNode(".//li[@class = \"down bold\"]");
					else
						liNode = node.SelectSingleNode(".//li[@class = \"down\"]");

					if (liNode != null)
					{
						IEnumerable<HtmlNode> _lis = null;
						// When the ul's class is exactly rsrAsideArrowLi, the children sit in the
						// next element sibling after liNode, with text nodes skipped; otherwise
						// they are nested inside liNode. In both cases only li elements with a
						// direct anchor href count.
						if (node.Attributes["class"].Value.Equals("rsrAsideArrowLi"))
						{
							//これは、liNodeのひとつ下のノード
							HtmlNode _liNode = liNode.NextSibling;
							while (_liNode.NodeType != HtmlNodeType.Element)
							{
								_liNode = _liNode.NextSibling;
							}
							if (_liNode.SelectNodes(".//li") != null)
								_lis = _liNode.SelectNodes(".//li").Where(l => l.SelectSingleNode("./a[@href]") != null);
						}
						else if (liNode.SelectNodes(".//li") != null)
						{
							_lis = liNode.SelectNodes(".//li").Where(l => l.SelectSingleNode("./a[@href]") != null);
						}
						// This break stops the scan at the first marked list with no children, and
						// the break after the loop stops it after the first list that has
						// children, so at most one list is used.
						if (_lis == null || _lis.Count() <= 0) break;

						Parallel.ForEach(_lis, new ParallelOptions { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, _lis.Count()) }, li =>
						{
							try
							{
								HtmlNode a = li.SelectSingleNode("./a");
								SiteCategory _cat = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
								string _name = HtmlDoc.Decode(a.InnerText);
								_cat["url"] = HtmlDoc.Decode(a.Attributes["href"].Value);

								//Count
								Regex regex = new Regex(@"（[0-9,]*）");
								Match m = regex.Match(_name);
								if (m.Success)
								{
									_cat["count"] = m.Value.Replace("（", "").Replace("）", "").Replace(",", "");
									_name = _name.Replace(m.Value, "");
								}
								else
								{
									//(⇒)は、カウントが存在しないが、下位については存在する。
									_name = _name.Replace("（⇒）", "");
								}

								_name = _name.Trim();
								_cat["name"] = _name;

								_list.Add(_cat);
								category.AppendChild(_cat);
								// Each of the n children adds 100/n, so a full level adds 100 in
								// total.
								if (report != null) report(100d / _lis.Count());
							}
							catch (Exception e)
							{
								Debug.WriteLine(e.ToString());
							}
						});
						break;
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}

			// Null entries are removed before sorting.
			for (int ii = 0; ii < _list.Count; )
			{
				if (_list[ii] == null)
					_list.RemoveAt(ii);
				else
					ii++;
			}

			_list.Sort(CompareByCategoryName);
			return _list;
		}

		/// <summary>
		/// Division uses this overload to load categories from a search URL. It reads the direct li
		/// children of the first arrow-list ul and fills each child through the SiteCategory
		/// overload at level + 1. The result is a SiteCategories collection rather than children
		/// appended to a parent.
		/// </summary>
		SiteCategories _LoadSubCategory(string url, int level = 0, int max = 1, Action<double> report = null)
		{
			SiteCategories _list = new SiteCategories();
			if (level + 1 > max)
				return _list;

			try
			{
				//Request category
				HtmlDocument document = htmldoc.Get(ref url, Encoding);
				if (document == null || document.DocumentNode == null)
					throw new Exception();

				//参照するソースによってひとつ後ろにずれる
				var node_uls = document.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//ul[contains(@class, \"rsrAsideArrowLi\")]");
				if (node_uls == null || node_uls.Count() == 0)
				{
					if (report != null) report(100);
					return _list;
				}

				foreach (var node in node_uls)
				{
					// Only the first ul is used; the breaks here and after the Parallel loop both
					// end the foreach.
					var _lis = node.SelectNodes("./li").Cast<HtmlNode>();
					if (_lis == null || _lis.Count() <= 0) break;

					Parallel.ForEach(_lis, new ParallelOptions { MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, _lis.Count()) }, li =>
					{
						try
						{
							HtmlNode a = li.SelectSingleNode("./a");
							if (a != null)
							{
								SiteCategory _cat = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
								string _name = HtmlDoc.Decode(a.InnerText);
								_cat["url"] = HtmlDoc.Decode(a.Attributes["href"].Value);

								//Count
								Regex regex = new Regex(@"（[0-9,]*）");
								Match m = regex.Match(_name);
								if (m.Success)
								{
									_cat["count"] = m.Value.Replace("（", "").Replace("）", "").Replace(",", "");
									_name = _name.Replace(m.Value, "");
								}
								else
								{
									//(⇒)は、カウントが存在しないが、下位については存在する。
									_name = _name.Replace("（⇒）", "");
								}

								_name = _name.Trim();
								_cat["name"] = _name;

								//Get childrens
								foreach (SiteCategory _cat_child in _LoadSubCategory(_cat, level + 1, max))
								{
									_cat.AppendChild(_cat_child);
								}

								_list.Add(_cat);
								if (report != null) report(100d / _lis.Count());
							}
						}
						catch (Exception e)
						{
							Debug.WriteLine(e.ToString());
						}
					});
					break;
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			_list.Sort(CompareByCategoryName);
			return _list;
		}

		#region Get_Condition
		public override List<Record> Do(Condition cond)
		{
			return base.Do(cond);
		}
		/// <summary>
		/// "red bag" becomes sitem=red+bag. With max 2, level 0 is read here and level 1 children
		/// are added through the other overload (1 + 1 ≤ 2); a level 2 call would return empty.
		/// </summary>
		public override SiteCategories Division(string keywords, Action<double> report)
		{
			string _keyword = keywords.Replace(" ", "+");
			string _url = string.Format(_Query, _keyword);

			return _LoadSubCategory(_url, 0, 2, report);
		}

		/// <summary>
		/// Returns the total hit count and gives the per-page count through numberPerPage. It also
		/// sets url to the href of the first link whose text matches the next-N pattern. Any
		/// failure returns the values gathered so far, starting from 0.
		/// </summary>
		int GetPageResultNum(ref string url, out int numberPerPage)
		{
			int maxnum = 0;
			numberPerPage = 0;
			try
			{
				//Get page
				HtmlDocument doc = htmldoc.Get(ref url, Encoding);
				if (doc == null || doc.DocumentNode == null)
					throw new Exception();

				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				HtmlNode _node = body.SelectSingleNode(".//div[@class = \"rsrDispTxtBoxRight\"]");
				if (_node != null)
				{
					Regex reg = new Regex("[0-9,]*件");
					MatchCollection matches = reg.Matches(HtmlDoc.Decode(_node.InnerText).Replace("\n", ""));
					// The box must show exactly three "N件" numbers: first item, last item and
					// total. For 1件, 45件 and 12,345件, maxnum is 12345 and numberPerPage is 45 − 1
					// + 1 = 45.
					if (matches.Count == 3)
					{
						int.TryParse(matches[2].Value.Replace("件", "").Replace(",", ""), out maxnum);

						int x, y;
						if (int.TryParse(matches[0].Value.Replace("件", "").Replace(",", ""), out x) &&
						    int.TryParse(matches[1].Value.Replace("件", "").Replace(",", ""), out y))
						{
							numberPerPage = y - x + 1;
						}
					}

				}

				//Get next page link from element list
				HtmlNodeCollection _nodes = body.SelectNodes(".//a[@href]");
				if (_nodes != null && _nodes.Count > 0)
				{
					// First throws when no link matches; the catch then returns the count already
					// parsed and leaves url unchanged.
					HtmlNode nextpage = _nodes.First
						(
							i =>
							{
								Regex reg = new Regex("次の[0-9]*件");
								return reg.Match(i.InnerText).Success;
							}
						);
					if (nextpage != null)
						url = nextpage.Attributes["href"].Value;
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return maxnum;
		}

		List<SiteCategory> getPageList(string url, int min, int max)
		{
			List<SiteCategory> _pageList = new List<SiteCategory>();
			string _url;
			int _countPerPage;

			_url = string.Format("{0}&min={1}&max={2}", url, min, max);
			// After this call _url holds the next-page link, and DoScrapSub later rewrites its
			// page parameter for each page number.
			int _Count = GetPageResultNum(ref _url, out _countPerPage);
			// Page estimate: with 1,000 results at 30 per page this gives 1000/30+1 = 34, one more
			// than needed when the count divides evenly. GetPageResultNum leaves numberPerPage at
			// 0 when the result text does not show exactly three counts, and the estimate is then
			// taken as one page.
			int _pages = _countPerPage > 0 ? _Count / _countPerPage + 1 : 1;
			// Ranges wider than 100 are split at the midpoint, upper half first, and the midpoint
			// falls in both halves: 0–10,000,000 becomes 5,000,000–10,000,000 and 0–5,000,000.
			if (_pages > _MaxPage && Math.Abs(min - max) > 100)
			{
				_pageList.AddRange(getPageList(url, (min + max) / 2, max));
				_pageList.AddRange(getPageList(url, min, (min + max) / 2));
			}
			else
			{
				Debug.WriteLine(_url, string.Format("Price {0}-{1} = {2}", min, max, _Count));

				// A range that fits becomes an L0 node holding url, count and countPerPage as
				// strings, which DoScrap parses back with int.Parse.
				SiteCategory _cat = new SiteCategory(_CategoryNodeDoc, "L0");
				_cat["url"] = _url;
				_cat["count"] = _Count.ToString();
				_cat["countPerPage"] = _countPerPage.ToString();
				_pageList.Add(_cat);
			}

			return _pageList;
		}

		/// <summary>
		/// If the unfiltered result fits within _MaxPage pages it becomes a single node; otherwise
		/// price splitting starts from 0–10,000,000, using the url as GetPageResultNum rewrote it.
		/// </summary>
		List<SiteCategory> getPageList(string url)
		{
			List<SiteCategory> _pageList = new List<SiteCategory>();
			int _countPerPage;

			int _Count = GetPageResultNum(ref url, out _countPerPage);
			int _pages = _countPerPage > 0 ? _Count / _countPerPage + 1 : 1;
			if (_pages > _MaxPage)
			{
				int _max = 10000000;
				_pageList.AddRange(getPageList(url, _max / 2, _max));
				_pageList.AddRange(getPageList(url, 0, _max / 2));
			}
			else
			{
				SiteCategory _cat = new SiteCategory(_CategoryNodeDoc, "L0");
				_cat["url"] = HtmlDoc.Decode(url);
				_cat["count"] = _Count.ToString();
				_cat["countPerPage"] = _countPerPage.ToString();
				_pageList.Add(_cat);
			}
			return _pageList;
		}

		/// <summary>
		/// Scrapes every listing under one URL. The result set is split into page-sized price
		/// ranges, and each range is handed to DoScrapSub with its page count.
		/// </summary>
		List<Record> DoScrap(string url, string category = "")
		{
			List<Record> _list = new List<Record>();
			List<SiteCategory> _pageList = getPageList(url);

			Parallel.ForEach(
				_pageList,
				new ParallelOptions { MaxDegreeOfParallelism = Math.Min(_pageList.Count(), MaxDegreeOfParallelism) },
				(_cat, state) =>
				{
					int _Count = int.Parse(_cat["count"]);
					int _countPerPage = int.Parse(_cat["countPerPage"]);
					string _url = _cat["url"];

					// Page count is 1 + count / perPage: 100 hits at 30 per page gives 4 pages,
					// and a per-page count of 0 gives 1.
					_list.AddRange(DoScrapSub(_url, 1 + (_countPerPage > 0 ? _Count / _countPerPage : 0), category));
					GC.Collect();
					// The stop request is checked after each range finishes, and state.Stop keeps
					// new ranges from starting.
					if(IsStopRequested && !state.IsStopped)
						state.Stop();
				});

			return _list;
		}
		/// <summary>
		/// Finds how the URL marks its page number, then fetches pages 1 through pages by rewriting
		/// that mark. If no known form is found, an empty list is returned.
		/// </summary>
		List<Record> DoScrapSub(string url, int pages, string category = "")
		{
			List<Record> _list = new List<Record>();

			string pageTag = "";
			string pageFormat = "";
			// Forms are tried in order: "/p=N" or "&p=N", then a "/?" query with "&page=2"
			// appended, then "/p.N" or "-p.N". For ".../mall?sitem=x&p=2", pageTag is "&p=2" and
			// page 5 becomes "&p=5".
			Regex reg = new Regex("[\\/&]p=[1-9]");
			Match m = reg.Match(url);
			if (m.Success)
			{
				pageTag = m.Value;
				if (m.Value.StartsWith("/"))
					pageFormat = "/p={0}";
				else
					pageFormat = "&p={0}";
			}
			else if (url.Contains("/?"))
			{
				pageTag = "&page=2";
				url += pageTag;
				pageFormat = "&page={0}";
			}
			else
			{
				reg = new Regex("[\\/-]p\\.[1-9]");
				Match n = reg.Match(url);
				if (n.Success)
				{
					pageTag = n.Value;
					if (n.Value.StartsWith("/"))
						pageFormat = "/p.{0}";
					else
						pageFormat = "-p.{0}";
				}
				else
					return _list;
			}

			//無Parallelにすると遅い)
			Parallel.For<List<Record>>(1, pages + 1, new ParallelOptions { MaxDegreeOfParallelism = Math.Min(pages, MaxDegreeOfParallelism) },
				() => { return new List<Record>(); },
				(page, loop, t) =>
				{
					// Replace rewrites every occurrence of the page tag in the URL.
					string _url = url.Replace(pageTag, string.Format(pageFormat, page));
					
					try
					{
						Debug.WriteLine(_url);
						HtmlDocument document = htmldoc.Get(ref _url, Encoding);
						if (document == null || document.DocumentNode == null)
							throw new Exception();

						HtmlNode _nodeBody = document.DocumentNode.SelectSingleNode("//html[1]//body[1]");

						#region Asearch 一覧
						// The first layout returns straight after its blocks are read; the
						// proSearchList layout with inner proListItemCnt blocks is only tried when
						// the first is absent. A record is kept only when GetBrief and
						// RefreshDetails both succeed and the loop has not stopped.
						HtmlNodeCollection _nodeList1 = _nodeBody.SelectNodes(".//div[starts-with(@class , \"rsrSResultSect clfx\")]");
						if (_nodeList1 != null && _nodeList1.Count > 0)
						{
							foreach (HtmlNode combody in _nodeList1)
							{
								RakutenJpRecord _sd = new RakutenJpRecord(this, category);
								if (_sd.GetBrief(combody))
								{
									if (_sd.RefreshDetails())
									{
										if (!loop.IsStopped)
										{
											t.Add(_sd);
											ProgressChanged(new SearchEventArgs { Product = _sd });
										}
									}
								}
							}
							return t;
						}
						#endregion Asearch 一覧

						#region Dsearch 一覧
						HtmlNodeCollection _nodeList2 = _nodeBody.SelectNodes(".//div[@class = \"proSearchList\"]");
						if (_nodeList2 != null && _nodeList2.Count > 0)
						{
							foreach (HtmlNode combody in _nodeList2)
							{
								HtmlNode combodyRe = combody.SelectSingleNode(".//div[@class = \"proListItemCnt\"]");
								if (combodyRe != null)
								{
									RakutenJpRecord _sd = new RakutenJpRecord(this, category);
									if (_sd.GetBrief(combodyRe) && _sd.RefreshDetails())
									{
										if (!loop.IsStopped)
										{
											t.Add(_sd);
											ProgressChanged(new SearchEventArgs { Product = _sd });
										}
									}
									else
										Debug.WriteLine(_sd.Uri, "[Debug]");
								}
							}
						}
						#endregion Dsearch 一覧
					}
					catch (Exception e)
					{
						Debug.WriteLine(_url);
						Debug.WriteLine(e.ToString());
					}
					
					return t;
				},
				(x) =>
				{
					// Each worker's local list is merged into the result under _myLock.
					lock (_myLock) { _list.AddRange(x); }
				}
			);

			return _list;
		}
		#endregion Get_Condition

		/// <summary>
		/// DoScraping
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		public override List<Record> Scrap(SiteCategory category)
		{
			// The category's name is handed to each record as its category.
			List<Record> _list =  DoScrap(category["url"], category["name"]);

			return _list;
		}
	}
}
