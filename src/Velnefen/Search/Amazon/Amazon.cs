/*
 * Turns a regional storefront's search and category pages into category trees and product records.
 * The constructor picks the site root and page encoding from static per-nation tables.
 * LoadCategory, LoadFeaturedCategory and Division build trees by recursing through
 * LoadSubCategory, LoadSubCategoryUl and their featured or selected variants, down to MaxDepth.
 * Scrap and ScrapAsin flatten a category through ScrapSubGetList, splitting it by subcategory or
 * price range until each part's result count fits within MaxPage pages, then fetch pages in
 * parallel through DoScrap and DoScrapSub. ResultNum and SearchResults are shared instance state
 * that many of these methods read and overwrite, and public entry points call NewRequst first.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;
using Velnefen.Search.AmazonMWS;
using Velnefen.IO;

namespace Velnefen.Search.Amazon
{
	public class Amazon : Search
	{
		#region members header

		/// <summary>
		/// Page cap for one listing. A category whose count exceeds items-per-page times this
		/// value, adjusted by dataLoss, is split into narrower subcategory or price-range parts.
		/// </summary>
		private const int MaxPage = 400;
		/// <summary>
		/// The lazy group stops at the first slash after "/dp/", so "/dp/B00X1/ref=x" captures
		/// "B00X1".
		/// </summary>
		private const string WishListRegex = @"/dp/(.*?)/";

		/// <summary>
		/// Defaults to 2, and the static constructor may override it. It bounds the depth of every
		/// category loader and is part of the Xml file name.
		/// </summary>
		public static int MaxDepth = 2;

		/// <summary>
		/// Tolerance on the page cap. With 48 items per page, DoScrap and ScrapSubGetList accept up
		/// to 48*400*1.05 = 20160 results, while ScrapSubGetListByPice splits above 48*400*0.95 =
		/// 18240.
		/// </summary>
		private double dataLoss = 0.05;
		private CookieContainer _myCookie = new CookieContainer();
		private string _MenuTopFullstore = string.Empty;
		private string _WishList = string.Empty;
		private string _Query = string.Empty;
		private string _ProviderUrlRoot = string.Empty;

		private static System.Web.UI.ClientScriptManager _sMe = new System.Web.UI.Page().ClientScript;
		/// <summary>
		/// Path of the bestseller page, appended to Site by LoadFeaturedCategory.
		/// </summary>
		private static string _sFeaturedList = "/gp/bestsellers";

        /// <summary>
        /// Last parsed result total. DoScrap, ScrapSubGetList, MakePriceSubCategory and Scrap(url)
        /// overwrite it, some from parallel branches, and ProgressChanged receives whichever value
        /// was set last.
        /// </summary>
        private int ResultNum = 0;

		/// <summary>
		/// Maps each nation to its result-count text parser. For a null entry (Brazil, Mexico,
		/// Spain) or a missing key, ParseResultNum traces and returns 0, which callers read as no
		/// results.
		/// </summary>
		private static IDictionary<Nation, funcParseResultNum> _funcParseResultNum = new Dictionary<Nation, funcParseResultNum>() {
			{Nation.UnitedStates,			ParseResultNumInEn},
			{Nation.Canada,					ParseResultNumInEn},
			{Nation.Brazil,					null},
			{Nation.Mexico,					null},
			{Nation.UnitedKingdom,			ParseResultNumInEn},
			{Nation.Germany,				ParseResultNumInDe},
			{Nation.France,					ParseResultNumInFr},
			{Nation.Italy,					ParseResultNumInIt},
			{Nation.Spain,					null},
			{Nation.China,					ParseResultNumInCh},
			{Nation.India,					ParseResultNumInEn},
			{Nation.Australia,				ParseResultNumInEn},
			{Nation.Japan,					ParseResultNumInJa},
		};

		/// <summary>
		/// Maps a category name, after the France and Japan character substitutions in
		/// LoadSubCategory, to the label the site shows for that nation. LoadSubCategoryUl then
		/// matches list items against that label.
		/// </summary>
		static private IDictionary<string, IDictionary<Nation, string>> _sReplaceCategoryName = new Dictionary<string, IDictionary<Nation, string>> {
			{ "MP3 ミュージック", new Dictionary<Nation, string>() {{ Nation.Japan,				"MP3ダウンロード" }}},
			{ "MP3 Music", new Dictionary<Nation, string>() { { Nation.UnitedStates,			"MP3 Downloads" }, { Nation.UnitedKingdom,	"MP3 Downloads" }}},
			{ "VHS", new Dictionary<Nation, string>() { { Nation.UnitedKingdom,		"Video" }, { Nation.Canada,	"Video" }}},
			{ "Englische Bücher", new Dictionary<Nation, string>() {{ Nation.Germany,	"Fremdsprachige Bücher" }}},
			{ "Applicazioni per Android", new Dictionary<Nation, string>() {{ Nation.Italy,		"App per Android" }}},
		};

		/// <summary>
		/// When a dropdown department name and the current nation both appear here, LoadCategory
		/// calls LoadSelectedCategory with these heading titles instead of LoadSubCategory. Each
		/// title is matched as a heading prefix, and the lists under that heading are read.
		/// </summary>
		static private IDictionary<string, IDictionary<Nation, string[]>> _sReplaceDepartmentName = new Dictionary<string, IDictionary<Nation, string[]>> {
			{ "Sports & Outdoors", new Dictionary<Nation, string[]>() {{ Nation.UnitedStates,	new string[] {"Shop by Sport"} }, { Nation.Canada, new string[] {"Shop by Category"}} }},
			{ "Cell Phones & Accessories", new Dictionary<Nation, string[]>() {{ Nation.UnitedStates,	new string[] {"Cell Phones","Accessories"} } }},
			{ "Jeux et Jouets", new Dictionary<Nation, string[]>() {{ Nation.France,	new string[] {"Par catégorie"} } }},
			{ "Schuhe & Handtaschen", new Dictionary<Nation, string[]>() {{ Nation.Germany,	new string[] {"Schuh-Kategorien","Handtaschen- & Accessoires-Kategorien"} } }},
			{ "Animalerie" , new Dictionary<Nation, string[]>() { {Nation.France, new string[]{"Économisez en vous abonnant","Chats","Chiens","Petits animaux","Oiseaux","Aquariophilie",
			"Chevaux","Reptiles et amphibiens","Élevage et Ferme","Animaux sauvages"}} }},
			{ "Bébés & Puériculture" , new Dictionary<Nation, string[]>() { {Nation.France, new string[]{"Bons plans","Ressources","Poussettes","Chambre","Sièges auto",
			"Repas","Toilette","Change","Éveil et jouets","Sécurité","Vêtements et accessoires","Porte-Bébés"}} }},
			{ "Cuisine & Maison" , new Dictionary<Nation, string[]>() { {Nation.France, new string[]{"Petit électroménager",
			"Café, thé et expresso",
			"Entretien des sols",
			"Entretien du linge",
			"Chauffage et ventilation",
			"Arts culinaires",
			"Ustensiles de cuisine",
			"Pâtisserie",
			"Art de la table",
			"Eau et boisson",
			"Linge de cuisine",
			"Poubelles et rangement",
			"Ameublement",
			"Linge de maison",
			"Décoration",
			"Rangement de la maison",
			"Loisirs créatifs",
			"Jardin",
			"Luminaires et Eclairage"}} }},
			{ "Bricolage" , new Dictionary<Nation, string[]>() { {Nation.France, new string[]{"Outillage électroportatif",
			"Outillage à main",
			"Accessoires d'outillage électroportatif",
			"Outillage de jardin",
			"Chauffage et climatisation",
			"Electricité",
			"Sécurité",
			"Quincaillerie",
			"Equipement de protection",
			"Manutention",
			"Décoration murale"}} }},
		};

		/// <summary>
		/// Dropdown option values that LoadCategory skips for each nation. Nations without an
		/// entry, such as Mexico and Australia, skip nothing.
		/// </summary>
		static private IDictionary<Nation, List<string>> _sExceptList = new Dictionary<Nation, List<string>>() {
			{ Nation.Japan,				new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.UnitedStates,		new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.UnitedKingdom,		new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.Germany,			new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music", "search-alias=baby" }},
			{ Nation.France,			new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.Italy,				new List<string>() { "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.Canada,			new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music", "search-alias=tools" }},
			{ Nation.Brazil,			new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.China,				new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.India,				new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
			{ Nation.Spain,				new List<string>() { "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
		};

		#region price definitions

		/// <summary>
		/// Heading prefix of the price refinement section. ScrapSubGetList passes it to the
		/// single-title LoadSelectedCategory, and LoadPriceCategory reads it. A nation without an
		/// entry throws KeyNotFoundException, which those methods' catch blocks absorb.
		/// </summary>
		static private IDictionary<Nation, string> _sPrice = new Dictionary<Nation, string>() {
			{ Nation.Japan,			"価格" },
			{ Nation.UnitedStates,	"Price" },
			{ Nation.Brazil,		"Preço" },
			{ Nation.Canada,		"Price" },
			{ Nation.France,		"Prix" },
			{ Nation.China,			"价格" },
			{ Nation.Germany,		"Preis" },
			{ Nation.Italy,			"Prezzo" },
			{ Nation.Spain,			"Precio" },
			{ Nation.UnitedKingdom,	"Price" },
			{ Nation.India,			"Price" },
		};

		#endregion

		#region department definitions

		/// <summary>
		/// Heading prefixes that _chkIsDepartment treats as department sections. A nation listing
		/// two prefixes accepts a heading that starts with either one.
		/// </summary>
		static private IDictionary<Nation, List<string>> _sDepartment = new Dictionary<Nation, List<string>>() {
			{ Nation.Japan,				new List<string>() { "カテゴリー" }},
			{ Nation.UnitedStates,		new List<string>() { "Department" }},
			{ Nation.Brazil,			new List<string>() { "" }},
			{ Nation.Canada,			new List<string>() { "Department" }},
			{ Nation.France,			new List<string>() { "Boutique", "Par catégorie" }},
			{ Nation.China,				new List<string>() { "类别" }},
			{ Nation.Germany,			new List<string>() { "Kategorie" }},
			{ Nation.Italy,				new List<string>() { "Categorie", "Dipartimenti" }},
			{ Nation.Spain,				new List<string>() { "Departamento" }},
			{ Nation.UnitedKingdom,		new List<string>() { "Department" }},
			{ Nation.India,				new List<string>() { "Department" }},
		};

		#endregion

		#region priceInterval definitions

		/// <summary>
		/// Returns the total result count and outputs how many items one page shows.
		/// </summary>
		private delegate int funcParseResultNum(string answer, out int numberPerPage);

		/// <summary>
		/// Narrowest price span that MakePriceSubCategory still bisects. A range narrower than this
		/// is kept even when it exceeds the page cap. A missing nation throws inside
		/// MakePriceSubCategory's try, which then returns an empty list.
		/// </summary>
		static private IDictionary<Nation, double> _sPriceInterval = new Dictionary<Nation, double>() {
			{ Nation.Japan,			1 },
			{ Nation.UnitedStates,	0.1 },
			{ Nation.Brazil,		0.2 },
			{ Nation.Canada,		0.1 },
			{ Nation.France,		0.1 },
			{ Nation.China,			0.5 },
			{ Nation.Germany,		0.1 },
			{ Nation.Italy,			0.1 },
			{ Nation.Spain,			0.1 },
			{ Nation.UnitedKingdom,	0.1 },
			{ Nation.India,			2 },
		};

		#endregion

		#region site definitions

		/// <summary>
		/// Root URL for each nation. The constructor reads it, and JudgeArea returns the first root
		/// that prefixes a URI.
		/// </summary>
		static private IDictionary<Nation, string> _sSite = new Dictionary<Nation, string>() {
			{ Nation.UnitedStates,	"http://www.amazon.com" },
			{ Nation.Canada,		"http://www.amazon.ca" },
			{ Nation.Brazil,		"http://www.amazon.com.br" },
			{ Nation.Mexico,		"http://www.amazon.com.mx" },
			{ Nation.UnitedKingdom,	"http://www.amazon.co.uk" },
			{ Nation.Germany,		"http://www.amazon.de" },
			{ Nation.France,		"http://www.amazon.fr" },
			{ Nation.Italy,			"http://www.amazon.it" },
			{ Nation.Spain,			"http://www.amazon.es" },
			{ Nation.China,			"http://www.amazon.cn" },
			{ Nation.India,			"http://www.amazon.in" },
			{ Nation.Australia,		"http://www.amazon.com.au" },
			{ Nation.Japan,			"http://www.amazon.co.jp" },
		};

		#endregion

		#region encoding definitions

		/// <summary>
		/// Charset name passed to the htmldoc.Get overloads that take an encoding.
		/// </summary>
		static private IDictionary<Nation, string> _sEncoding = new Dictionary<Nation, string>() {
			{ Nation.UnitedStates,	"UTF-8" },
			{ Nation.Canada,		"ISO-8859-15" },
			{ Nation.Brazil,		"ISO-8859-1" },
			{ Nation.Mexico,		"ISO-8859-1" },
			{ Nation.UnitedKingdom,	"ISO-8859-1" },
			{ Nation.Germany,		"ISO-8859-15" },
			{ Nation.France,		"ISO-8859-15" },
			{ Nation.Italy,			"ISO-8859-15" },
			{ Nation.Spain,			"ISO-8859-15" },
			{ Nation.China,			"UTF-8" },
			{ Nation.India,			"UTF-8" },
			{ Nation.Australia,		"ISO-8859-1" },
			{ Nation.Japan,			"SHIFT-JIS" },
		};

		#endregion

		/// <summary>
		/// Records merged from DoScrapSub pages during one DoScrap call. DoScrap clears it at
		/// start, and the brief and detail scrapers skip any ASIN already in it.
		/// </summary>
		private List<Record> SearchResults = new List<Record>();

		#endregion

		/// <summary>
		/// Runs before any instance exists, so every Xml name and depth limit uses the configured
		/// [Amazon] Depth. A missing or non-numeric value keeps 2.
		/// </summary>
		static Amazon()
		{
			var ini = new Ini("./setting.ini", false);

			int temp;
			if(int.TryParse(ini["Amazon", "Depth"], out temp))
				MaxDepth = temp;
		}

		/// <summary>
		/// An area missing from _sSite gets the Japan site and leaves Area unassigned. The encoding
		/// falls back separately, to the United States entry.
		/// </summary>
		public Amazon(Nation area)
		{
			_header = new List<string>() { "Department", "ASIN", "URL" };
			if (_sSite.ContainsKey(area))
			{
				Site = _sSite[area];
				Area = area;
			}
			else
				Site = _sSite[Nation.Japan];
			if (_sEncoding.ContainsKey(area))
				Encoding = _sEncoding[area];
			else
				Encoding = _sEncoding[Nation.UnitedStates];
			_WishList = Site + "/gp/registry/wishlist";
			// Search URL prefix. Callers append '+'-joined keywords or "&url=" plus a search
			// alias.
			_Query = Site + "/s/ref=nb_sb_noss?field-keywords=";
			// For Nation.Japan with the default depth, this gives "AmazonJapanLevel2.xml".
			Xml = "Amazon" + Area.ToString() + "Level" + MaxDepth.ToString() + ".xml";
			// {0} takes the marketplace id and {1} takes the provider name; _ProviderExisted fills
			// them in.
			_ProviderUrlRoot = Site + "/gp/browse.html?ie=UTF8&marketplaceID={0}&me={1}";
			_MenuTopFullstore = Site + "/gp/site-directory";
		}

		/// <summary>
		/// Copies another search's main and sub categories into two new levels of _Category, after
		/// the area constructor has set up the URLs.
		/// </summary>
		public Amazon(Search search, Nation area) : this(area)
		{
			List<SiteCategory> _main = new List<SiteCategory>();
			foreach (SiteCategory c in search.MainCategories)
				_main.Add(c);
			_Category.Add(_main.ToArray());

			List<SiteCategory> _sub = new List<SiteCategory>();
			foreach (SiteCategory c in search.SubCategories)
				_sub.Add(c);
			_Category.Add(_sub.ToArray());
		}

		/// <summary>
		/// Scrapes one category URL. If its count fits within the page cap, the URL is scraped
		/// directly. Otherwise the next subcategory level is loaded and flattened through
		/// ScrapSubGetList, and every resulting URL is scraped in parallel. Any exception ends the
		/// method with whatever was collected so far.
		/// </summary>
		private List<Record> DoScrap(SiteCategory category, bool briefOnly)
		{
			List<Record> _Result = new List<Record>();
			List<string> _Urls = new List<string>();
			string url = category["url"];
			try
			{
				HtmlDocument doc = htmldoc.Get(url);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				#region Check result bumber of page
				int countPerPage = 0;
				// Counts are read from the first page. A zero total stops early with a 100
				// progress report, so callers see completion.
				ResultNum = GetResultNum(body, out countPerPage);
				if(ResultNum == 0)
				{
					ProgressChanged(100, null);
					return _Result;
				}
				// Result number does not hit MaxPage
				if(ResultNum <= countPerPage * MaxPage * (1+dataLoss))
					_Urls.Add(url);
				// Searching page by page
				else
				{
					// Load children level item
					int level;
					// A node named "L1" gives level 1. A name like "LX" fails to parse and leaves
					// level at 0.
					int.TryParse(category.Name.Replace("L",""), out level);
					// Passing maxdepth = level+1 loads just one further level. Each child is then
					// split or kept by ScrapSubGetList.
					IEnumerable<SiteCategory> subset = LoadSubCategory(category["name"], category["url"], level, level+1, null);
					if(subset != null && subset.Count() > 0)
						foreach (SiteCategory sub in subset)
							// Scrap Children
							_Urls.AddRange(ScrapSubGetList(sub).Select(i => i["url"]));
					// No children, Search by adding category condition
					else
						_Urls.Add(url);
				}

				// Duplicate checks in DoScrapSubBrief and DoScrapSubDetail span only the pages of
				// this call.
				lock (_myLock)
					SearchResults.Clear();
				List<string> x = _Urls;
				Parallel.ForEach(x, new ParallelOptions()
				{
					MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, _Urls.Count),
				},
				(u, stat) => 
				{
					// GetPageResultNum may rewrite u to a pagination URL with "&page=2" removed,
					// so DoScrapSub can add its own page parameter. Pages are total/perPage + 1,
					// so 1000 results at 48 per page give 21.
					int page = GetPageResultNum(ref u, out countPerPage);
					// Zero items per page means the count could not be parsed. The URL is skipped,
					// which also avoids dividing by zero below.
					if(countPerPage == 0) return;
					List<Record> part = DoScrapSub(u, (int)(1+page/countPerPage),
						briefOnly, category["name"]);
					// Parallel iterations append to the same list, so the lock serializes them.
					lock (_Result)
						_Result.AddRange(part);
					if (IsStopRequested && !stat.IsStopped)
						stat.Stop();
				});
				// Reports completion when no URL produced records, matching the early zero-result
				// path.
				if (_Result.Count == 0)
					ProgressChanged(100, null);
				#endregion
			}
			catch (System.Exception e) { }

			return _Result;
		}

		/// <summary>
		/// Reads a bestseller page, trying both row layouts and both image-link classes. Each
		/// link's href is made absolute and its ASIN extracted, and a brief record is built from
		/// the link itself without fetching the product page.
		/// </summary>
		private List<Record> DoScrapFeaturedList(SiteCategory category, bool briefOnly)
		{
			List<Record> _Results = new List<Record>();
			try
			{
				HtmlDocument doc = htmldoc.Get(category["url"]);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				IEnumerable<HtmlNode> subset = body.SelectNodes(".//*[@class = \"zg_itemRow\"]");
				if(subset == null) subset = body.SelectNodes(".//*[@class = \"zg_itemImmersion\"]");
				if(subset != null && subset.Count() > 0)
				{
					foreach(HtmlNode node in subset)
					{
						HtmlNode link = node.SelectSingleNode(".//*[@class = \"zg_itemImage_normal\"]/a");
						if(link == null) link = node.SelectSingleNode(".//*[@class = \"zg_itemImageImmersion\"]/a");
						if (link != null)
						{
							// Relative hrefs are prefixed with Site so that new Uri(href) and ASIN
							// extraction get an absolute address.
							string href = (isUrl(HtmlDoc.Decode(link.Attributes["href"].Value))
								? HtmlDoc.Decode(link.Attributes["href"].Value)
								: Site + HtmlDoc.Decode(link.Attributes["href"].Value));
							string asin = AmazonRecord.GetAsinFromUrl(new Uri(href));
							// Links without an ASIN in their URL are skipped.
							if(asin.Length > 0) 
							{
								using(AmazonRecord rec = new AmazonRecord(this, asin, Area, href, category["name"]))
								{
									rec.GetBrief(link);
									_Results.Add(rec);
									ProgressChanged(ResultNum, rec);
								}
							}
						}
					}
				}
			}
			catch(System.Exception e) {}
			return _Results;
		}

		/// <summary>
		/// Collects records from a search results page and follows the next-page link until
		/// capacity is met. With capacity 30 and 16 records on page one, it recurses with 14. A
		/// capacity of 0 or less means no limit on the first page and no following of later pages.
		/// </summary>
		private List<Record> DoSearchQuick(string url, int capacity)
		{
			List<Record> _list = new List<Record>();
			try
			{
				HtmlDocument doc = htmldoc.Get(url);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				HtmlNodeCollection divs = body.SelectNodes(".//div");
				// Results may sit in any of these three container ids. Each container's direct
				// result_ children are read in turn.
				foreach (HtmlNode div in divs.Where(d => d.Id != null && (d.Id.Equals("atfResults") || d.Id.Equals("btfResults") || d.Id.Equals("mainResults"))))
				{
					IEnumerable<HtmlNode> subset = div.SelectNodes("./div").Where(d => d.Id != null && d.Id.StartsWith("result_"));
					foreach(var node in subset)
					{
						using (AmazonRecord rec = new AmazonRecord(this, Area, node))
						{
							// A record is kept only when RefreshDetails reports success.
							if (rec.RefreshDetails())
							{
								_list.Add((Record)rec);
								ProgressChanged(ResultNum, rec);
								// The inner break leaves the current container. The check after
								// the loop then stops the remaining containers.
								if(capacity > 0 && _list.Count >= capacity) break;
							}
						}
					}
					if(capacity > 0 && _list.Count >= capacity) break;
				}

				if(_list.Count < capacity)
				{ 
					int newCapacity = capacity-_list.Count;
					// The next-page anchor's href is relative, so Site is prefixed before
					// recursing.
					HtmlNode link = body.SelectSingleNode(".//a[@id = \"pagnNextLink\"]");
					if(link != null)
					{
						string href = Site + HtmlDoc.Decode(link.Attributes["href"].Value);
						_list.AddRange(DoSearchQuick(href, newCapacity));
					}
				}
			}
			catch(System.Exception e) {}

			return _list;
		}

		/// <summary>
		/// Builds records from listing nodes without fetching product pages. Each node's name
		/// attribute is taken as the ASIN. A node lacking it throws inside the per-item try and is
		/// skipped.
		/// </summary>
		private List<Record> DoScrapSubBrief(IEnumerable<HtmlNode> subset, string category = "")
		{
			List<Record> _list = new List<Record>();
			foreach(HtmlNode result in subset)
			{
				try
				{
					// Case 1
					HtmlNode href = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\")]", result.Attributes["name"].Value));
					if(href == null)
					{ // Case 2
						HtmlNode image = result.SelectSingleNode(@".//div[@class = ""imageBox""]");
						if(image != null && image.ParentNode.Name.Equals("a"))
							href = image.ParentNode;
					}
					if (href != null)
					{
						// Skips ASINs already merged into SearchResults from earlier pages of the
						// same DoScrap.
						if(SearchResults.Find(s => s.ID[Code.ASIN].Equals(result.Attributes["name"].Value)) == null)
							using (AmazonRecord rec = new AmazonRecord(this, result.Attributes["name"].Value, Area, HtmlDoc.Decode(href.Attributes["href"].Value), category))
							{
								_list.Add((Record)rec);
								ProgressChanged(ResultNum, rec);
							}
					}
				}
				catch(System.Exception e) {}
			}
			return _list;
		}

		/// <summary>
		/// Same link lookup as DoScrapSubBrief, but each record's details are fetched in parallel
		/// with RefreshDetails(true). Only records whose refresh succeeds are kept. The parallelism
		/// is at least 1, so an empty subset still gets a valid option.
		/// </summary>
		private List<Record> DoScrapSubDetail(IEnumerable<HtmlNode> subset, string category = "")
		{
			List<Record> _list = new List<Record>();
			object _lockDoSearchSub = new object();
			Parallel.ForEach(subset, new ParallelOptions()
			{
				MaxDegreeOfParallelism = Math.Max(1, Math.Min(subset.Count(), MaxDegreeOfParallelism * 2)),
			},
			(result, state) =>
			{
				try
				{
					// Case 1
					HtmlNode href = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\")]", result.Attributes["name"].Value));
					if(href == null)
					{ // Case 2
						HtmlNode image = result.SelectSingleNode(@"//div[@class = ""imageBox""]");
						if(image != null && image.ParentNode.Name.Equals("a"))
							href = image.ParentNode;
					}
					if (href != null)
					{
						if(SearchResults.Find(s => s.ID[Code.ASIN].Equals(result.Attributes["name"].Value)) == null)
							using (AmazonRecord rec = new AmazonRecord(this, result.Attributes["name"].Value, Area, HtmlDoc.Decode(href.Attributes["href"].Value), category))
							{
								if(rec.RefreshDetails(true))
								{
									// The result list is not synchronized. The lock also keeps
									// progress callbacks from running concurrently.
									lock(_lockDoSearchSub)
									{
										// Use lock for stop and close  ProgressChanged()
										if(!state.IsStopped)
										{
											_list.Add((Record)rec);
											ProgressChanged(ResultNum, rec);
										}
									}
								}
							}
					}
				}
				catch(System.Exception e) {}
			});
			return _list;
		}

		/// <summary>
		/// Fetches pages 1 to pages by appending "&amp;page=N" to url. Each worker collects into
		/// its own list, and the final merge adds those lists to both SearchResults and the
		/// returned list under _myLock.
		/// </summary>
		private List<Record> DoScrapSub(string url, int pages, bool briefOnly, string category = "")
		{
			List<Record> _merged = new List<Record>();
			try
			{
				Parallel.For(1, pages+1, new ParallelOptions()
				{
					MaxDegreeOfParallelism = Math.Min(pages, MaxDegreeOfParallelism),
				},
				() =>
				{
					return new List<Record>();
				},
				(page, loop, _list) =>
				{
					string newUrl = url + string.Format("&page={0}", page);
					HtmlDocument doc = htmldoc.Get(newUrl);
					HtmlNode body = null;
					try
					{
						body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
						HtmlNodeCollection divs = body.SelectNodes(".//div");

						// The page is refetched up to 100 times until one of the result containers
						// appears. If it never appears, divs may still lack them and the page
						// yields nothing.
						int time = 0;
						while ((divs == null || !divs.Any(d => d.Id != null &&
							(d.Id.Equals("atfResults") || d.Id.Equals("btfResults") || d.Id.Equals("mainResults")))) && time < 100)
						{ // Reset cookies in order to work with old style search css.
							doc = htmldoc.Get(newUrl);
							body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
							divs = body.SelectNodes(".//div");
							time++;
						}

						// Scrap and report it page by page
						foreach (HtmlNode div in divs.Where(d => d.Id != null && 
							(d.Id.Equals("atfResults") || d.Id.Equals("btfResults") || d.Id.Equals("mainResults"))))
						{
							// Unlike DoSearchQuick, this searches all descendants, not only direct
							// children, for ids starting with "result_".
							IEnumerable<HtmlNode> subset = div.SelectNodes(".//*").Where(d => d.Id != null && d.Id.StartsWith("result_"));
							if (briefOnly)
								_list.AddRange(DoScrapSubBrief(subset, category));
							else
								_list.AddRange(DoScrapSubDetail(subset, category));
						}
						// Close multi-thread if stop is requested
						if (IsStopRequested && !loop.IsStopped)
							loop.Stop();
					}
					catch(System.Exception e) {}
					// The thread-local list is handed to the merge step below.
					return _list;
				},
				(x) =>
				{
					lock (_myLock)
					{
						SearchResults.AddRange(x);
						_merged.AddRange(x);
					}
				});
			}
			catch(System.Exception e) {}
			return _merged;
		}

		/// <summary>
		/// Returns the page's total and outputs the items per page. The fetch is retried up to 100
		/// times while per-page stays 0. url is then rewritten to the first pagination link, made
		/// absolute. If there is no such link, url is unchanged; if an exception occurs, per-page
		/// stays 0.
		/// </summary>
		private int GetPageResultNum(ref string url, out int numberPerPage)
		{
			int total = 0;
			numberPerPage = 0;
			try
			{
				HtmlDocument doc = htmldoc.Get(url);
				HtmlNode body = null;
				body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				total = GetResultNum(body, out numberPerPage);

				int time = 0;
				// Reset cookies in order to work with old style search css.
				while (numberPerPage == 0 && time < 100)
				{
					doc = htmldoc.Get(url);
					body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
					total = GetResultNum(body, out numberPerPage);
					time++;
				}

				// Get new url with one more condition, page definition
				HtmlNode link = body.SelectSingleNode(".//span[@class = \"pagnLink\"]/a[@href]");
				if(link != null) 
				{
					url = HtmlDoc.Decode(link.Attributes["href"].Value);
					if(!url.StartsWith("http://")) url = Site + url;
					// Strips "&page=2" so that DoScrapSub's appended page parameter is the only
					// one. A link carrying another page number keeps it.
					url = url.Replace("&page=2", "");
				}
			}
			catch(System.Exception e) {}
			return total;
		}

		/// <summary>
		/// Public entry that casts obj to HtmlNode and discards the per-page count. A non-HtmlNode
		/// argument throws InvalidCastException.
		/// </summary>
		public override int GetResultNum(object obj)
		{
			NewRequst();
			int temp;
			return GetResultNum((HtmlNode)obj, out temp);
		}

		private int ParseResultNum(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				// Any exception from a parser also ends in a return of 0.
				if (_funcParseResultNum.ContainsKey(Area) && _funcParseResultNum[Area] != null)
					total = _funcParseResultNum[Area](answer, out numberPerPage);
				else
					Trace.WriteLine(Area + "is unsupported!");
			}
			catch (System.Exception e) {}
			return total;
		}

		/// <summary>
		/// Uses the first div whose id is "topBar" or "s-result-info-bar". It requires an h2 inside
		/// whose id and class name the paired count key; if that h2 is missing, the method stops
		/// with 0. Otherwise the whole div's text is flattened and parsed.
		/// </summary>
		private int GetResultNum(HtmlNode body, out int numberPerPage)
		{
			int total = 0;
			numberPerPage = 0;
			HtmlNodeCollection divs = body.SelectNodes(".//div");

			foreach (HtmlNode div in divs)
			{
				IDictionary<string, string> _key = new Dictionary<string, string> {
					{"topBar", "resultCount"},
					{"s-result-info-bar", "s-result-count"}
				};
				if (div.Id != null && _key.Keys.Contains(div.Id))
				{
					bool found = false;
					HtmlNodeCollection h2s = div.SelectNodes(".//h2");
					foreach (HtmlNode h2 in h2s.Where(rec => rec.Id != null && rec.Id == _key[div.Id]))
						if(h2.Attributes.Contains("class") && h2.Attributes["class"].Value.Contains(_key[div.Id]))
							found = true;
					if(!found) break;
					// Newlines, spaces and commas are removed everywhere, so "1-16 of 2,345
					// results" becomes "1-16of2345results" before parsing.
					string answer = div.InnerText.Trim(new char[]{'\n',',',' '}).Replace("\n","").Replace(" ","").Replace(",","");
					total = ParseResultNum(answer, out numberPerPage);
					break;
				}
			}

			return total;
		}

		/// <summary>
		/// Returns the href of the alternate layout link, or the input URL unchanged when none is
		/// found. In the top-bar layout the link is taken only if the "iltgl2 dkGrey" span is the
		/// first span. Otherwise the second "s-layout-toggle-picker" entry is used.
		/// </summary>
		private string switchToBriefUrl(string url)
		{
			string result = url;
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, this.Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				HtmlNode topBarCol = body.SelectSingleNode(@"//div[@class = ""iltgl topBarCol""]");
				if (topBarCol != null)
				{
					HtmlNode span1 = topBarCol.SelectSingleNode(".//span[@class = \"iltgl2 dkGrey\"]");
					if (span1 != null && topBarCol.SelectNodes(".//span").IndexOf(span1) == 0)
					{
						HtmlNode span2 = topBarCol.SelectSingleNode(".//span[2]/a[@href]");
						if (span2 != null)
							result = (isUrl(HtmlDoc.Decode(span2.Attributes["href"].Value))
								? HtmlDoc.Decode(span2.Attributes["href"].Value)
								: Site + HtmlDoc.Decode(span2.Attributes["href"].Value));
					}
				}
				else
				{
					HtmlNode imageToggle = body.SelectSingleNode("//td[@class = \"imageToggle\"]");
					if (imageToggle != null)
					{
						HtmlNodeCollection list = imageToggle.SelectNodes(".//span[@class = \"s-layout-toggle-picker\"]");
						if (list != null && list.Count >= 2)
						{
							HtmlNode result2 = list[1].SelectSingleNode("./a[@href]");
							if (result2 != null)
								result = (isUrl(HtmlDoc.Decode(result2.Attributes["href"].Value))
									? HtmlDoc.Decode(result2.Attributes["href"].Value)
									: Site + HtmlDoc.Decode(result2.Attributes["href"].Value));
						}
					}
				}
			}
			catch (System.Exception e) {}
			return result;
		}

		/// <summary>
		/// Returns the nation of the first site root that prefixes the URI. If no root matches,
		/// Japan is returned.
		/// </summary>
		public static Nation JudgeArea(Uri uri)
		{
			foreach(var val in _sSite)
				if(uri.AbsoluteUri.StartsWith(val.Value))
					return val.Key;
			return Nation.Japan;
		}

		#region Categories

		public override List<Record> TopX(List<string> keywords, int X = 1)
		{
			// The capacity is capped at 30, and keywords are joined with '+', so ["usb","cable"]
			// searches "usb+cable".
			X = Math.Min(30, X);
			string url = string.Empty;
			string key = string.Empty;

			foreach (string temp in keywords)
			{
				key += temp;
				key += "+";
			}
			key = key.Trim(new char[] { '+' });
			url = _Query + key;
            return DoSearchQuick(url, X);
		}

        /// <summary>
        /// Only CondKeys uses the joined keywords. CondCategory takes the condition's URL as is.
        /// CondASin and any other status search the ASIN as a keyword, and Limit becomes
        /// DoSearchQuick's capacity.
        /// </summary>
        public override List<Record> Do(Condition cond)
		{
			NewRequst();
			string url = string.Empty;
			string key = string.Empty;

			foreach (string temp in cond.Keys) {
				key += temp;
				key += "+";
			}
			key = key.Trim(new char[] { '+' });
            switch(cond.Status)
            {
            case CondStatus.CondKeys:
                url = _Query + key;
                break;
            case CondStatus.CondCategory:
                url = cond.Category;
                break;
            case CondStatus.CondASin:
            default:
                url = _Query + cond.ASin;
                break;
            }
            return DoSearchQuick(url, cond.Limit);
		}

		/// <summary>
		/// Builds the URL as Do does but runs the search on a background task and returns true at
		/// once. Records reach the caller only through ProgressChanged inside DoSearchQuick.
		/// </summary>
		public override bool DoAsync(Condition cond)
		{
			NewRequst();
			string url = string.Empty;
			string key = string.Empty;

			foreach (string temp in cond.Keys) {
				key += temp;
				key += "+";
			}
			key = key.Trim(new char[] { '+' });
			switch(cond.Status)
			{
			case CondStatus.CondKeys:
				url = _Query + key;
				break;
			case CondStatus.CondCategory:
				url = cond.Category;
				break;
			case CondStatus.CondASin:
			default:
				url = _Query + cond.ASin;
				break;
			}
			Task.Factory.StartNew(() => {
                DoSearchQuick(url, cond.Limit);
			});
			return true;
		}

		/// <summary>
		/// Reads the home page's search dropdown. It proceeds only when exactly one
		/// select#searchDropdownBox exists. Each option not excluded for this nation becomes an L0
		/// category with a subtree loaded in parallel. The result is sorted, added as a new level
		/// of _Category and optionally exported. It returns true whenever it completes.
		/// </summary>
		public override bool LoadCategory()
		{
            List<SiteCategory> _dir1 = new List<SiteCategory>();

			NewRequst();
			string url = Site;
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, this.Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				IEnumerable<HtmlNode> conditions = body.SelectNodes(".//select").Where(select => select.Id != null && select.Id.Equals("searchDropdownBox"));
				if (conditions.Count() == 1)
				{
					HtmlNodeCollection catgories = conditions.ToArray()[0].SelectNodes(".//option");
					double total = 0;
					Parallel.ForEach(catgories,
						new ParallelOptions(){
							MaxDegreeOfParallelism = Math.Min(catgories.Count, MaxDegreeOfParallelism),
						},
						(cat, state) =>
					{
						if (IsStopRequested) state.Stop();
						// An option is kept when the nation has no exception list or the option
						// value is not in it.
						if(!Amazon._sExceptList.ContainsKey(Area) || !Amazon._sExceptList[Area].Contains(cat.Attributes["value"].Value))
						{
							string category_url = _Query + "&url=" + cat.Attributes["value"].Value;
							SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
							category["name"] = HtmlDoc.Decode(cat.InnerText.Trim());
							category["url"] = category_url;
							Action<double> report = (delta) =>
							{
								// Each option's progress is scaled by 1/(options - 1). With 21
								// options, a subtree reporting 100 in total adds 5.
								lock (_myLock) total += delta / (catgories.Count - 1);
								ProgressChanged(total);
							};
							// A department with a replacement entry for this nation is read
							// through its named headings. Any other department is read through
							// LoadSubCategory from level 1 down to MaxDepth.
							IEnumerable<SiteCategory> list = (!Amazon._sReplaceDepartmentName.ContainsKey(cat.InnerText.Trim()) ||
								!Amazon._sReplaceDepartmentName[cat.InnerText.Trim()].ContainsKey(Area)
								? LoadSubCategory(category["name"], category["url"], 1, MaxDepth, report)
								: LoadSelectedCategory(category["url"], Amazon._sReplaceDepartmentName[cat.InnerText.Trim()], 1, MaxDepth, report));
							if (list.Count() > 0)
							{
								foreach (SiteCategory sub in list)
								{
									category.AppendChild(sub);
								}
							}
							else Trace.Write("Check Link:");
							Trace.WriteLine(string.Format("[{0}:({1})] {2}",
								                category["name"], category.Depth, category["url"]));
							lock (_myLock)
								_dir1.Add(category);
						}
					});
				}
			}
			catch (System.Exception e) {}
			// Parallel workers add categories in no fixed order, so the list is sorted by name
			// before use.
			_dir1.Sort(new Comparison<SiteCategory>(CompareByCategoryName));
			_Category.Add(_dir1.ToArray());
			// Export happens only when the setting is exactly "True".
			if(Search._setting["amazon.com", "Xml"].Equals("True"))
				CategoryExportXml(Xml);
			return true;
		}

		/// <summary>
		/// Reads the bestseller tabs. Each tab link becomes an L0 category with a subtree from
		/// LoadSubFeaturedCategory. The sorted list is added to _FeaturedCategory, and the method
		/// returns false whenever it completes.
		/// </summary>
		public override bool LoadFeaturedCategory(Condition cond)
		{
			List<SiteCategory> _dir1 = new List<SiteCategory>();
			string url = Site + _sFeaturedList;
			try
			{
				NewRequst();
				HtmlDocument doc = htmldoc.Get(ref url, this.Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				HtmlNode tabs = body.SelectSingleNode(".//div[@id = \"zg_tabs\"]");
				if (tabs != null && tabs.SelectNodes(".//a[@href]") != null)
				{
					double total = 0;
					var s = tabs.SelectNodes(".//a[@href]");
					Parallel.ForEach(s,
						new ParallelOptions()
						{
							MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, s.Count),
						},
						(d, stat) =>
						{
							SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
							category["name"] = HtmlDoc.Decode(d.InnerText.Trim()).Trim();
							category["url"] = (isUrl(d.Attributes["href"].Value)
									? d.Attributes["href"].Value
									: Site + d.Attributes["href"].Value);
							IEnumerable<SiteCategory> list = LoadSubFeaturedCategory("", category["url"], 1, Amazon.MaxDepth, (delta) =>
							{
								// Each tab's progress is divided by the tab count, under _myLock
								// because the total is shared across workers.
								lock (_myLock) total += delta / s.Count;
								ProgressChanged(total);
							});
							if (list.Count() > 0)
							{
								foreach (SiteCategory sub in list)
								{
									category.AppendChild(sub);
								}
							}
							Trace.WriteLine(string.Format("[{0}:({1})] {2}",
								category["name"], category.Depth, category["url"]));
							lock (_myLock)
								_dir1.Add(category);
						});
				}
			}
			catch (System.Exception e) {}
			_dir1.Sort(new Comparison<SiteCategory>(CompareByCategoryName));
			_FeaturedCategory.Add(_dir1.ToArray());
			return false;
		}

		/// <summary>
		/// If the bestseller page has pagination, one "LX" sub per pagination link is returned,
		/// flagged as featured. Otherwise the category itself is returned.
		/// </summary>
		private List<SiteCategory> ScrapFeaturedGetList(SiteCategory category)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				HtmlDocument doc = htmldoc.Get(category["url"]);
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				
				HtmlNode pg = body.SelectSingleNode(".//*[@class = \"zg_pagination\"]");
				if(pg != null)
				{
					foreach(HtmlNode x in pg.SelectNodes(".//a[@href]"))
					{
						SiteCategory sub = new SiteCategory(_CategoryNodeDoc, "LX");
						sub["name"] = category["name"];
						sub["url"] = (isUrl(HtmlDoc.Decode(x.Attributes["href"].Value)) ? HtmlDoc.Decode(x.Attributes["href"].Value) : Site + HtmlDoc.Decode(x.Attributes["href"].Value));
						sub["feature"] = "true";
						_list.Add(sub);
					}
				}
				else
				{
					_list.Add(category);
				}
			}
			catch(System.Exception e) {}
			return _list;
		}

		/// <summary>
		/// Splits a price-range category into narrower ranges when its count exceeds the page cap
		/// less the tolerance. The page is always fetched, but its count is stored only when missing.
		/// </summary>
		private List<SiteCategory> ScrapSubGetListByPice(SiteCategory price)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				int tmp = 0;
				string url = price["url"];
				// GetPageResultNum also turns url into its paginated form and sets tmp to items
				// per page.
				int count = GetPageResultNum(ref url, out tmp);
				if(price["count"].Length == 0)
				{
					price["count"] = count.ToString();
					// The paginated URL is stored only together with a count that was missing, so
					// a count read from the category list keeps the original URL.
					price["url"] = url;
				}
				// If per-page could not be read, tmp is 0, so the threshold is 0 and any positive
				// count splits.
				if (int.Parse(price["count"]) > (tmp * MaxPage) * (1 - dataLoss))
				{
					// Each price URL from MakePriceCategory becomes an L1 sibling carrying the
					// parent's name.
					foreach (string p in MakePriceCategory(price))
					{
						SiteCategory sub = new SiteCategory(_CategoryNodeDoc, "L1");
						sub["name"] = price["name"];
						sub["url"] = p;
						_list.Add(sub);
					}
				}
				else
				{
					_list.Add(price);
				}
			}
			catch(System.Exception e)
			{
				Trace.WriteLine(price["count"], "Page.Count");
			}
			return _list;
		}

		/// <summary>
		/// Splits a category through its next level, recursing into ScrapSubGetList for each child.
		/// A category without children is split by price instead, treated as the range 0 to 10000.
		/// </summary>
		private List<SiteCategory> ScrapSubGetListBySubcategory(SiteCategory category)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				int level;
				int.TryParse(category.Name.Replace("L",""), out level);
				IEnumerable<SiteCategory> subset = LoadSubCategory(category["name"], category["url"], level, level+1, null);
				if(subset != null && subset.Count() > 0)
				{
					foreach(SiteCategory sub in subset)
					{
						_list.AddRange(ScrapSubGetList(sub));
					}
				}
				else
				{
					// The name is changed on the category itself. "Widgets" becomes "Widgets0 to
					// 10000", which MakePriceCategory turns into "Widgets0-10000" and parses as
					// low 0, high 10000.
					category["name"] = category["name"] + "0 to 10000";
					foreach (string p in MakePriceCategory(category))
					{
						// Price parts are one level below the category, so "L1" yields "L2" nodes.
						SiteCategory sub = new SiteCategory(_CategoryNodeDoc, "L"+(level+1));
						sub["name"] = category["name"];
						sub["url"] = p;
						_list.Add(sub);
					}
				}
			}
			catch(System.Exception e)
			{
				Trace.WriteLine(category["count"], "Subcategory.Count");
			}
			return _list;
		}

		/// <summary>
		/// Flattens a category into scrapeable parts. A node with loaded children contributes their
		/// parts and then itself. A leaf is fetched and counted. Zero results send it to the
		/// subcategory split. If its count fits, it is kept. Otherwise it is split through the
		/// price refinements, or through subcategories when no price headings exist.
		/// </summary>
		private List<SiteCategory> ScrapSubGetList(SiteCategory category)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				if (category.SubCategory.Count > 0)
				{
					foreach (SiteCategory sub in category.SubCategory)
					{
						_list.AddRange(ScrapSubGetList(sub));
					}
                    _list.Add(category);
				}
				else
				{
					HtmlDocument doc = htmldoc.Get(category["url"]);
					HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

					int numberPerPage = 0;
					ResultNum = GetResultNum(body, out numberPerPage);
                    if(ResultNum == 0)
						_list.AddRange(ScrapSubGetListBySubcategory(category));
					else
					{
						// Pages showing fewer than 50 items get up to three tries at switching to
						// the alternate layout URL.
						if(numberPerPage < 50)
						{
							int temp = 0;
							string oldUrl = category["url"];
							do
							{
								category["url"] = switchToBriefUrl(oldUrl);
								temp++;
							}while(category["url"].Equals(oldUrl) && temp < 3);
						}
                        // With 48 per page, this keeps up to 48*400*1.05 = 20160 results.
                        if (ResultNum <= numberPerPage * MaxPage * (dataLoss + 1))
                        {
                            _list.Add(category);
                        }
						else
						{
							// The default level 0 and maxdepth 1 pass the depth guard, so the
							// price headings of this page are read once.
							IEnumerable<SiteCategory> subset = LoadSelectedCategory(category["url"], Amazon._sPrice);
						    if (subset.Count() > 0)
						    {
							    foreach (SiteCategory sub in subset)
							    {
								    _list.AddRange(ScrapSubGetListByPice(sub));
							    }
						    }
						    else
						    {
							    _list.AddRange(ScrapSubGetListBySubcategory(category));
						    }
						}
					}
				}
			}
			catch(System.Exception e) {}
			return _list;
		}

		/// <summary>
		/// Builds the task list through either the featured or the normal path, according to the
		/// "feature" flag. Each task is scraped in parallel, and the parts are merged under a lock.
		/// </summary>
		private List<Record> ScrapSub(SiteCategory category, bool briefOnly)
		{
			List<Record> result = new List<Record>();
			try
			{
				List<SiteCategory> _tasks = (category["feature"].Equals("true")
					? ScrapFeaturedGetList(category)
					: ScrapSubGetList(category));
				// Writes each task URL to debug output before scraping starts.
				foreach(SiteCategory c in _tasks)
					Debug.WriteLine(c["url"]);

				Parallel.ForEach(_tasks, new ParallelOptions()
				{
					MaxDegreeOfParallelism = Math.Min(_tasks.Count(), MaxDegreeOfParallelism),
				},
				(sub, state) =>
				{
					List<Record> part = category["feature"].Equals("true")
						? DoScrapFeaturedList(sub, briefOnly)
						: DoScrap(sub, briefOnly);
					lock (result)
						result.AddRange(part);
					// Relese unused resources
					GC.Collect();
					if (IsStopRequested && !state.IsStopped)
						state.Stop();
				});
			}
			catch(System.Exception e) {}
			return result;
		}

		/// <summary>
		/// Full scrape: the detail path fetches product pages.
		/// </summary>
		public override List<Record> Scrap(SiteCategory category)
		{
			NewRequst();
			return ScrapSub(category, false);
		}

		/// <summary>
		/// Brief scrape: records carry only what the listing page shows.
		/// </summary>
		public List<Record> ScrapAsin(SiteCategory category)
		{
			NewRequst();
			return ScrapSub(category, true);
		}

		#endregion

		#region For Sub Category

		/// <summary>
		/// A heading counts as a department when it starts with any prefix listed for this nation.
		/// A nation missing from _sDepartment throws KeyNotFoundException, which callers' try
		/// blocks catch.
		/// </summary>
		private bool _chkIsDepartment(string name)
		{
			// check depertment or others
			bool isDepartment = false;
			foreach (string str in _sDepartment[Area])
			{
				if (name.StartsWith(str))
				{
					isDepartment = true;
					break;
				}
			}
			return isDepartment;
		}

		/// <summary>
		/// Searches the keywords, with spaces turned into '+', and reads the refinements panel. It
		/// takes the categoryRefinementsSection lists if present, otherwise the first department
		/// heading's lists. Each link becomes an L0 category with one sub-level, and the list is
		/// sorted before returning.
		/// </summary>
		public override IEnumerable<SiteCategory> Division(string keywords, Action<double> report)
		{
			NewRequst();
			string url = _Query + keywords.Replace(" ", "+");
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, this.Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				IEnumerable<HtmlNode> departmentRange = body.SelectNodes(".//div").Where(d => d.Id != null && d.Id.Equals("refinements"));
				if (departmentRange != null && departmentRange.Count() == 1)
				{
					HtmlNode _department = departmentRange.First();
					// Only direct children of the panel count, so nested headings and lists are
					// ignored.
					HtmlNode[] _h2Array = _department.SelectNodes(@"./h2").Where(h => h.ParentNode.Equals(_department)).ToArray();
					HtmlNode[] _ulArray = _department.SelectNodes(@"./ul").Where(ul => ul.ParentNode.Equals(_department)).ToArray();

					if (_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]") != null &&
						_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]/ul") != null)
					{
						HtmlNodeCollection c = _department.SelectNodes(@"./div[@class = ""categoryRefinementsSection""]/ul");
						foreach (HtmlNode ul in c)
						{
							try
							{
								foreach (HtmlNode li in ul.SelectNodes("./li/a"))
								{
									SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
									category["name"] = HtmlDoc.Decode(li.InnerText).Trim();
									category["url"] = Site + HtmlDoc.Decode(li.Attributes["href"].Value);
									// Level 1 with maxdepth 2 passes the depth guard once.
									// Progress is divided by the number of lists.
									IEnumerable<SiteCategory> subset = LoadSubCategory(category["name"], category["url"], 1, 2, (delta) => {
										report(delta / c.Count());
									});
									if(subset.Count() > 0)
									{
										foreach(SiteCategory sub in subset)
										{
											category.AppendChild(sub);
										}
									}
									_list.Add(category);
								}
							}
							catch (System.Exception e) {}
						}
					}
					else
					{
						for (int i = 0; i < _h2Array.Count(); i++)
						{
							if (_chkIsDepartment(_h2Array[i].InnerText))
							{
								// Picks visible lists lying between this heading and the next one,
								// or the panel's end for the last heading. With headings at stream
								// positions 100 and 500, lists at 120 and 300 qualify and a list
								// at 600 does not. Only an exact "display:none;" style hides a
								// list.
								var temp = _ulArray.Where(u => 
									// a child of the element is after start position of of the node
									u.StreamPosition >= _h2Array[i].StreamPosition &&
									// a child of the element is before start position of of the next node
									((i + 1 < _h2Array.Count() &&
										u.StreamPosition <= _h2Array[i + 1].StreamPosition) ||
										(i + 1 >= _h2Array.Count() &&
											u.StreamPosition <= _department.StreamPosition + _department.InnerHtml.Length)
									) &&
									// Must be a visable element
									(!u.Attributes.Contains("style") ||
										(u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))
									));
								if(temp.Count() > 0)
								{
									// Children of the later lists are appended into the first, so
									// one pass covers every item under the heading.
									HtmlNode ul = temp.ToArray()[0];
									for(int j = 1; j<temp.Count(); j++)
									{
										foreach(var clone in temp.ToArray()[j].ChildNodes)
											ul.AppendChild(clone);
									}
									object _lock = new object();
									// Only items whose anchor holds one of the three refinement
									// span classes are kept.
									IEnumerable<HtmlNode> liCollection = ul.SelectNodes("./li")
										.Where(li => li.SelectSingleNode("./a/span[@class = \"boldRefinementLink\"]") != null ||
												     li.SelectSingleNode("./a/span[@class = \"refinementLink\"]") != null ||
		                                             li.SelectSingleNode("./a/span[@class = \"childRefinementLink\"]") != null);
		                            // Each worker starts a local progress sum at 0. The final step
		                            // reports that sum under a lock.
		                            Parallel.ForEach(liCollection, () => { return 0.0; },
										(li, loop, n) =>
										{
											try
											{
												HtmlNode link = li.SelectSingleNode("./a[1]");
												SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
												category["name"] = HtmlDoc.Decode(link.InnerText).Trim();
												category["url"] = Site + HtmlDoc.Decode(link.Attributes["href"].Value);
												IEnumerable<SiteCategory> subset = LoadSubCategory(category["name"], category["url"], 1, 2, (delta) => {
													// The delegate runs during LoadSubCategory, so this
													// iteration's n is updated before it is returned.
													n += delta / liCollection.Count();
												});
												if(subset.Count() > 0)
												{
													foreach(SiteCategory sub in subset)
													{
														category.AppendChild(sub);
													}
												}
												_list.Add(category);
											}
											catch(System.Exception e) {}
											return n;
										},
										(delta) => {
											if (report != null)
											{
		                                        lock(_lock)
												    report(delta);
											}
										});
									// Only the first department heading that has lists is used.
									break;
								}
							}
						}
					}
				}
			}
			catch (System.Exception e) {}
			_list.Sort(new Comparison<SiteCategory>(CompareByCategoryName));
			return _list;
		}

		private string GetUrl(string category)
		{
			// An alias "books" gives _Query + "&url=search-alias=books".
			return _Query + "&url=search-alias=" + category;
		}

		/// <summary>
		/// Removes a "(digits)" count from the decoded name via ref and returns the digits with
		/// commas and dots dropped. "Books (1,234)" leaves "Books " and returns "1234". A missing
		/// or non-positive count returns "".
		/// </summary>
		private string GetCategoryCount(ref string category)
		{
			int count = 0;
			try {
				category = HtmlDoc.Decode(category);
				Regex r = new Regex(@"\([0-9,\.]*\)");
				Match m = r.Match(category);
				if (m.Success)
				{
					category = category.Replace(m.Value, "");
					int.TryParse(m.Value.Replace("(", "").Replace(")", "").Replace(",", "").Replace(".", ""), out count);
				}
			}
			catch (System.Exception e) {}
			if(count <= 0) return "";
			return count.ToString();
		}

		private IDictionary<string, string> GetSortByTags(string url)
		{
			Dictionary<string, string> _list = new Dictionary<string, string>();
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, this.Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode sortFieldDropDown = body.SelectSingleNode(@".//select[@class = ""sortByDropdown""]");
				if(sortFieldDropDown != null)
				{
                    foreach(HtmlNode node in sortFieldDropDown.SelectNodes(".//option"))
					{
						// Maps option text to option value. A repeated text throws
						// ArgumentException, which the catch absorbs, leaving the entries added so
						// far.
						_list.Add(HtmlDoc.Decode(node.InnerText), node.Attributes["value"].Value);
					}
				}
			}
			catch(System.Exception e) {}
			return _list;
		}

		/// <summary>
		/// Reads a bestseller category list in parallel. Each anchor with a single child node
		/// becomes a featured category at this level, with children from LoadSubFeaturedCategory
		/// one level down. An exception in any iteration surfaces as an AggregateException, caught
		/// below.
		/// </summary>
		private List<SiteCategory> LoadSubFeaturedCategoryUl(HtmlNode ul, string categoryName, int level, Action<double> report)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				if(ul.SelectNodes("./li") == null || ul.SelectNodes("./li").Count == 0) return _list;
				Parallel.ForEach(ul.SelectNodes("./li"),
					new ParallelOptions()
					{
						MaxDegreeOfParallelism = Math.Min(MaxDegreeOfParallelism, ul.SelectNodes("./li").Count),
					},
					(li, stat) =>
					{
						if (IsStopRequested && !stat.IsStopped) stat.Stop();
						HtmlNode s = li.SelectSingleNode("./ul[1]");
						HtmlNode a = li.SelectSingleNode("./a[1]");
						if (a.ChildNodes.Count == 1)
						{
							string href = (isUrl(HtmlDoc.Decode(a.Attributes["href"].Value))
								? HtmlDoc.Decode(a.Attributes["href"].Value)
								: Site + HtmlDoc.Decode(a.Attributes["href"].Value));
							SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level);
							string name = HtmlDoc.Decode(a.InnerText.Trim());
							category["count"] = GetCategoryCount(ref name);
							category["name"] = name.Trim();
							category["url"] = href;
							category["feature"] = "true";
							IEnumerable<SiteCategory> subset = LoadSubFeaturedCategory("",
							    category["url"], level + 1, MaxDepth,
							    (delta) => {
									// Subtree progress is divided by the item count. A leaf
									// reports its whole 100/count share on the else branch.
									if(report != null) report(delta/ul.SelectNodes("./li").Count());
								});
							if (subset.Count() > 0)
							{
								foreach (SiteCategory sub in subset)
								{
									category.AppendChild(sub);
								}
							}
							else if(report != null)
								report(100.0/ul.SelectNodes("./li").Count());
							_list.Add(category);
							Trace.WriteLine(string.Format("[{0}:({1})] {2}",
								category["name"], category.Depth, category["url"]));
						}
					});
			}
			catch(System.Exception e) {}
			return _list;
		}

		/// <summary>
		/// Walks the list in order, skipping items until one matches categoryName, then takes every
		/// later item with an anchor. An empty name matches at once, and otherwise a substring
		/// match in either direction suffices. Anchors the method does not take raise exceptCnt, so
		/// later progress shares divide by the items counted so far.
		/// </summary>
		private List<SiteCategory> LoadSubCategoryUl(HtmlNode ul, string categoryName, int level, Action<double> report)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			bool haveFound = false;
			int exceptCnt = 0; // "See more" cnt in "レビュアー"
			foreach (HtmlNode li in ul.SelectNodes("./li"))
			{
				if (!haveFound)
				{
					if (categoryName.Equals(string.Empty) ||
						HtmlDoc.Decode(li.InnerText.Trim()).Contains(categoryName) ||
						categoryName.Contains(HtmlDoc.Decode(li.InnerText.Trim())))
						haveFound = true;
				}

				// Medical Supplies & Equipment ・ Exercise & Fitness
				if (categoryName.Contains("・") || categoryName.Contains("＆") || categoryName.Contains("&") || categoryName.Contains(","))
				{
					// Composite names are split on these separators, and an item containing the
					// first or the second part also starts the taking.
					string[] strArray = categoryName.Split(new string[] { "・", "＆", "&", "," }, StringSplitOptions.RemoveEmptyEntries);
					if (!haveFound && (HtmlDoc.Decode(li.InnerText.Trim()).Contains(strArray[0]) ||
							HtmlDoc.Decode(li.InnerText.Trim()).Contains(strArray[1])))
						haveFound = true;
				}
				// books/business/chinese/business/management/
				else if ((Area == Nation.China && categoryName.Contains("\\")) || categoryName.Contains("/"))
				{
					string[] strArray = categoryName.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
					if(!haveFound)
					{
						if (HtmlDoc.Decode(li.InnerText.Trim()).Contains(strArray[0]) ||
							HtmlDoc.Decode(li.InnerText.Trim()).Contains(strArray[1]))
						haveFound = true;
					}
				}

				HtmlNode eUl = li.SelectSingleNode("./ul[1]");
				HtmlNode eA = li.SelectSingleNode("./a[1]");
				if (haveFound && eA != null)
				{
					// An anchor with a single child node is a plain link and is read as a
					// category. Its subtree comes from a fresh page fetch.
					if (eA.ChildNodes.Count == 1)
					{
						string href = (isUrl(HtmlDoc.Decode(eA.Attributes["href"].Value))
							? HtmlDoc.Decode(eA.Attributes["href"].Value)
							: Site + HtmlDoc.Decode(eA.Attributes["href"].Value));
						SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level);
						string name = HtmlDoc.Decode(eA.InnerText.Trim());
						category["count"] = GetCategoryCount(ref name);
						category["name"] = name.Trim();
						category["url"] = href;
						IEnumerable<SiteCategory> subset = LoadSubCategory(
							category["name"], category["url"], level + 1, MaxDepth, (delta) =>
							{
								if ((report != null))
									report(delta / (ul.SelectNodes("./li").Count() - exceptCnt));
							});

						if (subset.Count() > 0)
						{
							foreach (SiteCategory sub in subset)
							{
								category.AppendChild(sub);
							}
						}
						else if (report != null) report(100.0 / (ul.SelectNodes("./li").Count() - exceptCnt));

						_list.Add(category);
					}
					else
					{
						// an element with ChildNodes fails to call LoadSubCategory().
						if (eA.SelectSingleNode("./span[1]") != null && eA.SelectSingleNode("./span[1]").Attributes["class"] != null)
							if (eA.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("refinementLink") ||
								eA.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("boldRefinementLink") ||
								eA.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("childRefinementLink"))
							{
								string href = Site + HtmlDoc.Decode(eA.Attributes["href"].Value);
								SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level);
								string name = HtmlDoc.Decode(eA.InnerText.Trim());
								category["count"] = GetCategoryCount(ref name);
								category["name"] = name.Trim();
								category["url"] = href;

								// An item with a nested list is parsed in place with an empty
								// name, so no name filter applies. Otherwise the link's page is
								// fetched.
								IEnumerable<SiteCategory> subset = ((eUl == null)
									? LoadSubCategory(category["name"], category["url"], level + 1, MaxDepth, (delta) =>
								{
									if ((report != null))
										report(delta / (ul.SelectNodes("./li").Count() - exceptCnt));
								})
									: LoadSubCategoryUl(eUl, string.Empty, level + 1, (delta) =>
									{
										if ((report != null))
											report(delta / (ul.SelectNodes("./li").Count() - exceptCnt));
									}));
								if (subset.Count() > 0)
								{
									foreach (SiteCategory sub in subset)
									{
										category.AppendChild(sub);
									}
								}
								else if (report != null) report(100.0 / (ul.SelectNodes("./li").Count() - exceptCnt));

								_list.Add(category);
								// Skips the exceptCnt increment for anchors that were taken.
								continue;
							}
						exceptCnt++;
					}
				}
			}
			return _list;
		}

		/// <summary>
		/// Calls the single-title overload once per title listed for this nation, scaling each
		/// call's progress by the number of titles.
		/// </summary>
		private IEnumerable<SiteCategory> LoadSelectedCategory(string url, IDictionary<Nation, string[]> selected_category, int level = 0, int maxdepth = 1, Action<double> report = null)
		{
            List<SiteCategory> _list = new List<SiteCategory>();
			foreach(string title in selected_category[Area])
			{
                _list.AddRange(LoadSelectedCategory(url, new Dictionary<Nation, string>() { {Area, title} }, level, maxdepth, (delta) => { if (report != null) report(delta / selected_category[Area].Count()); }));
			}
			return _list;
		}

		/// <summary>
		/// Reads the lists under the heading that starts with the nation's title. The left nav
		/// container layout uses h2 headings, and the older leftNav layout uses h3. The first
		/// matching heading in each group is used, and its lists are parsed at this level with no
		/// name filter.
		/// </summary>
		private IEnumerable<SiteCategory> LoadSelectedCategory(string url, IDictionary<Nation, string> selected_category, int level = 0, int maxdepth = 1, Action<double> report = null)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				// A maxdepth of 0 or less disables the depth limit. Level 1 with maxdepth 2
				// proceeds, while level 2 with maxdepth 2 returns empty.
				if((maxdepth > 0 && level+1 > maxdepth) || IsStopRequested) return _list;
				HtmlDocument doc = htmldoc.Get(url);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				string refinedType = (body.SelectSingleNode(@".//div[@id = ""leftNavContainer""]") != null
                    ? "./h2" : "./h3");
				HtmlNodeCollection departmentsGroup = (body.SelectSingleNode(@".//div[@id = ""leftNavContainer""]") != null
					? body.SelectNodes(@".//div[@id = ""leftNavContainer""]/div[@id = ""refinements""]")
					: body.SelectNodes(@".//div[@id = ""leftNav""]/div[@class = ""left_nav""]"));
				if(departmentsGroup != null)
					for(int i=0; i<departmentsGroup.Count(); i++)
					{
						HtmlNode _department = departmentsGroup.ElementAt(i);
	                    HtmlNode[] _hArray = _department.SelectNodes(refinedType).Where(h => h.ParentNode.Equals(_department)).ToArray();
						HtmlNode[] _ulArray = _department.SelectNodes(@"./ul").Where(ul => ul.ParentNode.Equals(_department)).ToArray();

	                    if (_hArray.Where(h => HtmlDoc.Decode(h.InnerText).StartsWith(selected_category[Area])).Count() > 0)
	                    {
	                        for (int j = 0; j < _hArray.Count(); j++)
	                        {
	                            if (HtmlDoc.Decode(_hArray[j].InnerText).StartsWith(selected_category[Area]))
	                            {
	                                var temp = _ulArray.Where(u =>
	                                    // a child of the element is after start position of of the node
	                                    u.StreamPosition >= _hArray[j].StreamPosition &&
	                                    // a child of the element is before start position of of the next node
	                                    ((j + 1 < _hArray.Count() &&
	                                        u.StreamPosition <= _hArray[j + 1].StreamPosition) ||
	                                        (j + 1 >= _hArray.Count() &&
	                                            u.StreamPosition <= _department.StreamPosition + _department.InnerHtml.Length)
	                                    ) &&
	                                    // Must be a visable element
	                                    (!u.Attributes.Contains("style") ||
	                                        (u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))
	                                    ));
	                                // A matching heading without visible lists ends the search in
	                                // this group.
	                                if (temp.Count() <= 0) break;
									HtmlNode ul = temp.ToArray()[0];
									for(int k = 1; k<temp.Count(); k++)
									{
										foreach(var clone in temp.ToArray()[k].ChildNodes)
											ul.AppendChild(clone);
									}

									// Progress is divided by the number of lists merged under the
									// heading.
									_list.AddRange(LoadSubCategoryUl(ul, string.Empty, level, (delta) => {
										if (report != null) report(delta / temp.Count());
									}));
	                                break;
	                            }
	                        }
	                    }
					}
			}
			catch(System.Exception e)
			{ Trace.WriteLine(url, "Debug:"); }
			// Relese unused resources
			GC.Collect();
			return _list;
		}

		#endregion

		#region For Sub Price Category

		/// <summary>
		/// Reads the price heading's lists from the refinements panel at level 1 without progress
		/// reporting. It proceeds only when one direct child's text starts with the nation's price
		/// label.
		/// </summary>
		private IEnumerable<SiteCategory> LoadPriceCategory(string url)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				HtmlDocument doc = htmldoc.Get(url);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				IEnumerable<HtmlNode> departmentRange = body.SelectNodes(".//div").Where(d => d.Id != null && d.Id.Equals("refinements"));
				if(departmentRange != null && departmentRange.Count() == 1 &&
					departmentRange.First().ChildNodes.Where(s => s.InnerText.StartsWith(_sPrice[Area])) != null &&
					departmentRange.First().ChildNodes.Where(s => s.InnerText.StartsWith(_sPrice[Area])).Count() > 0)
				{
					HtmlNode _department = departmentRange.First();
					HtmlNode[] _h2Array = _department.SelectNodes(@"./h2").Where(h => h.ParentNode.Equals(_department)).ToArray();
					HtmlNode[] _ulArray = _department.SelectNodes(@"./ul").Where(ul => ul.ParentNode.Equals(_department)).ToArray();

					for (int i = 0; i < _h2Array.Count(); i++)
					{
						if (_h2Array[i].InnerText.StartsWith(_sPrice[Area]))
						{
							var temp = _ulArray.Where(u => 
								// a child of the element is after start position of of the node
								u.StreamPosition >= _h2Array[i].StreamPosition &&
								// a child of the element is before start position of of the next node
								((i + 1 < _h2Array.Count() &&
									u.StreamPosition <= _h2Array[i + 1].StreamPosition) ||
									(i + 1 >= _h2Array.Count() &&
										u.StreamPosition <= _department.StreamPosition + _department.InnerHtml.Length)
								) &&
								// Must be a visable element
								(!u.Attributes.Contains("style") ||
									(u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))
								));
							if (temp.Count() <= 0) break;
							HtmlNode ul = temp.ToArray()[0];
							for(int j = 1; j<temp.Count(); j++)
							{
								foreach(var clone in temp.ToArray()[j].ChildNodes)
									ul.AppendChild(clone);
							}

							_list.AddRange(LoadSubCategoryUl(ul, string.Empty, 1, null));
							break;
						}
					}
				}
			}
			catch(System.Exception e)
			{ Trace.WriteLine(url, "Debug:"); }
			// Relese unused resources
			GC.Collect();
			return _list;
		}

		/// <summary>
		/// Turns a price range name into bisected price-filter URLs. "$25 to $50" becomes "25-50",
		/// and "Under $25" becomes "0to25" and then "0-25". Names containing "Above" yield nothing.
		/// </summary>
		private IEnumerable<string> MakePriceCategory(SiteCategory price)
		{
			List<string> _list = new List<string>();
			string name = price["name"];
			name = name.Replace("$", string.Empty)
				   .Replace("£", string.Empty)
				   .Replace("円", string.Empty)
				   .Replace("EUR", string.Empty)
				   .Replace("Rs.", string.Empty)
				   .Replace(" ", string.Empty);
			name = name.Replace("Under", "0to");
			// France writes ranges with "à", so "EUR 20 à EUR 50" becomes "20-50".
			name = Area == Nation.France ? name.Replace("à", "-") : name.Replace("to", "-");
			if (name.Contains("Above")) return _list;

			int high, low;
			if (Nation.France == Area && name.Contains("Plus"))
			{
				// "Plus de X" has no upper bound, so high is set to 100000000 and low comes from
				// X.
				Regex reg = new Regex(@"Plusde[0-9,]*");
				Match mat = reg.Match(name);
				if(!mat.Success)
				{
					System.Diagnostics.Trace.WriteLine(name, "Check");
					return _list;
				}
				high = 100000000;
				low = int.Parse(HtmlDoc.ScrapeValue(mat.Value.Replace("Plusde","")));
			}
			else
			{
				Regex reg = new Regex(@"[0-9,]*-[0-9,]*");
				Match mat = reg.Match(name);
				if (!mat.Success)
				{
					System.Diagnostics.Trace.WriteLine(name, "Check");
					return _list;
				}
				// The first "low-high" digit match gives both bounds. A parse failure throws to
				// the caller's catch.
				string[] strArray = mat.Value.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
				high = int.Parse(HtmlDoc.ScrapeValue(strArray[1]));
				low = int.Parse(HtmlDoc.ScrapeValue(strArray[0]));
			}
			_list.AddRange(MakePriceSubCategory(price["url"], high, low));
			return _list;
		}

		/// <summary>
		/// Builds the price query with four decimals, switching to decimal commas for Germany,
		/// France, Italy and Spain. While the count exceeds the page cap, the range is halved,
		/// higher half first, until its span falls below the nation's interval. A range from 0 to
		/// 100 in the United States stops after ten halvings.
		/// </summary>
		private List<string> MakePriceSubCategory(string orgin, double high, double low)
		{
			string priceQuery = string.Format("&low-price={0:f4}&high-price={1:f4}", low, high);
			priceQuery = orgin +
				((Area == Nation.Germany || Area == Nation.France || Area == Nation.Italy || Area == Nation.Spain)
					? priceQuery.Replace(".",",")
					: priceQuery);
			List<string> _list = new List<string>();
			try
			{
				HtmlDocument doc = htmldoc.Get(priceQuery);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				int numberPerPage = 0;
				ResultNum = GetResultNum(body, out numberPerPage);
				// This cap has no dataLoss tolerance. A page with 0 items per page gives a cap of
				// 0, so any positive count keeps bisecting down to the interval.
				if (ResultNum > (numberPerPage * MaxPage))
				{
					if (high - low < _sPriceInterval[Area])
					{
						Trace.WriteLine(priceQuery, string.Format("[DebugNumber:{0}-{1}={2}]", low, high, ResultNum));
						_list.Add(priceQuery);
					}
					else
					{
						// Both halves include the midpoint as a bound.
						_list.AddRange(MakePriceSubCategory(orgin, high, (high + low) / 2));
						_list.AddRange(MakePriceSubCategory(orgin, (high + low) / 2, low));
					}
				}
				else _list.Add(priceQuery);
			}
			catch (System.Exception e) { }
			return _list;
		}

		#endregion

		#region For Sub Featured Category

		/// <summary>
		/// In the bestseller tree, the list of children is the first element after the parent of
		/// the selected entry. That list is parsed one level down through
		/// LoadSubFeaturedCategoryUl, after the same depth guard as LoadSubCategory.
		/// </summary>
		private IEnumerable<SiteCategory> LoadSubFeaturedCategory(string categoryName, string url, int level, int maxdepth, Action<double> report)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			if((maxdepth > 0 && level+1 > maxdepth) || IsStopRequested) return _list;
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				HtmlNode zgBrowseRoot = body.SelectSingleNode(@".//*[@id =""zg_browseRoot""]");
				if (zgBrowseRoot != null)
				{
					HtmlNode selected = zgBrowseRoot.SelectSingleNode(".//*[@class = \"zg_selected\"]");
					if(selected != null && selected.ParentNode != null && selected.ParentNode.NextSibling != null)
					{
						HtmlNode nextNode = selected.ParentNode.NextSibling;
						// Text and comment siblings are skipped. Reaching the end without an
						// element leaves nothing to parse.
						while(nextNode.NodeType != HtmlNodeType.Element) {
							nextNode = nextNode.NextSibling;
							if(nextNode == null) break;
						}
						if(nextNode != null)
                            _list.AddRange(LoadSubFeaturedCategoryUl(nextNode, categoryName, level, (delta)=>{ if(report != null) report(delta); }));
					}
				}
			}
			catch(System.Exception e) {}
			return _list;
		}
		#endregion

        /// <summary>
        /// Builds categories from a provider's refinements panel. A categoryRefinementsSection
        /// gives one category named after its first h2, with children from every list. Otherwise
        /// each direct h2 becomes a category, with children read from the list at the same index.
        /// </summary>
        private IEnumerable<SiteCategory> LoadRefinedCategory(string url, int level, int maxdepth, Action<double> report)
        {
			List<SiteCategory> _list = new List<SiteCategory>();
			try
			{
				HtmlDocument doc = htmldoc.Get(ref url, Encoding);
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				IEnumerable<HtmlNode> departmentRange = body.SelectNodes(".//div").Where(d => d.Id != null && d.Id.Equals("refinements"));
				if (departmentRange != null && departmentRange.Count() == 1)
				{
					HtmlNode _department = departmentRange.First();

					if (_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]") != null &&
						_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]/ul") != null)
					{
						HtmlNode[] temp = _department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]").SelectNodes(@"./h2").ToArray();
						SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level);
						category["name"] = HtmlDoc.Decode(temp[0].InnerText);
						category["url"] = url;
						_list.Add(category);

						HtmlNodeCollection c = _department.SelectNodes(@"./div[@class = ""categoryRefinementsSection""]/ul");
						foreach (HtmlNode ul in c)
						{
							foreach (SiteCategory s in LoadSubCategoryUl(ul, string.Empty, level, (delta) =>
								{
									if (report != null)
										report(delta);
								}))
							{
								category.AppendChild(s);
							}
						}
					}
					else
					{
						HtmlNode[] _h2Array = _department.SelectNodes(@"./h2").Where(h => h.ParentNode.Equals(_department)).ToArray();
						HtmlNode[] _ulArray = _department.SelectNodes(@"./ul").Where(ul => ul.ParentNode.Equals(_department)).ToArray();

						for (int i = 0; i < _h2Array.Count(); i++)
						{
							SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level);
							category["name"] = HtmlDoc.Decode(_h2Array[i].InnerText);
							// Only the first heading gets the page URL; the later headings carry
							// no URL.
							if(i == 0) category["url"] = url;

							// Headings and lists are paired by index. Fewer lists than headings
							// throws IndexOutOfRangeException into the catch, keeping the
							// categories already added.
							foreach(HtmlNode li in _ulArray[i].SelectNodes("./li"))
							{
								SiteCategory sub = new SiteCategory(_CategoryNodeDoc, "L" + (level+1));
								string ccount = HtmlDoc.Decode(li.InnerText.Trim());
								sub["count"] = GetCategoryCount(ref ccount);
								sub["name"] = ccount.Trim();
								string href = li.SelectSingleNode(@"./a[@href]").Attributes["href"].Value;
								sub["url"] = (isUrl(HtmlDoc.Decode(href)) ? HtmlDoc.Decode(href) : Site + HtmlDoc.Decode(href));
								category.AppendChild(sub);
							}
							_list.Add(category);
						}
					}
				}
			}
			catch(System.Exception e) {}
			return _list;
        }

		/// <summary>
		/// Reads the refinements panel of url and returns the items matching categoryName,
		/// recursing below level until maxdepth. Unlike Division, every department heading with
		/// lists is used, not just the first.
		/// </summary>
		private IEnumerable<SiteCategory> LoadSubCategory(string categoryName, string url, int level, int maxdepth, Action<double> report)
		{
			List<SiteCategory> _list = new List<SiteCategory>();
			if((maxdepth > 0 && level+1 > maxdepth) || IsStopRequested) return _list;
			switch(Area)
			{
			case Nation.France:
				// Brings French names into the site's form, so "Jeux et Jouets" becomes "Jeux &
				// Jouets". Japan gets the full-width ampersand instead.
				categoryName = categoryName.Replace("et", "&");
				break;
			case Nation.Japan:
				categoryName = categoryName.Replace("&", "＆");
				break;
			}
			HtmlDocument doc = htmldoc.Get(ref url, Encoding);
			try
			{
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				// The lookup uses the name after the nation substitution above, so table keys must
				// be in that form.
				if(_sReplaceCategoryName.ContainsKey(categoryName) && _sReplaceCategoryName[categoryName].ContainsKey(Area))
				    categoryName = categoryName.Replace(categoryName, _sReplaceCategoryName[categoryName][Area]);
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				IEnumerable<HtmlNode> departmentRange = body.SelectNodes(".//div").Where(d => d.Id != null && d.Id.Equals("refinements"));
				if (departmentRange != null && departmentRange.Count() == 1)
				{
					HtmlNode _department = departmentRange.First();
					HtmlNode[] _h2Array = _department.SelectNodes(@"./h2").Where(h => h.ParentNode.Equals(_department)).ToArray();
					HtmlNode[] _ulArray = _department.SelectNodes(@"./ul").Where(ul => ul.ParentNode.Equals(_department)).ToArray();

					if (_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]") != null &&
						_department.SelectSingleNode(@"./div[@class = ""categoryRefinementsSection""]/ul") != null)
					{
						HtmlNodeCollection c = _department.SelectNodes(@"./div[@class = ""categoryRefinementsSection""]/ul");
						foreach (HtmlNode ul in c)
						{
							_list.AddRange(LoadSubCategoryUl(ul, categoryName, level, (delta) => { if (report != null) report(delta); }));
						}
					}
					else
					{
						for (int i = 0; i < _h2Array.Count(); i++)
						{
							if (_chkIsDepartment(_h2Array[i].InnerText))
							{
								var temp = _ulArray.Where(u => 
									// a child of the element is after start position of of the node
									u.StreamPosition >= _h2Array[i].StreamPosition &&
									// a child of the element is before start position of of the next node
									((i + 1 < _h2Array.Count() &&
										u.StreamPosition <= _h2Array[i + 1].StreamPosition) ||
										(i + 1 >= _h2Array.Count() &&
											u.StreamPosition <= _department.StreamPosition + _department.InnerHtml.Length)
									) &&
									// Must be a visable element
									(!u.Attributes.Contains("style") ||
										(u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))
									));
								if(temp.Count() > 0)
								{
									HtmlNode ul = temp.ToArray()[0];
									for(int j = 1; j<temp.Count(); j++)
									{
										foreach(var clone in temp.ToArray()[j].ChildNodes)
											ul.AppendChild(clone);
									}

									_list.AddRange(LoadSubCategoryUl(ul, categoryName, level, (delta) => {
										if (report != null) report(delta / temp.Count());
									}));
								}
							}
						}
					}
				}
			}
			catch(System.Exception e) {}
			// Relese unused resources
			GC.Collect();
			return _list;
		}

		/// <summary>
		/// Scrapes a listing URL sorted by start date and reads pages in parallel, up to four times
		/// the usual degree. Only links in small spans whose href contains the seller tag become
		/// brief records. 100 results at 24 per page give 100/24 + 1 = 5 pages.
		/// </summary>
		public List<Record> Scrap(string url, string sellerId = "", string sellerName = "")
		{
			NewRequst();
			List<Record> _Result = new List<Record>();
			try
			{
				// The sort parameter is appended only once.
				if (!url.Contains("&sortBy=StartDateDesc"))
					url += "&sortBy=StartDateDesc";
				HtmlDocument doc = htmldoc.Get(url);
				if(doc == null || doc.DocumentNode == null) throw new Exception();
				HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				#region Check result bumber of page
				int numberPerPage = 0;
				ResultNum = GetResultNum(body, out numberPerPage);
				if(ResultNum == 0)
				{
					ProgressChanged(100, null);
					return _Result;
				}
				// Searching page by page
				else
				{
					// A zero per-page count with a positive total throws DivideByZeroException,
					// caught below, and the result is empty.
					int Pages = (int)(ResultNum / numberPerPage) + 1;
					Parallel.For(1, Pages+1, new ParallelOptions()
					{
						MaxDegreeOfParallelism = Math.Min(Pages, MaxDegreeOfParallelism*4),
					},
					(page, state) =>
					{
						string newUrl = url + string.Format("&page={0}", page);
						try
						{
							HtmlDocument doc1 = htmldoc.Get(newUrl);
							if(doc == null || doc.DocumentNode == null) throw new Exception();
							HtmlNodeCollection links = doc1.DocumentNode.SelectNodes(@".//span[@class = ""small""]/a[contains(@href,""example_seller_tag"")]");
							if (links != null && links.Count > 0)
							{
								foreach (HtmlNode link in links)
								{
									string href = Site + HtmlDoc.Decode(link.Attributes["href"].Value);
									string asin = AmazonRecord.GetAsinFromUrl(new Uri(href));
									if(!asin.Equals(""))
									{
										using (AmazonRecord rec = new AmazonRecord((ISearch)this, asin, Area, href))
										{
											rec.GetBrief(link);
											lock (_Result)
												_Result.Add((Record)rec);
											ProgressChanged(ResultNum, rec);
										}
									}
								}
							}
						}
						catch(System.Exception e) {}
					});
				}
				#endregion
			}
			catch (System.Exception e) {}
			return _Result;
		}

		/// <summary>
		/// WishList ASIN 
		/// </summary>
		/// <param name="urlToScrape">爬取网址</param>
		public IEnumerable<string> ScrapeWishList(string urlToScrape)
		{
			// The download and matching start only when enumeration begins, and the page is always
			// decoded as SHIFT-JIS. Each "/dp/X/" match yields X, repeats included.
			string _htmljp;
			htmldoc.DownloadHtml(urlToScrape, "SHIFT-JIS", out _htmljp, "");
			MatchCollection mc = Regex.Matches(_htmljp, WishListRegex);
			foreach (Match m in mc)
				yield return m.Groups[1].Value;
		}

		#region Parse ResultNum
		/// <summary>
		/// Reads the Japanese count text in three forms. "検索結果12345件中1-24件" splits into 12345, 1
		/// and 24, giving total 12345 and 24 per page. The "から/まで" form splits the same way.
		/// "24件の検索結果を表示" sets both values to 24.
		/// </summary>
		private static int ParseResultNumInJa(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				Match m = Regex.Match(answer.ToLower(), "検索結果[0-9 ]*件中[0-9 ]*-[0-9 ]*件");
				if(m.Success)
				{
					string[] strArray = answer.Split(new string[] { "検索結果", "件中", "-", "件" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[0]);
					numberPerPage = int.Parse(strArray[2]) - (int.Parse(strArray[1]) - 1);
				}
				else if(answer.Contains("から") && answer.Contains("まで"))
				{
					string[] strArray = answer.Split(new string[] { "検索結果", "件中", "件から", "件までを表示" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[0]);
					numberPerPage = int.Parse(strArray[2]) - (int.Parse(strArray[1]) - 1);
				}
				else
				{
					string[] strArray = answer.Split(new string[] { "件の検索結果を表示" }, StringSplitOptions.RemoveEmptyEntries);
					numberPerPage = total = int.Parse(strArray[0]);
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		/// <summary>
		/// "1-16of2345results" splits into 1, 16 and 2345, giving total 2345 and 16 - (1 - 1) = 16
		/// per page. If that form is absent, "16results" sets both to 16. Digits missing before
		/// "results" make int.Parse throw, and the method returns 0.
		/// </summary>
		private static int ParseResultNumInEn(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				Match m = Regex.Match(answer.ToLower(), "[0-9 ]*-[0-9 ]*of[0-9,]*results");
				if(m.Success)
				{
					string[] strArray = m.Value.Replace("results", "").Trim().Split(new string[] { "-", "of" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[2]);
					numberPerPage = int.Parse(strArray[1]) - (int.Parse(strArray[0]) - 1);
				}
				else // topBar resultCount
				{
					m = Regex.Match(answer, "[0-9 ]*results");
					if(m.Success)
					{
						string newResult = m.Value.Replace("results", "").Trim();
						numberPerPage = total = int.Parse(newResult);
					}
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		/// <summary>
		/// "1-24di3.456risultati" splits into 1, 24 and 3.456, and the dots are dropped to give
		/// total 3456 with 24 per page. The fallback "Mostra24risultati" sets both to 24.
		/// </summary>
		private static int ParseResultNumInIt(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				Match m = Regex.Match(answer, "[0-9 ]*-[0-9 ]*di.*?risultati");
				if(m.Success)
				{
					string[] strArray = m.Value.Split(new string[] { "-", "di", "risultati" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[2].Replace(".", ""));
					numberPerPage = int.Parse(strArray[1]) - (int.Parse(strArray[0]) - 1);
				}
				else // topBar resultCount
				{
					m = Regex.Match(answer, "Mostra[0-9 ]*risultati");
					if(m.Success)
					{
						string[] strArray = m.Value.Split(new string[] { "Mostra", "risultati" }, StringSplitOptions.RemoveEmptyEntries);
						numberPerPage = total = int.Parse(strArray[0]);
					}
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		/// <summary>
		/// "显示：1-16条，共2345条" splits into 1, 16 and 2345. The full-width comma survives
		/// GetResultNum's stripping and stays part of the delimiter. The fallback "显示所有16个结果" sets
		/// both to 16.
		/// </summary>
		private static int ParseResultNumInCh(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				Match m = Regex.Match(answer, "显示：[0-9 ]*-[0-9 ]*条，共[0-9,]*条");
				if(m.Success)
				{
					string[] strArray = m.Value.Split(new string[] { "显示：", "-", "条，共", "条" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[2]);
					numberPerPage = int.Parse(strArray[1]) - (int.Parse(strArray[0]) - 1);
				}
				else // topBar resultCount
				{
					m = Regex.Match(answer, "显示所有[0-9 ]*个结果");
					if(m.Success)
					{
						string[] strArray = m.Value.Split(new string[] { "显示所有", "个结果" }, StringSplitOptions.RemoveEmptyEntries);
						numberPerPage = total = int.Parse(strArray[0]);
					}
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		/// <summary>
		/// "1-16von2.345Ergebnissen" gives total 2345 and 16 per page. Failing that, the method
		/// tries "16Ergebnisse" and then "16Treffer", each setting both values.
		/// </summary>
		private static int ParseResultNumInDe(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				Match m = Regex.Match(answer, "[0-9 ]*-[0-9 ]*von[0-9\\.]*Ergebnissen");
				if(m.Success)
				{
					string[] strArray = m.Value.Split(new string[] { "-", "von", "Ergebnissen" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[2].Replace(".", ""));
					numberPerPage = int.Parse(strArray[1]) - (int.Parse(strArray[0]) - 1);
				}
				else
				{
					m = Regex.Match(answer, "[0-9]+Ergebnisse");
					if(m.Success)
					{
						string[] strArray = m.Value.Split(new string[] { "Ergebnisse" }, StringSplitOptions.RemoveEmptyEntries);
						numberPerPage = total = int.Parse(strArray[0]);
					}
					else
					{
						m = Regex.Match(answer, "[0-9 ]+Treffer");
						if(m.Success)
						{
							string[] strArray = m.Value.Split(new string[]{"Treffer"}, StringSplitOptions.RemoveEmptyEntries);
							numberPerPage = total = int.Parse(strArray[0]);
						}
					}
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		private static int ParseResultNumInFr(string answer, out int numberPerPage)
		{
			int total = 0;
            numberPerPage = total = 0;
			try
			{
				// Non-breaking spaces are removed first. "1-16sur2345" splits into 1, 16 and 2345,
				// and the split token "sultats" also cuts a trailing results word.
				Match m = Regex.Match(answer.Replace("\u00A0", ""), "[0-9]*-[0-9]*sur[0-9]*");
				if(m.Success)
				{
					string[] strArray = m.Value.Split(new string[] { "sultats", "-", "sur" }, StringSplitOptions.RemoveEmptyEntries);
					total = int.Parse(strArray[2].Replace(".", ""));
					numberPerPage = int.Parse(strArray[1]) - (int.Parse(strArray[0]) - 1);
				}
				else
				{
					m = Regex.Match(answer, "[0-9]+sultats");
					if(m.Success)
					{
						string[] strArray = m.Value.Split(new string[] {"sultats"}, StringSplitOptions.RemoveEmptyEntries);
						numberPerPage = total = int.Parse(strArray[0]);
					}
				}
			}
			catch (System.Exception e) {}
			return total;
		}

		#endregion

		/// <summary>
		/// Returns null when the provider's storefront shows no results. Otherwise it returns the
		/// refined category tree from level 1, with progress reports serialized under _myLock.
		/// </summary>
		public override IEnumerable<SiteCategory> Division(Provider provider, Action<double> report)
		{
			Uri productsList;
			if (!_ProviderExisted(provider, out productsList))
				return null;
			return LoadRefinedCategory(productsList.AbsoluteUri, 1, MaxDepth, (delta) =>
			{
				lock (_myLock)
					report(delta);
			});
		}

		/// <summary>
		/// Fills the provider URL template with the nation's marketplace id and the provider name.
		/// It tries up to 10 times to switch to the alternate layout, waits 2 seconds, then counts
		/// results. A nonzero total sets productsList, resolved against Site, and returns true; any
		/// failure returns false.
		/// </summary>
		private bool _ProviderExisted(Provider provider, out Uri productsList)
		{
			bool existed = false;
			string url = string.Format(_ProviderUrlRoot, AmazonMWS.AmazonMWS.MaretPlaceID[Area], provider.Name);
			productsList = null;
			try
			{
				int time = 0;
				int numberPerPage = 0;
				int total = 0;
				string oldUrl = url;
				// Raises UserAgent.Interval tenfold for the lookups in this block. The finally
				// restores it even when a lookup throws.
				UserAgent.Interval *= 10;
				try
				{
					do
					{
						url = switchToBriefUrl(oldUrl);
						time++;
					} while (url.Equals(oldUrl) && time < 10);
					Thread.Sleep(2000);
					HtmlDocument doc = htmldoc.Get(url);
					if (doc == null || doc.DocumentNode == null) throw new Exception();
					HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
					total = GetResultNum(body, out numberPerPage);
					if (total != 0)
					{
						productsList = new Uri(new Uri(Site), url);
						existed = true;
					}
				}
				finally
				{
					UserAgent.Interval /= 10;
				}
			}
			catch (System.Exception e) {}
			return existed;
		}

	}
}
