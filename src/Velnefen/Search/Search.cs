/*
 * Base class for site scrapers. It holds per-site settings (root URL, page encoding, nation
 * culture, record columns), a two-level category tree, a stop flag and a lock-protected status.
 * Subclasses override the virtual hooks such as Do, Division and LoadCategory, which return empty
 * defaults here. The static constructor prepares a temp folder named after the assembly title and
 * an optional debug log, and each instance maps the shared ExtractSpeed to a worker count and a
 * pause. Progress goes to subscribers through the ProgressChanged overloads, which also apply that
 * pause, and categories are saved and loaded through IXmlSerializable.
 */
using MiroLix.IO;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;
using Microsoft.WindowsAPICodePack.Taskbar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace MiroLix.Search
{
    [XmlRoot("Search", IsNullable = false)]
    public class Search : ISearch, IXmlSerializable
    {
        /// <summary>
        /// Read by every constructor, so a change affects only instances created afterwards; the
        /// default Car gives 4 workers and no pause.
        /// </summary>
        public static Speed ExtractSpeed = Speed.Car;
        static AssemblyTitleAttribute asmttl = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
        /// <summary>
        /// Per-user temp folder named after the assembly title; it ends with a separator so file
        /// names can be appended directly.
        /// </summary>
        public static string TempPath = Path.Combine(Path.GetTempPath(), asmttl.Title) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Settings come from setting.ini in the working directory; the static constructor reads
        /// the debug log path from its Debug section, Log key.
        /// </summary>
        protected static Ini _setting = new Ini("./setting.ini", false);
        private static DefaultTraceListener dtl = (DefaultTraceListener)Debug.Listeners["Default"];

        public static bool ShowProgressBarInTaskBar = false;

        static Search()
        {
            if (!Directory.Exists(TempPath))
            {
                Directory.CreateDirectory(TempPath);
            }

            // When the configured log path names an existing file, the default trace listener is
            // pointed at it and the old file is deleted, so each run starts a fresh log.
            String dbg = _setting["Debug", "Log"];
            if (System.IO.File.Exists(dbg))
            {
                dtl.LogFileName = dbg;
                System.IO.File.Delete(dtl.LogFileName);
            }

            if (ShowProgressBarInTaskBar)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal);
            }
        }

        [XmlElement("Category")]
        protected List<SiteCategory[]> _Category = new List<SiteCategory[]>();
        /// <summary>
        /// Only index 0 is read, by FeaturedCategories.
        /// </summary>
        protected List<SiteCategory[]> _FeaturedCategory = new List<SiteCategory[]>();
        private SearchStatus _status = new SearchStatus() { Value = SearchStats.Idle };
        /// <summary>
        /// Guards _status through the Status property.
        /// </summary>
        protected object _myLock = new object();
        /// <summary>
        /// Stays 64 only when ExtractSpeed is Light or an unlisted value, because the constructor
        /// sets it for every other case.
        /// </summary>
        private int maxDegreeOfParallelism = 64;
        private event EventHandler ProgressChangedEvent;
        /// <summary>
        /// Pause in seconds applied after each progress report, exposed as WaitTime.
        /// </summary>
        private double _restTime = 1;
        private string _site = string.Empty;
        private string _xmlName = string.Empty;
        private string _encoding = "UTF-8";
        private Nation _area = Nation.Japan;
        /// <summary>
        /// Volatile so that a Stop call on one thread is seen by worker threads that poll
        /// IsStopRequested.
        /// </summary>
        private volatile bool _isStopRequested = false;
        protected HtmlDoc htmldoc = new HtmlDoc(-1);
        protected List<string> _header = new List<string>();
        /// <summary>
        /// Holds the category XML document, which starts with the XML declaration added in the
        /// constructor.
        /// </summary>
        protected XmlDocument _CategoryNodeDoc = new XmlDocument();

        private NationCulture _culture;
        private string _error = string.Empty;

        public Search()
        {
            //This object keep the category as tree structure.
            //Please see SiteCategory class.
            _isStopRequested = false;
            _culture = new NationCulture(_area);
            // Every category document starts with an XML 1.0, UTF-8 declaration.
            XmlDeclaration xmldecl = _CategoryNodeDoc.CreateXmlDeclaration("1.0", "UTF-8", null); ;
            _CategoryNodeDoc.AppendChild(xmldecl);
            // Maps the speed to a worker count and a pause. For example, Horse gives 2 workers and
            // 0.5 s, which ProgressChanged turns into Thread.Sleep(500) after every report. Car
            // and the faster speeds pause not at all.
            switch (ExtractSpeed)
            {
                case Speed.Tortoise:
                    MaxDegreeOfParallelism = 1;
                    _restTime = 5;
                    break;

                case Speed.Rabbit:
                    MaxDegreeOfParallelism = 2;
                    _restTime = 1;
                    break;

                case Speed.Horse:
                    MaxDegreeOfParallelism = 2;
                    _restTime = 0.5;
                    break;

                case Speed.Panther:
                    MaxDegreeOfParallelism = 2;
                    _restTime = 0.1;
                    break;

                case Speed.Car:
                    MaxDegreeOfParallelism = 4;
                    _restTime = 0.0;
                    break;

                case Speed.Plan:
                    MaxDegreeOfParallelism = 8;
                    _restTime = 0.0;
                    break;

                case Speed.Rocket:
                    MaxDegreeOfParallelism = 12;
                    _restTime = 0.0;
                    break;

                case Speed.SpaceShip:
                    MaxDegreeOfParallelism = 16;
                    _restTime = 0.0;
                    break;

                // Light keeps the field defaults: 64 workers and a 1 second pause.
                case Speed.Light:
                    break;
                default:
                    break;
            }
        }

        public static object ParseJScriptGetValue(string valueName, string nodetype)
        {
            return null;
        }

        /// <summary>
        /// Orders two categories by their name attribute using culture-sensitive string comparison;
        /// a missing name compares as an empty string.
        /// </summary>
        protected int CompareByCategoryName(SiteCategory x, SiteCategory y)
        {
            return x["name"].CompareTo(y["name"]);
        }
        public event EventHandler OnProgressChanged
        {
            add { ProgressChangedEvent += value; }
            remove { ProgressChangedEvent -= value; }
        }

        /// <summary>
        /// Does nothing, not even the pause, when no handler is attached. Otherwise the handler
        /// runs synchronously on the caller's thread, and the taskbar, if enabled, shows the
        /// percentage truncated to an int out of 100. The thread then sleeps WaitTime seconds.
        /// </summary>
        protected void ProgressChanged(double percentage)
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, new SearchEventArgs() { Progress = percentage, Product = null });
                if (ShowProgressBarInTaskBar)
                {
                    TaskbarManager.Instance.SetProgressValue((int)percentage, 100);
                }

                if (WaitTime > 0)
                {
                    Thread.Sleep((int)(WaitTime * 1000));
                }
            }
        }

        /// <summary>
        /// Works like the percentage-only overload but also carries the record just produced.
        /// </summary>
        protected void ProgressChanged(double percentage, Record rec)
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, new SearchEventArgs() { Progress = percentage, Product = rec });
                if (ShowProgressBarInTaskBar)
                {
                    TaskbarManager.Instance.SetProgressValue((int)percentage, 100);
                }

                if (WaitTime > 0)
                {
                    Thread.Sleep((int)(WaitTime * 1000));
                }
            }
        }

        /// <summary>
        /// Reports a running count instead of a percentage, so the taskbar progress is not updated.
        /// </summary>
        protected void ProgressChanged(int total, Record rec)
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, new SearchEventArgs() { Count = total, Product = rec });
                if (WaitTime > 0)
                {
                    Thread.Sleep((int)(WaitTime * 1000));
                }
            }
        }

        /// <summary>
        /// Passes a caller-built argument unchanged, for reports that need ErrMsg, ResultUrl or
        /// DataSet set.
        /// </summary>
        protected void ProgressChanged(SearchEventArgs ev)
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, ev);
                if (WaitTime > 0)
                {
                    Thread.Sleep((int)(WaitTime * 1000));
                }
            }
        }

        /// <summary>
        /// Scrapes a whole category by calling Do with its url attribute and a limit of
        /// Int32.MaxValue. The result therefore depends on the subclass's Do, which returns null
        /// here.
        /// </summary>
        public virtual List<Record> Scrap(SiteCategory category)
        {
            return Do(new Condition() { Category = category["url"], Limit = Int32.MaxValue });
        }

        /// <summary>
        /// Clears an earlier Stop so that a new run is not cancelled at once.
        /// </summary>
        protected void NewRequst()
        {
            _isStopRequested = false;
        }

        /// <summary>
        /// Only sets the flag; a running search ends only where the subclass checks
        /// IsStopRequested.
        /// </summary>
        public void Stop()
        {
            _isStopRequested = true;
        }

        public bool IsStopRequested
        {
            get { return _isStopRequested; }
            protected set { _isStopRequested = value; }
        }

        public string LastErrorMsg
        {
            get { return _error; }
            protected set { _error = value; }
        }

        /// <summary>
        /// Returns the live _header list rather than a copy.
        /// </summary>
        public List<string> RecordColumn
        {
            get { return _header; }
        }

        public virtual SiteCategories Division(Provider provider, Action<double> report)
        {
            return null;
        }

        public virtual SiteCategories Division(string keywords, Action<double> report)
        {
            return null;
        }

        /// <summary>
        /// Division(string) に渡す検索ページの URL。既定は ""。
        /// </summary>
        public virtual string GetSearchingUrl(string keywords)
        {
            return string.Empty;
        }

        /// <summary>
        /// 一覧ページの URL を、取得できる大きさに分けて返す。既定は空。
        /// </summary>
        public virtual IEnumerable<string> GetScappableUrls(string url)
        {
            return new List<string>();
        }

        /// <summary>
        /// 取得した商品の報告。既定では何もしない。
        /// </summary>
        public virtual void AnalysitcsReport(Record record)
        {
        }

        /// <summary>
        /// Builds a keyword condition capped at X records and forwards it to Do.
        /// </summary>
        public virtual List<Record> TopX(List<string> keywords, int X)
        {
            return Do(new Condition() { Keys = keywords, Status = CondStatus.CondKeys, Limit = X });
        }

        public virtual int ConditionLimitedValue(string condition)
        {
            return 0;
        }

        /// <summary>
        /// Returns null here; Scrap and TopX both route through this method.
        /// </summary>
        public virtual List<Record> Do(Condition cond)
        {
            return null;
        }

        public virtual int Do(Condition cond, ref List<string> pages)
        {
            return 0;
        }

        public virtual bool DoAsync(Condition cond)
        {
            return false;
        }

        /// <param name="obj">XmlNode(need parsing) or string(direct access)</param>
        public virtual int GetResultNum(object obj)
        {
            return 0;
        }

        public virtual bool LoadCategory()
        {
            return false;
        }

        public virtual bool LoadFeaturedCategory(Condition cond)
        {
            return false;
        }

        public virtual bool GetProductDetails(ref Record prod)
        {
            return prod.RefreshDetails();
        }

        /// <summary>
        /// Root url for the web site
        /// </summary>
        [XmlAttribute("Site")]
        public virtual string Site
        {
            get { return _site; }

            protected set { _site = value; }
        }

        /// <summary>
        /// Main category for the web site
        /// </summary>
        [XmlAttribute("MainCategories")]
        public SiteCategories MainCategories
        {
            // Builds a new list on each read, but its elements are the stored SiteCategory
            // objects. The list is empty when no level has been loaded or index 0 is null.
            get
            {
                SiteCategories list = new SiteCategories();
                if (_Category.Count > 0 && _Category[0] != null)
                {
                    foreach (SiteCategory el in _Category[0])
                    {
                        list.Add(el);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Featured Category for the web site
        /// </summary>
        [XmlAttribute("FeaturedCategories")]
        public SiteCategories FeaturedCategories
        {
            get
            {
                SiteCategories list = new SiteCategories();
                if (_FeaturedCategory.Count > 0 && _FeaturedCategory[0] != null)
                {
                    foreach (SiteCategory el in _FeaturedCategory[0])
                    {
                        list.Add(el);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Sub category for the web site
        /// </summary>
        [XmlAttribute("SubCategories")]
        public SiteCategories SubCategories
        {
            // Works like MainCategories for index 1; the list is empty when only one level exists.
            get
            {
                SiteCategories list = new SiteCategories();
                if (_Category.Count > 1 && _Category[1] != null)
                {
                    foreach (SiteCategory el in _Category[1])
                    {
                        list.Add(el);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// The setter also rebuilds Culture (the constructor builds it for the default area).
        /// </summary>
        public virtual Nation Area
        {
            get { return _area; }
            protected set
            {
                _area = value;
                _culture = new NationCulture(_area);
            }
        }

        /// <summary>
        /// Host name of Site ("" when Site is not a URL)
        /// </summary>
        public string Host
        {
            // isUrl is false for relative, null or malformed values, so the Uri constructor here
            // only receives absolute URLs.
            get { return isUrl(Site) ? new Uri(Site).Host : string.Empty; }
        }

        public NationCulture Culture
        {
            get { return _culture; }
        }

        public string Encoding
        {
            get { return _encoding; }
            protected set
            {
                _encoding = value;
            }
        }

        public string Xml
        {
            get { return _xmlName; }
            protected set { _xmlName = value; }
        }

        /// <summary>
        /// current Searching object status
        /// </summary>
        public SearchStatus Status
        {
            // The lock makes reading and replacing the reference atomic and visible across
            // threads; callers still share the same SearchStatus object.
            get { lock (_myLock) { return _status; } }
            protected set { lock (_myLock) { _status = value; } }
        }

        /// <summary>
        /// wait time for sleep
        /// </summary>
        public double WaitTime
        {
            get { return _restTime; }
        }

        public int MaxDegreeOfParallelism
        {
            get { return maxDegreeOfParallelism; }
            protected set { maxDegreeOfParallelism = value; }
        }

        /// <summary>
        /// Copies another searcher's main and sub lists and appends them as two new levels. They
        /// land at index 0 and 1 only when this object has no levels yet; otherwise MainCategories
        /// keeps returning the earlier first level.
        /// </summary>
        public void CategoryImport(Search s)
        {
            List<SiteCategory> elements = new List<SiteCategory>();
            foreach (var el in s.MainCategories)
            {
                elements.Add(el);
            }
            _Category.Add(elements.ToArray());

            List<SiteCategory> elements1 = new List<SiteCategory>();
            foreach (var el in s.SubCategories)
            {
                elements1.Add(el);
            }
            _Category.Add(elements1.ToArray());
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the layout WriteXml produces. The reader jumps to MainCategories, whose Number
        /// attribute tells whether L0 elements follow. Each Deserialize call consumes one L0
        /// element and leaves the reader on the next node, so the loop ends at the first node that
        /// is not L0.
        /// </summary>
        public void ReadXml(XmlReader xml)
        {
            // An empty Search element adds no levels at all.
            if (xml.IsEmptyElement)
            { 
                return; 
            }
            xml.ReadToDescendant("MainCategories");
            // Int32.Parse throws if the Number attribute is missing or not numeric.
            int num = Int32.Parse(xml.GetAttribute("Number"));
            List<SiteCategory> cateList = new List<SiteCategory>();
            if (num>0)
            {
                xml.ReadToFollowing("L0");
                do
                {
                    XmlSerializer ser = new XmlSerializer(typeof(XmlElement));
                    XmlElement cat = ser.Deserialize(xml) as XmlElement;
                    cateList.Add(new SiteCategory(cat));
                } while (xml.Name.Equals("L0"));
            }
            // A main level is always appended, even when it is empty, so a fresh object gets its
            // sub level at index 1.
            _Category.Add(cateList.ToArray());

            List<SiteCategory> subList = new List<SiteCategory>();
            // When no SubCategories sibling exists, num becomes 0 and an empty sub level is still
            // appended.
            bool hasSub = xml.ReadToNextSibling("SubCategories");
            xml.MoveToElement();
            num = hasSub ? Int32.Parse(xml.GetAttribute("Number")) : 0;
            // Sub categories are read only when main categories were found, which matches WriteXml
            // writing SubCategories only in that case.
            if (MainCategories.Count() > 0 && num>0)
            {
                xml.ReadToFollowing("L0");
                do
                {
                    XmlSerializer ser = new XmlSerializer(typeof(XmlElement));
                    XmlElement el = ser.Deserialize(xml) as XmlElement;
                    subList.Add(new SiteCategory(el));
                } while (xml.Name.Equals("L0"));
            }
            _Category.Add(subList.ToArray());
        }

        public void WriteXml(XmlWriter xml)
        {
            // ReadXml skips this element, so Site is not restored on load.
            xml.WriteStartElement("Site");
            xml.WriteAttributeString("Url", Site);
            xml.WriteEndElement();

            xml.WriteStartElement("MainCategories");
            xml.WriteAttributeString("Number", MainCategories.Count().ToString());
            foreach (var el in MainCategories)
            {
                XmlSerializer ser = new XmlSerializer(el.GetType());
                ser.Serialize(xml, el);
            }
            xml.WriteEndElement();
            
            // With no main categories, the SubCategories element is left out entirely.
            if (MainCategories.Count()>0 && SubCategories != null)
            {
                xml.WriteStartElement("SubCategories");
                xml.WriteAttributeString("Number", SubCategories.Count().ToString());
                if (SubCategories.Count() > 0)
                {
                    foreach (var el in SubCategories)
                    {
                        XmlSerializer ser = new XmlSerializer(el.GetType());
                        ser.Serialize(xml, el);
                    }
                }
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Every exception from the Uri constructor is caught, so null, relative or malformed
        /// strings all give false.
        /// </summary>
        protected bool isUrl(string value)
        {
            bool result = false;
            try
            {
                Uri newuri = new Uri(value);
                result = newuri.IsAbsoluteUri;
            }
            catch { }
            
            return result;
        }

        /// <summary>
        /// path が空でなければ、その中に name で書き出す。
        /// </summary>
        public void CategoryExportXml(string name, string path)
        {
            // With a null or empty path, the name is used as is, relative to the working
            // directory.
            CategoryExportXml(string.IsNullOrEmpty(path) ? name : Path.Combine(path, name));
        }

        /// <summary>
        /// カテゴリ名から商品数 "(1,234)" を取り除き、数を返す（無いときは ""）。
        /// </summary>
        protected string GetCategoryCount(ref string category, string pattern = @"\([0-9,\.]*\)")
        {
            // Example: "Books (1,234)" is HTML-decoded, then the match "(1,234)" is cut out,
            // leaving "Books " with a trailing space, and "1234" is parsed. Commas and dots are
            // both removed, so "(1.234)" also gives 1234. On an exception or a zero count the
            // method returns "", and category may already be decoded.
            int count = 0;
            try
            {
                category = HtmlDoc.Decode(category);
                Regex r = new Regex(pattern);
                Match m = r.Match(category);
                if (m.Success)
                {
                    category = category.Replace(m.Value, "");
                    // TryParse leaves count at 0 on failure or on a value beyond Int32, so such
                    // counts return "".
                    int.TryParse(m.Value.Replace("(", "").Replace(")", "").Replace(",", "").Replace(".", ""), out count);
                }
            }
            catch (System.Exception) { }
            if (count <= 0) return "";
            return count.ToString();
        }

        /// <summary>
        /// Shared by all instances; each use is locked because Random is not safe for concurrent
        /// calls.
        /// </summary>
        private static Random _waitRandom = new Random();

        /// <summary>
        /// 0 から max 秒までの間、ランダムに待つ（ページを続けて読むときのため）。
        /// </summary>
        protected void WaitRandomMax(int max)
        {
            int millisec;
            lock (_waitRandom)
            {
                // Next excludes its bound, so max 3 gives 0 to 3000 ms inclusive, and max 0 always
                // gives 0.
                millisec = _waitRandom.Next(max * 1000 + 1);
            }
            Thread.Sleep(millisec);
        }

        public void CategoryExportXml(string name)
        {
            // Goes through the IXmlSerializable path, so the file holds a Search root element with
            // WriteXml's content; FileMode.Create overwrites an existing file.
            XmlSerializer s = new XmlSerializer(typeof(Search));
            FileStream writer = new FileStream(name, FileMode.Create);
            s.Serialize(writer, this);
            writer.Close();
        }
    }
}
