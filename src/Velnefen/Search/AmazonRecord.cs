using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;


namespace MiroLix.Search {
#if VELNEFEN_RECORD // Record and Records duplicate the fuller MiroLix classes: only SearchStatus is built.
    [Serializable]
    public class Record : IRecord , IDisposable {
        private static Object myLock = new Object();

        /// <summary>
        /// Does not release this record. It forces a generation-0 collection only when the managed
        /// heap exceeds 500 MB, which is 524,288,000 bytes; the lock keeps concurrent disposals
        /// from collecting together.
        /// </summary>
        public void Dispose() {
            try {
                lock (myLock) {
                    Int64 memory = GC.GetTotalMemory(false);
                    if (memory > 1024 * 1024 * 500) {
                        GC.Collect(0);
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Every code key is pre-seeded with an empty string, so indexing ID by any of these codes
        /// never throws KeyNotFoundException.
        /// </summary>
        protected IDictionary<Code, String> _id = new Dictionary<Code, String> { { Code.ASIN, String.Empty } ,
																				 { Code.ISBN, String.Empty } ,
																				 { Code.EAN , String.Empty } ,
																				 { Code.UPC , String.Empty } ,
																				 { Code.OTHER,String.Empty } };
        protected HtmlDoc htmldoc = new HtmlDoc(-1);

        protected String _rank = String.Empty;
        protected String _weight = String.Empty;
        protected String _brand = String.Empty;
        protected String _name = String.Empty;
        protected String _link = String.Empty;
        protected String _price = String.Empty;
        protected String _description = String.Empty;
        protected String _category = String.Empty;
        protected String _associateTag = String.Empty;

        protected List<String> _imageUri = new List<String>();
        protected List<Provider> _shops = new List<Provider>();
        protected ProviderSummary _summary = new ProviderSummary();

        protected String _stock = String.Empty;
        protected String _condition = String.Empty;


        protected IDictionary<String, String> _info = new Dictionary<string, string>();
        protected ISearch _engine;
        protected String[] _reserveInfo = new String[] { String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty };

        protected String _shipping = String.Empty;

        public Record() {}

        public Record(ISearch engine) : this() {
            _engine = engine;

            _info = new Dictionary<string, string>();
            // Duplicate column names in the engine's RecordColumn are collapsed to one entry.
            foreach (String x in Engine.RecordColumn) {
                if (!_info.ContainsKey(x))
                    _info.Add(x, String.Empty);
            }
        }

        public Record(ISearch engine, String url)
            : this(engine) {
            _link = url;
        }

        public String Rank { get { return _rank; } }
        public String Shipping { get { return _shipping; } }
        public String Category { get { return _category; } }
        public String[] Reserve { get { return _reserveInfo; } }

        public virtual ISearch Engine { get { return _engine; } }

        public virtual IDictionary<Code, String> ID { get { return _id; } }
        public virtual String Brand { get { return _brand; } }
        public virtual String Name { get { return _name; } }
        public virtual String Price { get { return _price; } }
        /// <summary>
        /// The associate tag is appended with '&amp;', which assumes _link already has a query
        /// string.
        /// </summary>
        public virtual String AssociatedUri { get { if (_associateTag.Length == 0) return _link; return _link + "&" + _associateTag; } }

        //HtmlDoc.Decode is a tempolary solution.
        public virtual String Uri { get { return HtmlDoc.Decode(_link); } }

        public virtual String Stock { get { return _stock; } }
        public virtual String Description { get { return _description; } }
        public virtual List<String> ImageLinks { get { return _imageUri; } }

        public virtual List<Provider> ShopList { get { return _shops; } }
        public virtual ProviderSummary Summary { get { return _summary; } }

        public virtual String Weight { get { return _weight; } }
        public virtual String Condition { get { return _condition; } }

        protected void AddShop(Provider p) { _shops.Add(p); }

        public virtual Boolean GetExtendedInfo(out IDictionary<String, String> reference) {
            reference = _info;
            // Returns false only for an empty dictionary, but reference is set either way.
            if (_info.Count <= 0) return false;
            return true;
        }

        public virtual void StockShopInfo(String uri,String referer = "") {}

        public virtual Boolean GetBrief(HtmlNode node) {
            return (_name.Length > 0 && _link.Length > 0);
        }

        public virtual Boolean GetBrief(System.Xml.XmlNode node) {
            return false;
        }

        public virtual Boolean GetDetails(Uri uri) {
            return false;
        }

        public virtual Boolean RefreshDetails() {
            Trace.WriteLine(_link, "[Debug:RefreshDetails]");
            return false;
        }

        public System.Drawing.Bitmap GetImage(String url) {
            System.Drawing.Bitmap image = htmldoc.GetImage(url);
            if (image != null) {
                // Only URLs that actually produced an image are recorded, and each only once.
                if (!_imageUri.Contains(url)) {
                    _imageUri.Add(url);
                }
            }
            return image;
        }
    }

    public class Records : List<Record> {

        private Boolean Contains (Record record , Code code = Code.ASIN ) {
            String asin = record.ID[code];
            // Records with an empty code under the chosen key never match anything, so they are
            // never treated as duplicates.
            return Exists(r => (asin.Length > 0) ? (r.ID[code].Equals(asin)) : false);
        }

        new public Boolean Contains(Record record) { return Contains(record,Code.ASIN ); }

        public Boolean Contains(String id) {
            // Matches when any code slot equals id; an empty id matches nothing.
            return Exists(r => (id.Length > 0) ? r.ID.Any(pair => pair.Value.Equals(id)) : false);
        }

        public Record this[String id] {
            get {
                if (!Contains(id)) return null;
                return Find(r => id.Length > 0 ? r.ID.Any( pair => pair.Value.Equals(id)) : false );
            }
        }

        private Record this[Record rec] {
            get {
                if(!Contains(rec)) return null;
                return Find(r => ( r.ID[Code.ASIN].Length > 0 ) ? r.ID[Code.ASIN].Equals(rec.ID[Code.ASIN]) : false);
            }
        }

        public new int IndexOf(Record rec) {
            if (!Contains(rec)) return -1;
            return base.IndexOf(this[rec]);
        }

        /// <summary>
        /// A record with the same non-empty ASIN replaces the existing entry in place, keeping its
        /// position. Records without an ASIN are always appended.
        /// </summary>
        public new void Add(Record rec) {
            if( Contains(rec) ) {
                Int32 index = IndexOf(rec);
                this[index] = rec;
            }
            else {
                base.Add(rec);
            }
        }

        public new void AddRange(IEnumerable<Record> list) {
            foreach(Record rec in list) {
                Add(rec);
            }
        }
    }

#endif

    /// <summary>
    /// 検索状態の変化を通知するクラス。
    /// <see cref="SearchStats"/>
    /// </summary>
    public class SearchStatus : System.ComponentModel.INotifyPropertyChanged {
        private SearchStats _value;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public SearchStats Value {
            get { return _value; }
            set {
                // Raises the notification only on an actual change, and always under the fixed
                // name "SearchStatusChanged" rather than "Value".
                if (value != _value) {
                    _value = value;
                    NotifyPropertyChanged("SearchStatusChanged");
                }
            }
        }
    }
}
