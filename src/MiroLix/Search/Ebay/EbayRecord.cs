/*
 * Turns one eBay search-result entry and its item page into the fields of a Record. GetBrief reads
 * link, name and price from a result node through a chain of fallback selectors, then strips the
 * query string from the link. RefreshDetails loads that link and fills item number, UPC,
 * condition, description, category, price, seller and images, and can also request a shipping
 * cost. Two static flags, shared by all instances, choose the price source and whether shipping is
 * fetched. GetExtendedInfo copies the gathered fields into the info dictionary, so it only gives
 * full results after the other two have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using MiroLix;
using MiroLix.Net;
using MiroLix.Diagnostics;
using MiroLix.Search.HtmlParser;
using MiroLix.Json;

namespace MiroLix.Search.Ebay
{
	public class EbayRecord : Record
	{
		/// <summary>
		/// When true, RefreshDetails reads the price only from the prcIsum element; when false it
		/// prefers the converted price in prcIsumConv.
		/// </summary>
		public static bool	OnlyUseAreaCurrency	= false;
		/// <summary>
		/// Defaults to true, which makes RefreshDetails skip the extra shipping request.
		/// </summary>
		public static bool	NotGetShipment		= true;
		private Provider	_seller				= new Provider();
		private string		_jpnPrice			= string.Empty;
		private string		_ships2				= string.Empty;
		private string		_zipCode			= string.Empty;
		private string		_ships2Code			= string.Empty;

		/// <summary>
		/// Placeholders are {0} item number, {1} country code, {2} callback name and {3} zip code,
		/// matching the argument order in _GetShippingCost.
		/// </summary>
		private string		_QueryShipment		= "http://www.ebay.com/itm/getrates?item={0}&quantity=&country={1}&zipCode={3}&co=0&cb={2}";

		public EbayRecord( ISearch engine) : base( engine)
		{
		}

		/*- ---------------------------------------------------------
		 * コンストラクタ
		 * @param in engine 検索エンジン
		 * @param in category カテゴリー
		 * ---------------------------------------------------------*/
		public EbayRecord( ISearch engine, string category): this( engine)
		{
			_category = category;
		}

		/*- ---------------------------------------------------------
		 * 検索結果一件を解析し、情報を取得する
		 * @param in node HTML
		 * ---------------------------------------------------------*/
		public override bool GetBrief( HtmlNode node)
		{
			try {
				// 価格、名前以外の小さい枠組みに取得する。 class="ittl"
				foreach ( var d in node.SelectNodes( ".//div").Where( (d) => { return d.Attributes.Contains( "class") && d.Attributes["class"].Value.Equals( "ittl") && ( d.SelectSingleNode( ".//a") != null);})) {
					var a = d.SelectSingleNode( ".//a");
					if( a.Attributes.Contains( "itemprop") && a.Attributes["itemprop"].Value.Equals( "name") && a.Attributes.Contains( "title")) {
						_link = a.Attributes["href"].Value;
						_name = HtmlDoc.Decode( a.InnerText.Trim());
						break;
					}
				}
				// Takes the trimmed text of the first div with itemprop "price"; the later steps
				// fill the price only if this found nothing.
				foreach ( var d in node.SelectNodes( ".//div").Where( (d) => { return d.Attributes.Contains( "itemprop") && d.Attributes["itemprop"].Value.Equals("price");})) {
					_price = d.InnerText.Trim();
					break;
				}

				// 詳細リンク
				var _link_elements = ( node.SelectSingleNode( ".//a[@itemprop=\"url\"]") != null) ? node.SelectSingleNode( ".//a[@itemprop=\"url\"]") : node.SelectSingleNode( ".//div[@class=\"imgWr\"]/a");
				// Each fallback below writes only a field that is still empty, so the earliest
				// selector that succeeds wins.
				if( _link.Equals( string.Empty) && _link_elements != null)
					_link = HtmlDoc.Decode( _link_elements.Attributes["href"].Value);

				// リンクの名前
				var _name_elements = node.SelectSingleNode( ".//a[@itemprop=\"name\"]");
				if( _name.Equals( string.Empty) && _name_elements != null)
					_name = HtmlDoc.Decode( _name_elements.InnerText).Trim();

				// 現在価格
				var _price_elements = node.SelectSingleNode( ".//span[@itemprop=\"price\"]");
				if( _price.Equals( string.Empty) && _price_elements != null)
					_price = _price_elements.InnerText.Trim();

				// 詳細 gvtitle lvtitle
				if( _name.Equals( string.Empty) || _link.Equals( string.Empty)) {
					var feed = ( node.SelectSingleNode( ".//*[starts-with(@class,\"lvtitle\")]/a[@href]") != null) ? node.SelectSingleNode( ".//*[starts-with(@class,\"lvtitle\")]/a[@href]") : node.SelectSingleNode( ".//*[starts-with(@class,\"gvtitle\")]//a[@href]");
					if( feed != null) {
						// Joins only the direct text children of the anchor, so text inside nested
						// elements is left out of the name.
						_name = string.Join( "", feed.ChildNodes.Where( (t) => { return t.NodeType == HtmlNodeType.Text;}).Select( (t) => { return t.InnerText;}).ToList());
						_link = feed.Attributes["href"].Value;
					}
				}
			}
			catch( Exception e) {
				// Parse errors are logged and swallowed, and any fields set before the error are
				// kept.
				Debug.WriteLine( e.ToString());
			}
			finally {
				// Runs even after an exception, so a link like "…/itm/123?hash=x" becomes
				// "…/itm/123".
				if( _link.Contains( "?"))
					_link = _link.Substring( 0, _link.IndexOf( "?"));
			}
			return base.GetBrief( node);
		}

		/*- ---------------------------------------------------------
		 * 情報を更新する
		 * ---------------------------------------------------------*/
		public override bool RefreshDetails()
		{
			// Becomes true only once a price has been read and the area and currency check below
			// passes.
			bool bRet = false;
			try {
				// Fetches the item page from the link cleaned up by GetBrief; a failed fetch
				// throws into the catch below, and the method returns false.
				var html = htmldoc.GetAutoEncodingOff( _link, "UTF-8");
				if( (html == null) || (html.DocumentNode == null))
					throw new Exception();

				var _body = html.DocumentNode.SelectSingleNode( "//html[1]//body[1]");

				var divs =  _body.SelectNodes( ".//div");
				// Item number, UPC, condition and description are read only when this description
				// container exists.
				var feed = _body.SelectSingleNode( ".//div[@id = \"vi-desc-maincntr\"]");
				if( feed != null) {
					var node = feed.SelectSingleNode( ".//div[contains(@class, \"u-flL iti-act-num\")]");
					if( node != null) {
						Regex reg = new Regex( "[0-9]*");
						var m = reg.Match( node.InnerText.Replace( "\n", ""));
						if( m.Success == true) {
							ID[Code.OTHER] = m.Value;
						}
					}

					if( _body.SelectNodes( ".//td[@class = \"attrLabels\"]") != null) {
						// The UPC value sits in the next element after the label cell; the loop
						// below skips whitespace text nodes between the cells.
						var label = _body.SelectNodes( ".//td[@class = \"attrLabels\"]").Where( (i) => { return	i.InnerText.Contains( "UPC:");});
						if( label != null &&label.Count() > 0) {
							var sibling = label.First().NextSibling;
							while( sibling.NodeType != HtmlNodeType.Element)
								sibling = sibling.NextSibling;
							ID[Code.UPC] = sibling.InnerText.Trim();
						}
					}

					node = _body.SelectSingleNode( ".//div[@id = \"vi-itm-cond\"]");
					if( node != null) {
						_condition = HtmlDoc.Decode( node.InnerText);
					}

					// Description
					foreach( var div in divs) {
						if(  div.Attributes.Contains( "class") && div.Attributes["class"].Value.Equals( "itemAttr")) {
							_reserveInfo[2] = div.InnerHtml;
							_description =  HtmlDoc.Decode( div.InnerText.Trim());
							// javascriptだったりコメントだったり・・。
							Regex reg = new Regex( "<!--[^-][^-][^>]*-->");
							foreach( Match m in reg.Matches( _description))
								_description = _description.Replace( m.Value, "");
							reg = new Regex( "\n+");
							foreach( Match m in reg.Matches( _description))
								_description = _description.Replace( m.Value, " ");
							break;
						}
					}
				}
				// Category is the text of the last link (or list item) in the single td with this
				// id; see _GetCategory.
				_category = _GetCategory( _body.SelectNodes( ".//td"), "vi-VR-brumb-lnkLst");

				// 価格
				if( OnlyUseAreaCurrency) {
					var priceseed = _body.SelectSingleNode( ".//span[@id = \"prcIsum\"]");
					_price = ( priceseed != null) ? priceseed.InnerText.Trim() : string.Empty;
				}
				else {
					feed = _body.SelectSingleNode( ".//div[@id = \"prcIsumConv\"]");
					if( feed != null && feed.SelectSingleNode( "./span") != null) {
						var span = feed.SelectSingleNode( "./span");
						// Uses the first child of the span, with the "Approximately " prefix
						// removed; if the span is missing, it falls back to the raw prcIsum text.
						_price = span.FirstChild.InnerText.Replace( "Approximately ", "");
					}
					else {
						feed = _body.SelectSingleNode( ".//*[@id = \"prcIsum\"]");
						if( feed != null) 
							_price = feed.InnerText;
					}
				}
				// An empty price leaves bRet false, and seller, images and shipping are not read.
				if( _price.Length != 0) {
					// Outside the US area any price is accepted; in the US area the upper-cased
					// price must contain "US", e.g. "US $12.00".
					if( ( Engine.Area != Nation.UnitedStates) || _price.ToUpper().Contains( "US")) {
						_GetSellerId( _body);

						// 画像
						_GetImageUrl( _body.InnerHtml);

						// ユーザー登録配送先
						if( !NotGetShipment)
							_GetShipmentCost( _body);

						bRet = true;
					}
				}
			}
			catch( Exception e) {
				Debug.WriteLine( _link, "[Details]:");
				Debug.WriteLine( e.ToString());
			}
			return bRet;
		}

		/*- ---------------------------------------------------------
		 * 出品者取得
		 * ---------------------------------------------------------*/
		private void _GetSellerId( HtmlNode _body)
		{
			try {
				// Tries the seller link in a div whose class is exactly "mbg", then in one whose
				// class starts with "mbg".
				var feed = _body.SelectSingleNode( ".//div[@class = \"mbg\"]/a[@href and @title]");
				if( feed != null) {
					_seller.ID = feed.Attributes["title"].Value;
					_seller.Name = HtmlDoc.Decode( feed.InnerText);
				}
				else {
					var feed2 = _body.SelectSingleNode( ".//div[starts-with(@class ,\"mbg\")]/a[@href and @title]");
					if( feed2 != null) {
						_seller.ID = HtmlDoc.Decode( feed2.Attributes["title"].Value);
						_seller.Name = HtmlDoc.Decode( feed2.InnerText);
					}
				}
				// When the title holds a colon, the second non-empty piece becomes the ID, e.g.
				// "Member id: abc" gives "abc".
				var words = _seller.ID.Split( new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
				if( words.Count() > 1) {
					_seller.ID = HtmlDoc.Decode( words[1]).Trim();	// U_読み込んだ時に_をつけてしまうので
				}
			}
			catch( Exception e) {
				Debug.WriteLine( e.ToString());
			}
		}

		/*- ---------------------------------------------------------
		 * 送料取得
		 * ---------------------------------------------------------*/
		private void _GetShipmentCost( HtmlNode _body)
		{
			var feed = _body.SelectSingleNode( ".//div[@id = \"shipsTo\"]");
			if( feed != null) {
				// Strips the "Ships to:" label, leaving the list of destinations.
				_ships2 = HtmlDoc.Decode( feed.InnerText).Trim().Replace( "Ships to:", "").Trim();
				// Code "104" is set only when the page also has the shCountry selector.
				if( _ships2.Contains( "Worldwide") || _ships2.Contains( "Asia") || _ships2.Contains( "Japan")) {
					if( _body.SelectSingleNode( ".//select[@id =\"shCountry\"]") != null)
						_ships2Code = "104";
				}
				else if( _ships2.Contains( "United States") || _ships2.Contains( "America")) {
					_ships2Code = "1";
					_zipCode = "97224";		// OR
				}
				else {
					// Other destinations are only logged, and no cost is requested for them.
					Debug.WriteLine( _ships2, "Debug");
				}
				// Needs both a country code and an item number from RefreshDetails; otherwise
				// _shipping.Cost keeps its earlier value.
				if( (_ships2Code.Length > 0) && (ID[Code.OTHER].Length > 0) ) {
					_shipping.Cost = _GetShippingCost( ID[Code.OTHER], _ships2Code, _zipCode);
				}
			}
		}

		/*- ---------------------------------------------------------
		 * JavascriptのAjaxで取得される値。DOMからクリックして取りに行くのが正しいやり方。
		 * ---------------------------------------------------------*/
		private string _GetShippingCost( string itemnumber, string countryCode, string zipCode = "")
		{
			// The same callback name is sent in the URL and then stripped from the response.
			string strCallback	= "jQuery17006951390905305743_1371445817816";
			string url			= string.Format( _QueryShipment, itemnumber, countryCode, strCallback, zipCode);

			// Returned unchanged when the request, the JSON parse or the lookup fails.
			string strRet		= "Contact the seller";
			try {
				// The response is JSONP: removing the "callback(" prefix and the trailing ')'
				// leaves JSON for the parser.
				var dic = JsonParser.FromJson( htmldoc.GetJavascript( url, "text/javascript, application/javascript, application/ecmascript, application/x-ecmascript, */*; q=0.01", _link, new List<string>() { "X-Requested-With: XMLHttpRequest"}).Replace( strCallback + "(", "").TrimEnd( new char[] { ')' }));
				// shippingSummary holds an HTML fragment, and its fshippingCost span gives the
				// cost text.
				if( dic.ContainsKey( "shippingSummary")) {
					var html = new HtmlDocument();
					html.LoadHtml( dic["shippingSummary"] as string);
					if( (html == null) || (html.DocumentNode == null))
						return strRet;
					var node = html.DocumentNode.SelectSingleNode( ".//span[@id = \"fshippingCost\"]");
					if( node != null) {
						strRet = HtmlDoc.Decode( node.InnerText);
					}
				}
			}
			catch( Exception e) {
				Debug.WriteLine( e.ToString());
			}
			return strRet;
		}

		/*- ---------------------------------------------------------
		 * 画像のURLを取得します。
		 * @param in html	解析するHTML
		 * @return			画像URLの数
		 * ---------------------------------------------------------*/
		private int _GetImageUrl( string html)
		{
			// Matches "displayImgUrl":"http:..." pairs in the raw page HTML, so only http URLs are
			// found.
			Regex reg = new Regex( "\"displayImgUrl\":\"http:[^\\\"]*\"");
			foreach( Match items in reg.Matches( html)) {
				// \u002 → /になおす。
				string[] line = items.Value.Split( new char[] { '"'}, StringSplitOptions.RemoveEmptyEntries );
				string url = line[line.Length - 1].Replace( "\\u002F", "/");
				if( url.Contains( "?")) {
					url = url.Substring( 0, url.IndexOf( "?")); // 取得オプションの省略
				}
				// Each URL is added once, and only if a request for it returns 200 OK, which costs
				// one HTTP request per new URL.
				if( !_imageUri.Contains( url) && (HttpClientEx.GetStatusCode( url) == HttpStatusCode.OK)) {
					_imageUri.Add( url);
				}
			}
			// The count includes images added by earlier calls.
			return _imageUri.Count;
		}

		/*- ---------------------------------------------------------
		 * TOPの"<"区切りのカテゴリーを取得
		 * ---------------------------------------------------------*/
		private string _GetCategory( HtmlNodeCollection tds, string aspect)
		{
			string ret = string.Empty;
			// Exactly one td must carry the id; none or several give an empty string.
			var catego = tds.Where( (d) => { return d.Id != null && d.Id.Equals( aspect); }).ToArray();
			try {
				if( catego.Count() == 1) {
					// Links are preferred over list items, and the last one's text is taken as the
					// most specific breadcrumb.
					var cs = catego[0].SelectNodes( ".//a") == null ? catego[0].SelectNodes( ".//li") : catego[0].SelectNodes( ".//a");
					if( cs != null && cs.Count > 0) {
						ret = cs[cs.Count - 1].InnerText;
					}
				}
			}
			catch( Exception e) {
				Debug.WriteLine( e.ToString());
			}
			return ret;
		}

		/*- ---------------------------------------------------------
		 * 拡張情報取得
		 * ---------------------------------------------------------*/
		public override bool GetExtendedInfo( out IDictionary<string, string> reference)
		{
			_info["Name"]		= _name;
			// Takes the first non-empty of ISBN, UPC and the item number read from the page.
			_info["Number"]		= ( ID[Code.ISBN].Length > 0) ? ID[Code.ISBN] : ( ID[Code.UPC].Length > 0) ? ID[Code.UPC] : ID[Code.OTHER];
			_info["Image"]		= ( _imageUri.Count > 0) ? _imageUri[0] : string.Empty;
			_info["URL"]		= _link;
			_info["Condition"]	= _condition;
			_info["Seller"]		= _seller.ID;
			// Shipping is written only if the "Shipping" key is already in _info.
			if( _info.ContainsKey( "Shipping"))
				_info["Shipping"]	= _shipping.Cost;
			_info["Price"]		= _price;
			return base.GetExtendedInfo( out reference);
		}
	}
}
