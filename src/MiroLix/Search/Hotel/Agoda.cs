/*
 * Scrapes hotel data from the site's pages in two stages: LoadCategory reads the world page into a
 * tree of countries (L0) and cities (L1), then posts the site's search form once per city to
 * collect result areas (L2) with their hotel counts. Scrap takes one of those categories, reads
 * its result page and turns each hotel item into an AgodaRecord, filling brief and detail data in
 * parallel. All requests go through one shared HtmlDoc with its own cookie container. The column
 * list built in the constructor sets the export order, which depends on AgodaRecord.CurrentArea at
 * construction time.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.Xml;
using System.Threading.Tasks;
using System.Net;
using MiroLix.Search.HtmlParser;
using HtmlDoc = MiroLix.Net.HtmlDoc;

namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// Site scraper whose column layout, category tree and record building are all driven from the
    /// base Search class's shared fields (_header, _Category, htmldoc).
    /// </summary>
    public class Agoda : Search
    {
        /// <summary>
        /// クラス初期化
        /// </summary>
        static Agoda()
        {
            // Runs once before any instance exists, so every request made by this class uses the
            // fixed user agent setting.
            MiroLix.Net.UserAgent.FixedAgent = true;
        }

        public Agoda()
            : base()
        {
            base.Site = "http://www.agoda.com";
            base.Xml = "agoda.xml";
            // Caps each Parallel.ForEach below; nested loops are each capped separately, so
            // LoadCategory and _GetResult can run more requests at once than this number.
            base.MaxDegreeOfParallelism = 16;

            // One cookie container serves every request made by this instance, so cookies set by
            // one page carry over to later gets and posts, including those from parallel loops.
            base.htmldoc = new MiroLix.Net.HtmlDoc(base.Site, new CookieContainer());

            _header.Add("continent");
            _header.Add("country");
            _header.Add("area_1");
            _header.Add("area_2");
            _header.Add("area_3");
            _header.Add("area_4");
            _header.Add("Name");
            // Column name varies with AgodaRecord.CurrentArea, so the header must be built after
            // that value is set.
            _header.Add("Name" + AgodaRecord.CurrentArea);
            _header.Add("star_rank");
            _header.Add("address");
            _header.Add("longitude");
            _header.Add("latitude");
            _header.Add("number_of_rooms");
            _header.Add("nearest_transport");
            _header.Add("area_recommended");
            _header.Add("distance_airport");
            _header.Add("customer_comments");
            _header.Add("attractions ");
            // Adds 100 columns in url/description pairs, photo1_url, photo1_description up to
            // photo50_url, photo50_description.
            for (int i = 0; i < 50; i++)
            {
                string photourl = string.Format("photo{0}_url", i + 1);
                string photodesc = string.Format("photo{0}_description", i + 1);
                _header.Add(photourl);
                _header.Add(photodesc);
            }
            // Feature columns come from the per-area list and are added as is, without a duplicate
            // check.
            foreach (string item in AgodaRecord._featureList[AgodaRecord.CurrentArea])
            {
                _header.Add(item);
            }
            _header.Add("description");
            _header.Add("policies");
            _header.Add("infant");
            _header.Add("children");
            _header.Add("extra_policies");
            // Useful-info names already present in the header are skipped, so a name shared with a
            // feature or fixed column appears only once and keeps its earlier position.
            foreach (string item in AgodaRecord._usefulInfoList[AgodaRecord.CurrentArea])
            {
                if (!_header.Contains(item))
                {
                    _header.Add(item);
                }
            }
            _header.Add("URL");
        }
        /// <summary>
        /// Copies another search's categories without loading pages: main categories become the
        /// first array in _Category and sub categories the second.
        /// </summary>
        public Agoda(Search search): this()
        {
			List<SiteCategory> cats = new List<SiteCategory> ();
			foreach (SiteCategory item in search.MainCategories) {
				cats.Add (item);
			}
			// Both arrays are appended after anything the base constructor may already have put in
			// _Category.
			base._Category.Add (cats.ToArray ());

			{
				List<SiteCategory> cats1 = new List<SiteCategory> ();
				foreach (SiteCategory item in search.SubCategories) {
					cats1.Add (item);
				}
				base._Category.Add (cats1.ToArray ());
			}
        }
        /// <summary>
        /// Only writes the category's url to the trace output, labelled with the site address; the
        /// category is not stored.
        /// </summary>
        public Agoda(SiteCategory category):this()
        {
            Trace.WriteLine(category["url"], base.Site);
        }

        #region カテゴリの登録
        /// <summary>
        /// カテゴリの登録
        /// </summary>
        public override bool LoadCategory()
        {
            List<SiteCategory> list = new List<SiteCategory>();
            try
            {
                #region ★初回のカテゴリ
                // The world page lists every continent or country block with its cities, and is
                // the only fetch this method makes itself; deeper levels come from
                // _LoadSubCategory.
                string url = base.Site + "/world.html";

                #region HTML取得
                HtmlDocument htmlDoc = htmldoc.Get(url, "UTF-8", "");
                if (htmlDoc == null || htmlDoc.DocumentNode == null)
                    throw new Exception();
                #endregion

                #region カテゴリ登録
                // Throws if the body node is missing; the catch below swallows it and the finally
                // still registers whatever was gathered.
                HtmlNode containerNode = htmlDoc.DocumentNode
                        .SelectSingleNode("//html[1]//body[1]")
                        .SelectSingleNode(".//div[@id =\"accordionContinent\"]");

                if (containerNode != null)
                {
                    HtmlNodeCollection navCountries = containerNode.SelectNodes("./p");
                    HtmlNodeCollection navCitys = containerNode.SelectNodes("./div");

                    // Countries (p) and city lists (div) are paired by position, so the loop runs
                    // only when their counts match; otherwise no country is added and an empty
                    // array is registered.
                    if (navCountries.Count == navCitys.Count)
                        foreach (HtmlNode nodeCountry in navCountries)
                        {
                            // seq is the country's index, used to pick the div holding that
                            // country's cities.
                            int seq = navCountries.IndexOf(nodeCountry);
                            SiteCategory vg =
                                new SiteCategory(_CategoryNodeDoc, "L0");
                            vg["name"] = HtmlDoc.Decode(nodeCountry.InnerText.Trim());

                            // Each city triggers a form post in _LoadSubCategory, so cities of one
                            // country are fetched in parallel while countries are handled one
                            // after another.
                            Parallel.ForEach(
                                navCitys[seq].SelectNodes(".//li[@class = \"sprite\"]"),
                                new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                                li =>
                                {
                                    HtmlNode node_a = li.SelectSingleNode(@"./a[@href]");
                                    if (node_a != null)
                                    {
                                        SiteCategory cat =
                                            new SiteCategory(_CategoryNodeDoc, "L1");
                                        cat["name"] = HtmlDoc.Decode(node_a.InnerText.Trim());
                                        // The href is site-relative, so the site address is
                                        // prefixed to get a full url for the form post.
                                        cat["url"] = base.Site + HtmlDoc.Decode(node_a.Attributes["href"].Value);

                                        // The level argument 2 is passed through; subareas are
                                        // sorted by name before being attached, so their order
                                        // does not depend on page order.
                                        List<SiteCategory> subcats = _LoadSubCategory(cat, 2);
                                        subcats.Sort(new Comparison<SiteCategory>(CompareByCategoryName));
                                        foreach (SiteCategory subcat in subcats)
                                        {
                                            cat.AppendChild(subcat);
                                        }
                                        // AppendChild on the shared country node is not guarded by
                                        // anything else, so the lock keeps parallel city tasks
                                        // from adding at the same time; city order under a country
                                        // follows completion order.
                                        lock (vg) vg.AppendChild(cat);
                                    }
                                }
                                );
                            list.Add(vg);

                            // Reports the share of countries finished, e.g. 3 of 12 countries
                            // gives 25.0.
                            base.ProgressChanged(100.0 * list.Count / navCountries.Count);
                        }
                }



                #endregion

                #endregion

            }
            catch (Exception)
            {
                // Any failure ends the scan early but is not reported; the caller still gets true
                // and a partial tree.
                ;
            }
            finally
            {
                // Countries are sorted by name and registered as one array here, so this happens
                // even after an exception.
                list.Sort(new Comparison<SiteCategory>(CompareByCategoryName));
                base._Category.Add(list.ToArray());

                // Export happens only when the setting is exactly the string "True".
                if (Search._setting["agoda.com", "Xml"].Equals("True"))
                {
                    base.CategoryExportXml(base.Xml);
                }
            }
            // Always true, whatever was loaded.
            return true;
        }

        /// <summary>
        /// カテゴリツリー構造の下位を登録
        /// </summary>
        private List<SiteCategory> _LoadSubCategory(SiteCategory cat, int level = 0)
        {
            List<SiteCategory> list = new List<SiteCategory>();
            try
            {
                string url = cat["url"];

				// Arrival is set to tomorrow (held in checkout) and departure two nights later; if
				// today is day 10, arrival is day 11 and departure day 13.
				DateTime checkin = DateTime.Today;
				DateTime checkout = checkin.AddDays (1);
				int nights = 2;
				// The date fields are sent as month/day/year with %2F for "/" and the month-year
				// dropdowns as month,year with %2C for ",".
				DateTime depart = checkout.AddDays (nights);
				string searchCommad = string.Empty;

                searchCommad += "ctl00_ctl00_scriptmanager1_HiddenField=";
                searchCommad += "&__EVENTTARGET=";
                searchCommad += "&__EVENTARGUMENT=";
                searchCommad += "&__VIEWSTATE=";
                // Field names follow the page's form control ids with "$" sent as %24; the view
                // state and event fields are sent empty.
                searchCommad += string.Format("&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24arrivaldate={0}%2F{1}%2F{2}",
					checkout.Month, checkout.Day, checkout.Year
                );
                searchCommad += string.Format("&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24departdate={0}%2F{1}%2F{2}",
					depart.Month, depart.Day, depart.Year
                );
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24controlmode=1";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24jsRooms=0";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24jsAdults=0";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24jsChildren=0";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24SearchHotel=no";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24ErrorCharLengthMessage="
                + "Please+enter+at+least+the+first+two+letters+of+the+name+you+are+looking+for.";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24TextError="
                + "Please+enter+the+name+of+a+Country%2C+City%2C+Airport%2C+Area%2C+Landmark+or+Hotel+to+proceed.";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24TextSearch1%24tmptextDefault="
                + "Country+City+Airport+Area+Landmark";
                // The city name is URL-encoded like the other fields, so "&", "+" and non-ASCII
                // letters reach the search field as parsed from the page.
                searchCommad +=
                    "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24TextSearch1%24txtSearch=" +
                    WebUtility.UrlEncode(cat["name"]);
                searchCommad += string.Format("&ddlCheckInDay={0}",
					checkout.Day
                );
                searchCommad += string.Format("&ddlCheckInMonthYear={0}%2C{1}",
					checkout.Month, checkout.Year
                );
                searchCommad += "&datepickerarrival=";
                searchCommad += string.Format("&ddlCheckOutDay={0}",
					depart.Day
                );
                searchCommad += string.Format("&ddlCheckOutMonthYear={0}%2C{1}",
					depart.Month, depart.Year
                );
                searchCommad += string.Format("&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24ddlNights={0}",
					nights
				);
                searchCommad += "&datepickerdepart=";
                searchCommad += "&ctl00%24ctl00%24MainContent%24area_promo%24HomeSearchBox1%24SearchButton=Check+rates%21";
                searchCommad += "&ctl00%24ctl00%24MainContent%24ContentMain%24ccSpecialOffer%24ctl00%24txtEmail=Email+address";

                // url is passed by reference and whatever Post4Html leaves in it is what each
                // subarea stores as its url below.
                HtmlDocument htmlDoc = htmldoc.Post4Html(ref url, url, searchCommad, "UTF-8");

                if (htmlDoc == null || htmlDoc.DocumentNode == null)
                    throw new Exception();

                #region カテゴリ登録
                HtmlNode containerNode = htmlDoc.DocumentNode
                        .SelectSingleNode("//html[1]//body[1]");


                HtmlNode vs = containerNode.SelectSingleNode(@".//input[@id =""__VIEWSTATE""]");
                string viewstate = string.Empty;
                if (vs != null)
                    viewstate = HtmlDoc.Encode(vs.Attributes["value"].Value);

                // Each matching div is one search-result row; rows whose id lacks either fragment
                // are ignored.
                HtmlNodeCollection resultNodeList =
                       containerNode.SelectNodes(
                        ".//div[contains(@id,\"ContentMain_rptSearchResult\") and contains(@id,\"pnlaResult\")]");

                if (resultNodeList != null && resultNodeList.Count > 0)
                {
                    foreach (HtmlNode n in resultNodeList)
                    {
                        HtmlNode n_href = n.SelectSingleNode(
                            @".//a[@id and @href]"
                        );
                        HtmlNode n_lnk = n.SelectSingleNode(
                            ".//*[contains(@id ,\"lnkResult\")]"
                        );
                        if (n_href != null && n_lnk != null)
                        {
                            HtmlNode n_name = n_href.SelectSingleNode(
                                @".//span[@class = ""fontmediumb""]"
                            );
                            HtmlNode n_cnt = n_href.SelectSingleNode(
                                @".//span[@class = ""fontxlargeb""]"
                            );
                            // A row is kept only with a non-empty count and a name ending in the
                            // city name, which drops rows that belong to other places sharing the
                            // search term.
                            if (n_name != null && n_cnt != null &&
                                     !n_cnt.InnerText.Equals(string.Empty) &&
                                     n_name.InnerText.EndsWith(cat["name"]))
                            {
                                SiteCategory subcat =
                                         new SiteCategory(_CategoryNodeDoc, "L2");
                                subcat["name"] = n_name.InnerText.Trim();
                                // Every subarea from one post gets the same url, the decoded
                                // address of the result page.
                                subcat["url"] = HtmlDoc.Decode(url);
                                // The count is kept as trimmed text, not parsed as a number.
                                subcat["count"] = n_cnt.InnerText.Trim();
                                list.Add(subcat);
                            }
                        }
                    }
                }
                #endregion

            }
            catch (Exception)
            {
                // A failed post or parse yields the areas collected so far, possibly none, and
                // LoadCategory then attaches no subareas to that city.
                ;
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Wraps the single category in a list so it goes through the same parallel path as several
        /// pages would.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            List<SiteCategory> pages = new List<SiteCategory>();
            pages.Add(category);

            List<Record> list = _GetResult(pages);
            return list;
        }

        /// <summary>
        /// Builds a new empty L0 category; nothing from page is copied into it.
        /// </summary>
        private SiteCategory _GetNextPageUrl(SiteCategory page)
        {
            string	url = string.Empty;
            url = page["url"];

            SiteCategory nextPage = new SiteCategory(_CategoryNodeDoc, "L0");

            return nextPage;
        }
        private List<Record> _GetResult(List<SiteCategory> pages)
        {
            List<Record> _list = new List<Record>();

            // Outer loop over pages; with Scrap this is one page, so the real parallelism is in
            // the inner loop over hotel items.
            Parallel.ForEach(
                pages,
                new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                page =>
                {
                    int resultCount;
                    // resultCount is not read afterwards; the number of items comes from
                    // resultList.Count.
                    List<HtmlNode> resultList = _GetResultNum(page, out resultCount);

                    if (resultList.Count > 0)
                    {
                        // Each hotel item becomes its own record, and GetBrief plus RefreshDetails
                        // run for many items at once under the same cap.
                        Parallel.ForEach(
                            resultList,
                            new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                            node =>
                            {
                                // Not disposed: Dispose clears the photos and extended info the
                                // returned records still export.
                                AgodaRecord rec = new AgodaRecord(this);
                                {
                                    if (rec.GetBrief(node))
                                    {
                                        rec.RefreshDetails();
                                        // List is shared by all tasks, so adds are locked; the
                                        // final order follows completion, not page order.
                                        lock (_list)
                                        {
                                            _list.Add(rec);
                                        }
                                        // Raised once per finished record, carrying that record,
                                        // after it is in the list.
                                        base.ProgressChanged(
                                            new SearchEventArgs
                                            {
                                                Product = rec
                                            }
                                        );
                                    }
                                }

                            }
                            );

                    }
                }
            );
            return _list;
        }
        private List<HtmlNode> _GetResultNum(SiteCategory page, out int count)
        {
            // count is set to 0 here and not changed later; the trace line below carries the real
            // count.
            count = 0;
            string url = string.Empty;
            url = page["url"];
            List<HtmlNode> resultList = new List<HtmlNode>();
            try
            {

				HtmlDocument htmlDoc = new HtmlDocument ();
				// The result page is parsed from HTML held in the category's "document" entry, or
				// fetched from its url when there is none (the areas LoadCategory makes carry url only).
				if (page ["document"].Equals (string.Empty))
					htmlDoc = htmldoc.Get (url, "UTF-8", "");
				else
					htmlDoc.LoadHtml (page ["document"]);

                // A missing document or body throws into the catch, which returns the empty list.
                if (htmlDoc == null || htmlDoc.DocumentNode == null)
                    throw new Exception();

                HtmlNode containerNode = null;

                containerNode = htmlDoc.DocumentNode
                                        .SelectSingleNode("//html[1]//body[1]");

                // If no item div exists and the select gives null, AddRange throws and the catch
                // returns an empty list.
                HtmlNodeCollection resultNodeList =
                    containerNode.SelectNodes(
                         ".//div[@id = \"hotel_result_item\"]");
                resultList.AddRange(resultNodeList);

                // Writes the page url with a "cnt:N" label, N being the number of hotel items
                // found.
                System.Diagnostics.Trace.WriteLine(url, string.Format("cnt:{0}", resultNodeList.Count));
            }
            catch (Exception)
            {
            }
            // Holds all item nodes on success, or none after any failure, so callers cannot tell
            // an empty page from an error.
            return resultList;
        }
    }
}
