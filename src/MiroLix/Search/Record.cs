/*
 * Holds one product found by a search engine: identifier codes, text fields, image and thumbnail
 * links, feature strings, shop offers, shipping cost and an extension dictionary keyed by the
 * engine's column names. Fields are protected and exposed through read-only virtual properties, so
 * subclasses fill them while parsing and callers only read. The base GetBrief overloads only check
 * that name and link were set, and GetDetails and RefreshDetails return false. Dispose empties the
 * collections and, when managed memory is large, forces a collection under a lock shared by all
 * records.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MiroLix.Search.HtmlParser;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using MiroLix.Net;
using MiroLix.Diagnostics;
using System.Xml;
using MiroLix.Geo;

namespace MiroLix.Search {
	/// <summary>
	/// 送付元の属性
	/// </summary>
	[Serializable()]
	public class Record : IRecord, IDisposable {

		/// <summary>
		/// Clears the five collections, leaving the record empty but still usable;
		/// Records.TimerTask calls this right after raising its event, so handlers must read the
		/// data during the event. Any exception is logged and swallowed.
		/// </summary>
		public void Dispose() {
			try {
				_imageUri.Clear();
				_shops.Clear();
				_info.Clear();
				_thumbnailUri.Clear();
				_features.Clear();
				lock (myLock) {
					long v = GC.GetTotalMemory(false);
					// The threshold is 500 * 1024 * 1024 = 524,288,000 bytes; below it no
					// collection is forced. Because myLock is static, only one record at a time
					// measures and collects.
					if (v > (500 * 1024 * 1024)) {
						GC.Collect(0);
						GC.WaitForPendingFinalizers();
						Debug.WriteLine(string.Format("Effect of GC collection:{0:N0}->{1:N0}", v, GC.GetTotalMemory(true)), false, 1, 0);
					}
				}
			}
			catch(Exception ex) {
				Debug.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Matches an optional http, https or ftp scheme and an optional //path of URL characters,
		/// followed by a '.' or '¥' and one or more repetitions of jpg; the field is public and is
		/// read afresh by every SearchImageUrlInText call.
		/// </summary>
		public string JpgUrlregex = @"(https?:|ftp:)?(\/\/[-_.!~*\'()a-zA-Z0-9;\/?:\@&=+\$,%#]+)?[¥.](jpg)+";
		protected HtmlDoc htmldoc = new HtmlDoc(-1);
		protected GeoCoding geo = new GeoCoding();
		/// <summary>
		/// Every code starts present with an empty value, so lookups by code never throw
		/// KeyNotFoundException; an empty string means the code is unknown, which FirstID, Valid
		/// and the Records lookups rely on.
		/// </summary>
		protected IDictionary<Code, string> _id = new Dictionary<Code, string>() {
            { Code.ASIN, string.Empty },
            { Code.ISBN, string.Empty },
			{ Code.EAN, string.Empty },
			{ Code.UPC, string.Empty },
            { Code.OTHER, string.Empty },
        };
		/// <summary>
		/// サイト上のランキング位置
		/// </summary>
		protected string _rank = string.Empty;
		/// <summary>
		/// 商品重量(Kg)
		/// </summary>
		protected string _weight = string.Empty;
		/// <summary>
		/// ブランド
		/// </summary>
		protected string _brand = string.Empty;
		/// <summary>
		/// プロダクト名
		/// </summary>
		protected string _name = string.Empty;
		protected String _link = string.Empty;
		protected string _price = string.Empty;
		protected string _by = string.Empty;
		/// <summary>
		/// プラットフォーム（電子機器）
		/// </summary>
		protected string _platform = string.Empty;
		/// <summary>
		/// モデル（電子機器）
		/// </summary>
		protected string _model = string.Empty;
		/// <summary>
		/// 型番
		/// </summary>
		protected string _model_number = string.Empty;
		
		protected string _item_model_number = string.Empty;
        protected string _manufacturer_reference = string.Empty;
		protected string _description = string.Empty;
		protected string _brief = string.Empty;
		/// <summary>
		/// プロダクトの商品説明
		/// </summary>
		protected string _information = "Not specified";
		protected string _category = string.Empty;
		protected string _associateTag = string.Empty;
		
		protected string _packageQuantity = string.Empty;
		
		protected List<String> _imageUri = new List<String>();
		protected List<String> _thumbnailUri = new List<String>();
		protected List<String> _features = new List<String>();
		protected List<Provider> _shops = new List<Provider>();
		protected ProviderSummary _summary = new ProviderSummary();
		/// <summary>
		/// 在庫
		/// </summary>
		protected string _stock = string.Empty;
		/// <summary>
		/// 商品の状態(新品、中古、再生
		/// </summary>
		protected string _condition = string.Empty;
		/// <summary>
		/// extend data
		/// </summary>
		protected IDictionary<string, string> _info = new Dictionary<string, string>();
		/// <summary>
		/// Stock reserve column
		/// </summary>
		protected string[] _reserveInfo = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
		/// <summary>
		/// ShippingCost
		/// </summary>
		protected ShippingCost _shipping = new ShippingCost(); 


        public static Boolean FetchGeoInfo = true;

		/// <summary>
		/// 商品ランキング
		/// </summary>
		public string Rank { get { return _rank; } }

		/// <summary>
		/// 送料
		/// valueがString.Emptyの場合、取得できていないものとし、
		/// valueに-1が入っている場合は、取得できないものとする
		/// </summary>
		public ShippingCost Shipping { get { return _shipping; } }
        
        /// <summary>
        /// サイトのカテゴリ
        /// </summary>
        public string Category { get { return _category; } }

		public string[] Reserve {
			get { return _reserveInfo; }
		}

		public Record() { }

		public Record(ISearch engine) : this() {
			this._engine = engine;
			// _engine must be assigned first, because Engine reads it. A fresh dictionary replaces
			// the field initializer's one and gets an empty entry for each column name, with
			// duplicates in RecordColumn skipped.
			_info = new Dictionary<string, string>();
			foreach(var str in Engine.RecordColumn) {
				if(!_info.ContainsKey(str)) _info.Add(str, string.Empty);
			}
		}

		public Record(ISearch engine, string url) : this(engine) {
			_link = url;
			Debug.WriteLine(HtmlDoc.Decode(this._link), "[Record]", false, 1, 0);
		}

		protected ISearch _engine;

		protected IProvider _sellor;

		public virtual ISearch Engine {
			get { return _engine; }
		}

		public virtual IDictionary<Code, string> ID {
			get { return _id; }
		}

        public virtual string FirstID {
            // Returns the first non-empty code in the dictionary's enumeration order; First throws
            // InvalidOperationException when all codes are empty, so check Valid or ID beforehand.
            get { return _id.Values.First(t => t.Length > 0); }
        }

		public virtual string Brand {
			get { return _brand; }
		}

		/// <summary>
		/// 商品名
		/// </summary>
		public virtual string Name {
			get { return _name; }
		}


		/// <summary>
		/// Value and Currency
		/// </summary>
		public virtual String Price {
			get { return _price; }
		}

		public virtual string BY {
			get { return _by; }
		}

		/// <summary>
		/// PRODUCT MODEL NUMBER
		/// </summary>
		public virtual string MODEL_NUMBER {
			get { return _model_number; }
		}

		public virtual string Model {
			get { return _model; }
		}

		/// <summary>
		/// PRODUCT Item Model Number
		/// </summary>
		public virtual string Item_Model_Number {
			get { return _item_model_number; }
		}

        /// <summary>
        /// PRODUCT manufacturer_reference
        /// </summary>
        public virtual string Manufacturer_Reference {
            get { return _manufacturer_reference; }
        }


		public virtual string PackageQuantity {
			get { return _packageQuantity; }
		}

		/// <summary>
		/// アソシエイトのタグ
		/// </summary>
		public virtual string AssociatedUri {
			get { return _associateTag.Length > 0 ? _link + "&" + _associateTag : _link; }
		}

		public virtual string Uri {
			get { return HtmlDoc.Decode(_link); }
		}

		public virtual string Stock {
			get { return _stock; }
		}

		public virtual string Description {
			get { return _description; }
		}

		/// <summary>
		/// 商品説明
		/// </summary>
		public virtual string Information {
			get { return _information; }
		}

		/// <summary>
		/// 商品説明
		/// </summary>
		public virtual string Brief {
			get { return _brief; }
		}

		/// <summary>
		/// 商品画像
		/// </summary>
		public virtual List<String> ImageLinks {
			get { return _imageUri; }
		}
		public virtual List<String> ThumbnailLinks {
			get { return _thumbnailUri; }
		}

		public virtual List<String> FeatureList {
			get { return _features; }
		}

		public virtual List<Provider> ShopList {
			get { return _shops; }
		}

		public virtual ProviderSummary Summary {
			get { return _summary; }
		}

		public virtual string Weight {
			get { return _weight; }
		}

		public virtual string Condition {
			get { return _condition; }
		}

		public virtual string Platform { get { return _platform; } }

        public virtual bool Valid {
            get {
				bool ret = false;
				// When no code is set, ret stays false. new Uri(string)
				// throws for relative or malformed text, so ret stays false.
				if (ID.Values.Any(t => t.Length > 0)) {
					try {
						new Uri(Uri);
						ret = true;
					}
					catch {}
				}
                return ret;
            }
        }

		/// <summary>
		/// xp-cをgramへ変換します。
		/// </summary>
		/// <param name="pounds"></param>
		/// <returns></returns>
		protected string Pounds2G(string pounds) {
			// Parses the text as a number, multiplies by 0.453, divides by 100 and then scales by
			// 1000: "150" gives 0.6795 and returns "679.50" in the current culture's format.
			// Unparseable text leaves val at 0 and returns "0.00".
			double val;
			if (double.TryParse(pounds, out val)) {
				val *= 0.453;
				val /= 100;
			}
			return "" + string.Format("{0:f2}", val * 1000);
		}
		/// <summary>
		/// xp-cをKGへ変換します
		/// </summary>
		/// <param name="pounds"></param>
		/// <returns></returns>
		protected string Pounds2Kg(string pounds) {
			// Same arithmetic as Pounds2G without the final scaling: "150" returns "0.68", and
			// unparseable text returns "0.00".
			double val;
			if (double.TryParse(pounds, out val)) {
				val *= 0.453;
				val /= 100;
			}
			return "" + string.Format("{0:f2}", val);
		}
		/// <summary>
		/// inchをmmへ変換します
		/// </summary>
		/// <param name="inch"></param>
		/// <returns></returns>
		protected string Inch2Mm(string inch) {
			// Multiplies by 254 and divides by 100, so "2" returns "5.08"; unparseable text
			// returns "0.00".
			double val;
			if (double.TryParse(inch, out val)) {
				val *= 254;
				val /= 100;
			}
			return "" + string.Format("{0:f2}", val);
		}

		protected string Inch2Cm(string inch) {
			// Multiplies by 2.54 and divides by 100, so "10" returns "0.25"; unparseable text
			// returns "0.00".
			double val;
			if (double.TryParse(inch, out val)) {
				val *= 2.54;
				val /= 100;
			}
			return "" + string.Format("{0:f2}", val);
		}

		protected void AddShop(Provider p) {
			_shops.Add(p);
		}


		/// <summary>
		/// 拡張情報を取得する
		/// </summary>
		/// <returns></returns>
		public virtual bool GetExtendedInfo(out IDictionary<string, string> reference) {
			// Hands out the live dictionary, not a copy, so the caller's edits change this record.
			// The result is true whenever any key exists, even when every value is still empty, as
			// it is after the Record(ISearch) constructor.
			reference = _info;
			if (_info.Count > 0) return true;
			return false;
		}

		/// <summary>
		/// 出品者の詳細情報取得
		/// </summary>
		/// <param name="uri"></param>
		public virtual void StockShopInfo(string uri, string referer = "") {
			
		}

		/// <summary>
		/// 検索結果ページか
		/// カテゴリページからの概略情報を取得
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual bool GetBrief(HtmlNode node) {
			// Fails and logs name, link and price when name or link is still empty; price is
			// logged but not required. The node argument is not read here.
			if (_name.Length == 0 || _link.Length == 0) {
				Debug.WriteLine("[GetBrief:_name]" + _name, false, 1, 0);
				Debug.WriteLine("[GetBrief:_link]" + _link, false, 1, 0);
				Debug.WriteLine("[GetBrief:_price]" + _price, false, 1, 0);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 検索結果ページか
		/// カテゴリページからの概略情報を取得
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual bool GetBrief(XmlNode node) {
			// Same check as the HtmlNode overload; the XmlNode is not read here.
			if (_name.Length == 0 || _link.Length == 0) {
				Debug.WriteLine("[GetBrief:_name]" + _name, false, 1, 0);
				Debug.WriteLine("[GetBrief:_link]" + _link, false, 1, 0);
				Debug.WriteLine("[GetBrief:_price]" + _price, false, 1, 0);
				return false;
			}
			return true;

		}


		public virtual bool GetDetails(Uri uri) {
			Debug.WriteLine("<<<<<<<<Implement Api first!>>>>>>>>");
			new NotImplementedException();
			return false;
		}

		public virtual bool RefreshDetails() {
			Debug.WriteLine(this._link, "[Debug:RefreshDetails]", false, 1, 0);
			return false;
		}

        /// <summary>
        /// Passes the URL and path to htmldoc.GetImage and, only when it reports success, records
        /// the URL in ImageLinks once, skipping URLs already present.
        /// </summary>
        public bool GetImage(string url, string localPath = "./test.jpg") {
            bool ret = htmldoc.GetImage(url, localPath, 0);
            if (ret && !this._imageUri.Contains(url)) this._imageUri.Add(url);
            return ret;
        }

		/// <summary>
		/// テキストからイメージになりうるURIを探す
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		protected string[] SearchImageUrlInText(string text) {
			// Collects each match in text order, duplicates included; text with no match yields an
			// empty array.
			List<string> list = new List<string>();
			Regex r = new Regex(JpgUrlregex);
			foreach (Match m in r.Matches(text)) {
				if (m.Success) list.Add(m.Value);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Static, so all records share it and the memory check in Dispose runs on one thread at a
		/// time.
		/// </summary>
		private static Object myLock = new Object();
		

	}

}
