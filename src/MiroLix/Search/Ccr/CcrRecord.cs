/*
 * Builds one product record from the pages of the site held by Engine.Site. GetBrief reads the
 * name, link, numeric goods ID, price and artist from one search-result node. GetDetails stores
 * the page URI and calls RefreshDetails, which loads that page and reads the same fields again.
 * RefreshDetails then fills _info from the goodsdata table, the description block and the track
 * list that _GetAlbumn loads by goods ID. GetExtendedInfo hands back that _info dictionary, so
 * RefreshDetails must run first for it to hold page data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiroLix.Search.HtmlParser;
using MiroLix.Search.YesAsia;
using MiroLix.Net;

namespace MiroLix.Search.Ccr
{
	class CcrRecord : Record
	{
		private IDictionary<string,YesAsia.YesAsia> _yesasiaSearch = new Dictionary<string,YesAsia.YesAsia>() { {"ja", new YesAsia.YesAsia("ja")}, {"en", new YesAsia.YesAsia("en")}};
		private IDictionary<string,List<Record>> _yesasiaRecord = new Dictionary<string,List<Record>>() { {"ja", new List<Record>()}, {"en", new List<Record>()}};
		private string _artist = string.Empty;

		/// <summary>
		/// Query path for the track-list request; _GetAlbumn appends "id=" and the goods ID to it.
		/// </summary>
		private string _Query = "/V3/Block/Article/Track.php?";

		public CcrRecord(ISearch engine) : base(engine) {}

		/// <summary>
		/// Any parse failure is swallowed and the node still goes to base.GetBrief; the only early
		/// false is a link without "goods/".
		/// </summary>
		public override bool GetBrief(HtmlNode node) {
			// 情報
			try {
				var a = node.SelectSingleNode("./div[@class = \"g_article\"]/a");
				_name = a.InnerText.Decode();
				_link = Engine.Site + a.Attributes["href"].Value.Decode();
				// For a link ending in "goods/12345" the match is "goods/12345", so the stored ID
				// is "12345"; a bare "goods/" gives an empty ID.
				Regex rgx = new Regex("goods/[0-9]*");
				Match m = rgx.Match(_link);
				if (!m.Success) return false;
				ID[Code.OTHER] = m.Value.Replace("goods/", string.Empty);
				
				var price = node.SelectSingleNode("./div[@class = \"g_price\"]/b");
				_price= price.InnerText.Replace("NT$:", "").Trim().Decode();
				var artist = node.SelectSingleNode("./div[@class = \"g_artist\"]/a");
				_artist= artist.InnerText.Trim().Decode();
			} catch (Exception) {}
			return base.GetBrief(node);
		}

		/// <summary>
		/// Appends each row of every goodssongs block under a section headed "專輯曲目" to
		/// _reserveInfo[0], each followed by "&lt;br&gt;", so the rows arrive already as HTML
		/// lines.
		/// </summary>
		private void _GetAlbumn(string id) {
			var uri =  Engine.Site + _Query + "id=" + id;
			try {
				var body = htmldoc.Get(uri, "UTF-8", "").DocumentNode;
				if (body.SelectNodes(".//div[@id = \"goodssongs_tablebox\"]") != null) {
					foreach(var section in body.SelectNodes(".//div[@id = \"goodssongs_tablebox\"]")) { // section かもしれない
						if (section.PreviousSibling.InnerText.Equals("專輯曲目")) {
							foreach(var album in section.SelectNodes("./div").Where(i => i.Id.StartsWith("goodssongs"))) {
								foreach(var songs in album.SelectNodes(".//tr")) {
									_reserveInfo[0] += songs.InnerText.Decode() + "<br>";
								}
							}
						}
					}
				}
			} catch (Exception) {}
		}
		
		public override bool GetDetails(Uri uri) {
			_link = uri.AbsoluteUri;
			return RefreshDetails();
		}

		/// <summary>
		/// Returns true only when every step completes; a missing name or artist, a link without
		/// "goods/" or any exception leaves it false.
		/// </summary>
		public override bool RefreshDetails() {
			// 情報
			bool result = false;
			try {
				HtmlDocument doc = htmldoc.Get(_link, "UTF-8", "");
				if (doc == null || doc.DocumentNode == null) throw new Exception();
				var node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
				node = node.SelectSingleNode(".//div[@id = 'center_full']");

				var name = node.SelectSingleNode(".//h1[@itemprop = \"name\"]");
				if (name != null) _name = name.InnerText.Decode();
				Regex rgx = new Regex("goods/[0-9]*");
				Match m = rgx.Match(_link);
				if (!m.Success) return false;
				ID[Code.OTHER] = m.Value.Replace("goods/", string.Empty);
				var price = node.SelectSingleNode(".//div[@class = \"g_price\"]/b");
				if (price != null) _price= price.InnerText.Replace("NT$:", "").Trim().Decode();
				var artist = node.SelectSingleNode(".//div[@class = \"g_artist\"]/*[@itemprop = \"name\"]");
				if (artist != null) _artist= artist.InnerText.Trim().Decode();
				// These early returns skip the _info updates below, so _info keeps whatever it
				// held before.
				if (_artist.Length == 0 || _name.Length == 0) return false;
				
				_GetInfo(node);
				if (node.SelectNodes(".//div[@class = \"goodsabout_detail\"]") != null) {
					foreach(var info1 in node.SelectNodes(".//div[@class = \"goodsabout_detail\"]")) {
						if (info1.PreviousSibling != null && info1.PreviousSibling.InnerText.Equals("專輯簡介")) _description = info1.InnerText.Decode().Replace("\n", "<br>");
					}
				}
				
				if (node.SelectNodes(".//div[@id = \"goodssongs\"]") != null) _GetAlbumn(_id[Code.OTHER]);
				_info["タイトル"] = _name; ;
				_info["アーティスト"] = _artist;
				_info["価格"] = _price;
				_info["在庫有無"] = _stock;
				_info["專輯簡介"] = _description;
				_info["專輯曲目"] = _reserveInfo[0];
				if (_imageUri.Count > 0) _info["画像URL"] = _imageUri[0];
				_info["URL"] = _link;
				// Adds a normalised copy of the barcode that _GetInfo read from the goodsdata
				// table.
				_info["產品條碼(改修)"] = _GetFormatedCode(_info["產品條碼"]);
				result = true;
			} catch (Exception) {}
			return result;
		}

		/// <summary>
		/// A leading "0" is dropped, so "04988" gives "4988"; otherwise a leading "A" before a
		/// digit is dropped, so "A123" gives "123". Any other code, including an empty one, comes
		/// back unchanged.
		/// </summary>
		private string _GetFormatedCode( string code) {
			Regex rgx = new Regex("^0.*");
			Match m = rgx.Match(code);
			if (m.Success) {
				var a = code.IndexOf(m.Value);
				code = code.Substring(1, code.Length - 1);
			} else {
				rgx = new Regex("^A[0-9].*");
				m = rgx.Match(code);
				if (m.Success) {
					int index = code.IndexOf(m.Value);
					code = code.Substring(index + 1, m.Value.Length - 1);
				}
			}
			return code;
		}
		
		/// <summary>
		/// Only header texts that are already keys in _info get a value, and that value is the text
		/// of the next td sibling.
		/// </summary>
		private void _GetInfo(HtmlNode body) {
			var table = body.SelectSingleNode(".//table[@id = \"goodsdata\"]");
			if (table != null) {
				foreach (var th in table.SelectNodes(".//th")) {
					var t = th.InnerText.Replace("：", "");
					if (_info.Keys.Contains(t)) {
						var td = th.NextSibling;
						while (!td.Name.Equals("td")) td = td.NextSibling;
						_info[t] = td.InnerText.Replace("[發行商品]", "").Decode();
					}
				}
				// The checks run in order and each overwrites the last, so if several cart classes
				// appear, the later one wins.
				if (table.SelectSingleNode(".//div[@class = \"g_shopcar\"]") != null) _stock = "有り";
				if (table.SelectSingleNode(".//div[@class = \"g_shopcar_empty\"]") != null) _stock = "無し";
				if (table.SelectSingleNode(".//div[@class = \"g_shopcar_low\"]") != null) _stock = "残り僅か";
				if (table.SelectSingleNode(".//div[@class = \"g_shopcar_stopsell\"]") != null) _stock = "販売停止";
				if (_stock == "") _stock = "未公開";
				var image = table.SelectSingleNode(".//a[@rel = \"Article_BIG\"]");
				if (image != null) _imageUri.Add(image.Attributes["href"].Value.Decode());
			}
		}

		/// <summary>
		/// Ignores the base result: it always returns true and gives back _info in place of the
		/// base reference.
		/// </summary>
		public override bool GetExtendedInfo(out IDictionary<string,string> reference) {
			var ret = base.GetExtendedInfo(out reference);
			reference = _info;
			return true;
		}
	}
}
