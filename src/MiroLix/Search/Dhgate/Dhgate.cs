/*
 * Scrapes a wholesale site's category tree and product listings, extending the shared Search base.
 * LoadCategory and Division fetch pages, read category links with XPath, and build SiteCategory
 * trees, filling deeper levels through _LoadSubCategory in parallel workers. Scrap first flattens
 * a category into leaf listings with ScrapSubGetList. Each leaf must have a result count that fits
 * the site's page limit; a leaf that does not fit is split into sub-categories or into price bands
 * by MakePriceSubCategory. SubScrap then fetches every listing page in parallel and turns each
 * product tile into a DhgateRecord. Shared lists and progress totals are guarded by the inherited
 * _myLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiroLix.Search.HtmlParser;
using MiroLix.Net;
using MiroLix.Diagnostics;
using System.Threading.Tasks;

namespace MiroLix.Search.Dhgate
{
	//Search engin
	public class Dhgate : Search
	{
		/// <summary>
		/// This is the page cap: GetResultNum starts maxPage at this value, and SubScrap never
		/// fetches more pages than this for one category.
		/// </summary>
		static private int MaxPage = 100;

		/// <summary>
		/// Site is prepended to the relative hrefs found on category pages. Xml names the export
		/// file and is also the settings key checked after loading.
		/// </summary>
		public Dhgate(Nation nation = Nation.Global)
		{
			Area = nation;
			Xml = "dhgate.com.xml";
			Site = "http://www.dhgate.com";
		}

		#region Implement ISearch interface
		/// <summary>
		/// Any fetch or parse failure is only logged, so the method still sorts, stores and may
		/// export what it has. It returns false only when no top-level category was built.
		/// </summary>
		public override bool LoadCategory()
		{
			List<SiteCategory> Cateogies = new List<SiteCategory>();
			HtmlDocument categorydoc = htmldoc.Get(Site + "/all-categories/index.html", "UTF-8");

			double total = 0;

			try
			{
				// Throwing here jumps to the catch and leaves Cateogies empty, which makes the
				// method return false.
				if (categorydoc == null || categorydoc.DocumentNode == null) { throw new Exception(); }

				//全分類

				HtmlNode body = categorydoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				//左側カテゴリー切替イベント//Rightidとは連動します
				HtmlNodeCollection _lefts = body.SelectNodes(".//div[@id = \"left\"]//a[@href]");

				//右側サブカテゴリー
				HtmlNodeCollection _rights = body.SelectNodes(".//div[@id = \"seo\"]//dl/dt");

				//ボディ作成
				if (_lefts != null && _rights != null && _lefts.Count == _rights.Count)
				{
					// The left links and right headings are paired by index, and only when both
					// lists have the same length. A pair whose heading text differs from the link
					// text is skipped.
					foreach (HtmlNode left in _lefts)
					{
						if (_rights[_lefts.IndexOf(left)].InnerText.Trim().Equals(left.InnerText))
						{
							//カテゴリーの結果
							SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
							category["name"] = HtmlDoc.Decode(left.InnerText).Trim();
							category["url"] = Site + HtmlDoc.Decode(left.Attributes["href"].Value);
							category.Level = 0;
							//カテゴリー結果：サブカテゴリー
							HtmlNodeCollection _rightSub = _rights[_lefts.IndexOf(left)].ParentNode.SelectNodes("./dd/a[@href]");

							if (_rightSub != null)
							{
								// Each subcategory is handled on its own worker, which fetches its
								// own page for third-level entries. The worker count is the
								// smaller of the subcategory count and the inherited limit.
								var loopResult = Parallel.ForEach(_rightSub, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(_rightSub.Count, MaxDegreeOfParallelism) },
									(sub, state) =>
									{
										SiteCategory sub_category = new SiteCategory(_CategoryNodeDoc, "L1");
										sub_category["name"] = HtmlDoc.Decode(sub.InnerText).Trim();
										sub_category["url"] = Site + HtmlDoc.Decode(sub.Attributes["href"].Value);
										sub_category.Level = 1;

										//素材を得る
										foreach (SiteCategory wk in _LoadSubCategory(sub_category.Link, sub_category["name"], 2))
										{
											sub_category.AppendChild(wk);
										}
										// The lock serialises appends to the shared parent and the
										// running total, so the order of children follows
										// completion order. With 4 top categories of 5
										// subcategories each, every finished subcategory adds
										// 100/4/5 = 5, and the total reaches 100 at the end.
										lock (_myLock)
										{
											category.AppendChild(sub_category);

											total += ((100.0 / (double)_lefts.Count) / (double)_rightSub.Count);
											ProgressChanged(total);
										}
									});
							}
							Cateogies.Add(category);
						}
					}
				}
				else
				{
					Debug.WriteLine(string.Format("left!=right"));
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}

			// Sorting happens once, after all parallel workers for every top category have
			// finished.
			Cateogies.Sort(new Comparison<SiteCategory>(this.CompareByCategoryName));
			_Category.Add(Cateogies.ToArray());
			if (_setting[Xml, "Xml"].Equals("True")) { CategoryExportXml(Xml); }
			if (Cateogies.Count == 0) { return false; }

			return true;
		}

		/// <summary>
		/// カテゴリー：サブカテゴリー取得
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="title">親カテゴリーテキスト</param>
		/// <param name="level">階層</param>
		/// <returns>SCategories</returns>
		private SiteCategories _LoadSubCategory(string url, string title, int level)
		{
			// Entries are read only when the page's highlighted "current" entry has the same
			// decoded text as title. Otherwise the list comes back empty. An exception partway
			// through returns whatever was added before it.
			SiteCategories subCategies = new SiteCategories();
			NewRequst();
			HtmlDocument _doc = htmldoc.Get(url, "UTF-8");

			try
			{
				if (_doc == null || _doc.DocumentNode == null) { throw new Exception(); }
				HtmlNode body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				HtmlNode selected = body.SelectSingleNode(".//dl/dd[@class = \"current\"]/b");
				if (selected != null
					&& HtmlDoc.Decode(selected.InnerText).Equals(title))
				{
					// Every dd sibling after the highlighted entry becomes a child at the given
					// level, named "L" plus the level number.
					foreach (HtmlNode node in selected.NextSiblingsWithName("dd"))
					{
						HtmlNode link = node.SelectSingleNode("./a[@href]");
						SiteCategory subCategory = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
						string category_text = HtmlDoc.Decode(node.InnerText.Trim());
						//商品数
						subCategory["count"] = GetCategoryCount(ref category_text, @"\([0-9,\.]*\)");

						subCategory["name"] = category_text.Trim();
						subCategory["url"] = HtmlDoc.Decode(link.Attributes["href"].Value);
						subCategory.Level = level;
						subCategies.Add(subCategory);
					}
				}
				else
				{
					Debug.WriteLine(".//dl/dd[@class = \"current\"]");
				}
			}
			catch (Exception error)
			{
				Debug.WriteLine(error.ToString());
			}
			return subCategies;
		}

		//看板表示なし
		private int GetResultNum(HtmlNode body, out int numberPerPage, out int maxPage, out string option)
		{
			// When no result count can be read, the method returns 0 at once and leaves
			// numberPerPage at 0. GetPageResultNum uses that 0 as its signal to retry.
			int Result = 0;
			numberPerPage = 0;
			maxPage = MaxPage;
			option = string.Empty;

			HtmlNode result_node = body.SelectSingleNode(".//div[@class = \"searchresult\"]//span[@class = \"num\"]");

			if (result_node != null)
			{
				string tmp = result_node.InnerText;
				int.TryParse(GetCategoryCount(ref tmp, @"[0-9,\.]*"), out Result);
			}

			if (Result == 0) { return Result; }

			HtmlNode node_category_num = body.SelectSingleNode(".//div[@class = \"perpage\"]");
			HtmlNodeCollection nodes_search_result;
			
			// The per-page count comes from the last element of the per-page selector. If that is
			// missing or not a number, the method counts gallery tiles instead, and uses 25 when
			// there are none.
			if (node_category_num == null || !int.TryParse(node_category_num.LastChildElement.InnerText, out numberPerPage))
			{
				nodes_search_result = body.SelectNodes(".//div[@id = \"proGallery\"]/div");
				numberPerPage = nodes_search_result != null ? nodes_search_result.Count : 25;
			}

			// With 850 results at 25 per page, 850/25+1 gives 35 pages, under the cap of 100. With
			// 5000 results the same sum gives 201, so the cap of 100 is used.
			if (Result == numberPerPage) { maxPage = 1; }
			else { maxPage = maxPage < ((Result / numberPerPage) + 1) ? maxPage : ((Result / numberPerPage) + 1); }

			HtmlNode node_maxpage = body.SelectSingleNode(".//div[@class =\"page\"]/*[@class = \"pagelist\"]/a[@href]");
			if (node_maxpage != null)
			{
				// This reads the leftpars token from the first pager link. For an href containing
				// "leftpars=abc1=", the option becomes "abc1=", so the trailing '=' is kept.
				Regex reg = new Regex(@"leftpars=[0-9a-zA-Z]*=");

				Match match = reg.Match(node_maxpage.Attributes["href"].Value);
				if (match.Success)
				{
					option = match.Value.Replace("leftpars=", "");
				}
			}

			return Result;
		}

		/// <summary>
		/// url is passed by ref but only read here. The loop refetches the page up to 100 more
		/// times while no per-page count was found, and a search with no results also takes every
		/// one of those fetches.
		/// </summary>
		private int GetPageResultNum(ref string url, out int numberPerPage, out int maxPage, out HtmlNode body)
		{
			int Result = 0;
			numberPerPage = 0;
			maxPage = MaxPage;
			body = null;
			try
			{
				HtmlDocument _doc = htmldoc.Get(url, "UTF-8");
				body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				string opt = string.Empty;
				Result = GetResultNum(body, out numberPerPage, out maxPage, out opt);
				for (int count = 0; numberPerPage == 0 && count < 100; count++)
				{
					_doc = htmldoc.Get(url, "UTF-8");
					body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
					Result = GetResultNum(body, out numberPerPage, out maxPage, out opt);
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return Result;
		}

		/// <summary>
		/// Keywords are appended to the query string as given. A zero result count returns an empty
		/// list. Otherwise each sidebar category becomes an L0 node with L1 children, added under
		/// the lock in the order the workers finish.
		/// </summary>
		public override SiteCategories Division(string keywords, Action<double> report)
		{
			string url = Site + @"/wholesale/search.do?searchkey=" + keywords;
			SiteCategories cats = new SiteCategories();
			int numberPerPage;
			int maxPage;
			HtmlNode _body;
			if (GetPageResultNum(ref url, out numberPerPage, out maxPage, out _body) == 0) { return cats; }
			HtmlNodeCollection top_categories = _body.SelectNodes(".//div[@class = \"b-categories\"]//dl/dt");

			if (top_categories != null)
			{
				Parallel.ForEach(top_categories, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(top_categories.Count, MaxDegreeOfParallelism) },
					(item, state) =>
					{
						HtmlNode item_node = item.SelectSingleNode("./a[@href]");
						if (item_node != null)
						{
							SiteCategory l0Cat = new SiteCategory(_CategoryNodeDoc, "L0");
							string category_text = HtmlDoc.Decode(item.InnerText.Trim());
							//商品数
							l0Cat["count"] = GetCategoryCount(ref category_text, @"\([0-9,\.]*\)");

							l0Cat["name"] = category_text.Trim();
							l0Cat["url"] = HtmlDoc.Decode(item_node.Attributes["href"].Value);
							l0Cat.Level = 0;
							var subcats = _LoadSubCategory(l0Cat.Link, l0Cat["name"], 1);
							foreach (SiteCategory subCategory in subcats)
							{
								l0Cat.AppendChild(subCategory);
							}
							lock (_myLock) { cats.Add(l0Cat); }
						}
					});
			}
			return cats;
		}

		/// <summary>
		/// Note the argument order: high comes before low. title is the category number, sent as
		/// the catalog parameter and stored as categoryNo for SubScrap's page URLs.
		/// </summary>
		private List<SiteCategory> MakePriceSubCategory(SiteCategory orgin, double high, double low, string title = "")
		{
			// Prices are written with "f" in the nation's culture, which gives two decimals and
			// that culture's decimal mark.
			string _low = low.ToString("f", new System.Globalization.CultureInfo(Culture.NationName));
			string _high = high.ToString("f", new System.Globalization.CultureInfo(Culture.NationName));

			string url = String.Format(Site + @"/wholesale/dirlist.do?searchkey=&catalog={2}&searchSource=priceGo&ftype=price&finfo={0:f4}%2C{1:f4}", _low, _high, title);
			SiteCategories cats = new SiteCategories();
			try
			{
				HtmlDocument _doc = htmldoc.Get(url, "UTF-8");

				if (_doc == null || _doc.DocumentNode == null) { throw new Exception(); }

				HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				//******************************************************************
				//--- Scrap page
				//******************************************************************
				int numberPerPage;
				int maxpage;
				string option;
				int _resultNum = GetResultNum(_body, out numberPerPage, out maxpage, out option);

				//******************************************************************
				//--- Price Range
				//******************************************************************
				if (_resultNum > (maxpage * numberPerPage))
				{
					//限界 
					if ((high - low) < 3)
					{
						// A range too narrow to split is kept even though it holds more results
						// than can be paged. SubScrap then reads only up to MaxPage pages of it.
						Debug.WriteLine(url, string.Format("[DebugNumber:{0}-{1}={2}]", low, high, _resultNum));

						SiteCategory d_sCategory = new SiteCategory(_CategoryNodeDoc, "L0");
						d_sCategory["name"] = orgin["name"];
						d_sCategory["url"] = url;
						d_sCategory["root"] = orgin.Link;
                        
						// Everything from the first '#' onward is cut off the root link; a '#' at
						// index 0 is left alone because the test is > 0.
						if (d_sCategory["root"].IndexOf("#") > 0) { d_sCategory["root"] = d_sCategory["root"].Substring(0, d_sCategory["root"].IndexOf("#")); }
						d_sCategory["range"] = string.Format("{0:f4} - {1:f4}", _low, _high);
						d_sCategory["count"] = _resultNum.ToString();
						d_sCategory["cntPerPage"] = numberPerPage.ToString();
                        

						d_sCategory["leftpars"] = option;
						d_sCategory["categoryNo"] = title;
						d_sCategory.Level = 0;

						cats.Add(d_sCategory);
					}
					else//分ける
					{
						// The two halves meet at the midpoint. Example: 0–10000
						// becomes 0–5000 and 5000–10000.
						cats.AddRange(MakePriceSubCategory(orgin, high, ((high + low) / 2), title));
						cats.AddRange(MakePriceSubCategory(orgin, ((high + low) / 2), low, title));
					}
				}
				else if (_resultNum > 0)
				{
					Debug.WriteLine(url, string.Format("[SubPrice:{0}-{1}={2}]", low, high, _resultNum));

					SiteCategory d_sCategory = new SiteCategory(_CategoryNodeDoc, "L0");
					d_sCategory["name"] = orgin["name"];
					d_sCategory["url"] = url;
					d_sCategory["root"] = orgin.Link;
					if (d_sCategory["root"].IndexOf("#") > 0) { d_sCategory["root"] = d_sCategory["root"].Substring(0, d_sCategory["root"].IndexOf("#")); }
					d_sCategory["range"] = string.Format("{0:f4} - {1:f4}", _low, _high);
					d_sCategory["count"] = _resultNum.ToString();
					d_sCategory["cntPerPage"] = numberPerPage.ToString();//成功の場合
					
					d_sCategory["leftpars"] = option;
					d_sCategory["categoryNo"] = title;

					d_sCategory.Level = 0;

					cats.Add(d_sCategory);
				}
				else//0件とか、エラーとかは無視
				{
					Debug.WriteLine(url, string.Format("[DelPrice:{0}-{1}={2}]", low, high, _resultNum));
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.Message);
			}

			return cats;
		}

		/// <summary>
		/// The result is a flat list. A category with children contributes the lists of its
		/// children and then itself. A leaf is added with count, cntPerPage and root once its
		/// result count fits the page limit. Otherwise it is split by subcategory page or by price
		/// band. A leaf with no results is dropped.
		/// </summary>
		private List<SiteCategory> ScrapSubGetList(SiteCategory category)
		{
			List<SiteCategory> Cats = new List<SiteCategory>();
			try
			{
				if (category.SubCategory.Count > 0)
				{
					foreach (SiteCategory sub_category in category.SubCategory)
					{
						Cats.AddRange(ScrapSubGetList(sub_category));
					}
					Cats.Add(category);
				}
				else
				{
					HtmlDocument _doc = htmldoc.Get(category.Link, "UTF-8");
					HtmlNode body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
					//******************************************************************
					//--- Scrap page
					//******************************************************************
					int numberPerPage;
					int maxpage;
					string option;
					int _resultNum = GetResultNum(body, out numberPerPage, out maxpage, out option);
					if (_resultNum != 0)
					{
						// This comparison is strict, so a count exactly equal to pages times
						// per-page goes to the subcategory or price-split path.
						if (_resultNum < (maxpage * numberPerPage))//直接取れたら、追加
						{
							category["count"] = Convert.ToString(_resultNum);
							category["cntPerPage"] = Convert.ToString(numberPerPage);//成功の場合
							category["root"] = category.Link;
							if (category["root"].IndexOf("#") > 0) { category["root"] = category["root"].Substring(0, category["root"].IndexOf("#")); }
							
							Cats.Add(category);
						}
						else//見つからないとき
						{
							Debug.WriteLine(string.Format("Redirect to check sub-category( in {0} )", category["url"]), category["name"]);
							//直接分類が見つからない
							SiteCategories subs = _LoadSubCategory(category.Link, category.Title, category.Level + 1);
							if (subs.Count > 0)
							{
								foreach (SiteCategory sub_category in subs)
								{
									Cats.AddRange(ScrapSubGetList(sub_category));
								}
							}
							else
							{
								//ショップの価格分類
								Regex reg = new Regex(@"[cs][0-9]+\.html");
								Match match = reg.Match(category.Link);
								if (match.Success)
								{
									// For a link ending "c104005.html", the match is
									// "c104005.html", which becomes "104005" once ".html" and the
									// leading 'c'/'s' characters are removed. The search starts
									// over the 0–10000 price range.
									Cats.AddRange(MakePriceSubCategory(category, 10000, 0, match.Value.Replace(".html", "").TrimStart(new char[] { 'c', 's' })));
								}
								else
								{
									Debug.WriteLine(string.Format("Failure to redirect to check sub-category( in {0} )", category["url"]), category["name"]);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return Cats; ;
		}

		/// <summary>
		/// スクレイプ（商品単位で実行）
		/// </summary>
		/// <param name="category"></param>
		/// <returns>商品情報リスト</returns>
		private List<Record> SubScrap(SiteCategory category)
		{
			List<Record> _list = new List<Record>();

			int _count, _maxpage;
			if (!int.TryParse(category["count"], out _count)
				|| !int.TryParse(category["cntPerPage"], out _maxpage))
			{
				return _list;
			}

			try
			{
				// _maxpage holds the per-page count here. With 850 results at 25 per page, 34+1 =
				// 35 pages are read, pages 0 to 34. A count equal to the per-page count gives 1
				// page.
				int pages = _count == _maxpage ? _count / _maxpage : Math.Min((_count / _maxpage) + 1, MaxPage);

				// Each worker fills its own list, and the final delegate merges it into _list
				// under _myLock, so no worker writes to _list directly.
				var loopResult = Parallel.For(0, pages
						, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(pages, MaxDegreeOfParallelism) }
						, () => new List<Record>()//初期化
						, (page, loop, l) =>
						{
							// Page 0 uses the category link. Later pages take the root, add the
							// leftpars query, and replace "104005.html" with "104005-3.html" for
							// page 3. The "viewtype=3" parameter is then joined with '&' or '?'.
							string targetUrl = (page == 0) ? category.Link : string.Format(category["root"] + (category["leftpars"].Length > 0 ? "?leftpars=" + category["leftpars"] : "")).Replace(category["categoryNo"] + ".html", string.Format(category["categoryNo"] + "-{0}.html", page));
							targetUrl += (targetUrl.Contains(@"?") ? "&" : "?") + "viewtype=3";

							try
							{
								HtmlDocument _doc = htmldoc.Get(targetUrl, "UTF-8");
								HtmlNode body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
								HtmlNodeCollection _nodes = body.SelectNodes(".//div[@class =\"gwrap\"]");

								// A record is kept only when both the brief and the detail fetch
								// succeed. An exception skips the rest of that page's tiles.
								foreach (HtmlNode _node in _nodes)
								{
									DhgateRecord record = new DhgateRecord(_node, this);
									{
										if (record.GetBrief(_node) && record.RefreshDetails())
										{
											l.Add(record);
											ProgressChanged(0, record);
										}
									}
								}
							}
							catch (Exception e)
							{
								Debug.WriteLine(e.ToString());
							}

							return l;
						}
						, (x) => { lock (_myLock) { _list.AddRange(x); } });
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return _list;
		}

		/// <summary>
		/// スクレイプ
		/// </summary>
		/// <param name="category"></param>
		/// <returns>商品情報リスト</returns>
		public override List<Record> Scrap(SiteCategory category)
		{
			// For a category with no count yet, the first page is fetched so that its url and
			// count can be stored back into the category. Leaves are then scraped one after
			// another.
			string url = category.Link;
			List<Record> _list = new List<Record>();

			#region 分類取得
			//******************************************************************
			//--- Scrap page
			//******************************************************************
			int _lastpage;//: 65
			int _numberPerPage;//: 25
			HtmlNode _body;

			int _resultNum;//: 850
			if (category.Cnt == 0)
			{
				_resultNum = GetPageResultNum(ref url, out _numberPerPage, out _lastpage, out _body);
				if (_resultNum == 0)
					return _list;

				//最終Page当たり
				category["url"] = url;//リストアップのため
				category["count"] = _resultNum.ToString();

			}
			List<SiteCategory> catergories = ScrapSubGetList(category);

			if (catergories.Count == 0) { return _list; }
			foreach (SiteCategory subCategory in catergories)
			{
				_list.AddRange(SubScrap(subCategory));
			}
			#endregion

			return _list;
		}
		#endregion
	}
}
