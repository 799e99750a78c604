/*
 * Models a site's category tree as XmlElement subclasses: each SiteCategory's element name is its
 * level tag, such as "L0" or "L1", and its attributes carry name, url, post data, counts and
 * level. SiteCategories holds the top level and finds nodes by name, by level or by a
 * "//"-separated path, searching depth-first through SubCategory. SubCategory builds fresh
 * detached copies of the children on every call, so values set on nodes found below the top level
 * do not reach the stored tree. Condition and SearchEventArgs carry search parameters, progress
 * and results.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Text;
using System.Collections;
using MiroLix.Net;
using MiroLix.Diagnostics;
using MiroLix.Search.HtmlParser;
using Event = System.EventArgs;

namespace MiroLix.Search {
    /// <summary>
    /// サイトのカテゴリ
    /// </summary>
    public class SiteCategories : List<SiteCategory> {

        /// <summary>
        /// 同じリストに第二階層カテゴリも入れる場合があるので注意
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual SiteCategories Category(string name) {
            // Searches the whole tree, not only this list, for an L0 element with that name and
            // wraps it in a new one-item list; returns null when none matches.
            SiteCategory cat = SiteCategory.Get(this, name, "L0");
            if (cat == null) return null;
            return new SiteCategories() { cat };
        }

        public virtual SiteCategories SubCategory(string name) {
            SiteCategory cat = SiteCategory.Get(this, name, "L1");
            if (cat == null) return null;
            return new SiteCategories() { cat };
        }

        public void MergeRange(SiteCategories list) {
            foreach (SiteCategory category in list) {
                // Skips categories whose name already appears among this list's top-level items;
                // nested names are not compared. The Add called here is the MaxDepth-tracking one
                // below.
                if (!this.Any(m => m["name"].Equals(category["name"]))) Add(category);
            }
        }

        ///<summary>
        /// XPath実装
        ///</summary>
        ///<param name="xpath">"//Name1//Name2//Name3"</param>
        ///<param name="root">0 or 1</param>
        public SiteCategory Get(string xpath, int root = 0) {
            // Example: "//Books//Comics" with root 0 gives the paths Books and Comics; Books is
            // looked up as L0 anywhere in the tree, then Comics as L1 among Books' children. With
            // root 1 the first name is looked up as L1. Any step that finds nothing returns null,
            // and an xpath with no names makes paths[0] throw IndexOutOfRangeException.
            string[] paths = xpath.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            int i = root;
            SiteCategory c = SiteCategory.Get(this, paths[i - root], string.Format("L{0}", i)); ;
            if (c != null) c.Level = i;
            i++;
            for (; c != null && i < paths.Length + root; i++) {
                c = SiteCategory.Get(c.SubCategory, paths[i - root], string.Format("L{0}", i));
                if (c != null) c.Level = i;
            }
            return c;
        }

        public int MaxDepth {
            get;
            set;
        }

        public void Add(SiteCategory category) {
            // MaxDepth only grows through this Add; items added through the base List methods
            // leave it unchanged.
            if (category.Depth > MaxDepth) MaxDepth = category.Depth;
            base.Add(category);
        }

    }

    /// <summary>
    /// サイトのカテゴリを格納した木構造のXMLドキュメント用エレメント
    /// </summary>
    public class SiteCategory : XmlElement {

        public static SiteCategory Get(IEnumerable<SiteCategory> cat, string name, string level) {
            SiteCategory val = null;
            foreach (SiteCategory c in cat) {
                // Pre-order depth-first: a node is tested before its children, and the level
                // argument is matched against the element name, not the level attribute.
                if (name.Equals(c["name"]) && level.Equals(c.Name)) { return c; }
                if (c.ChildNodes.Count > 0) val = Get(c.SubCategory, name, level);
                if (val != null) break;
            }
            return val;
        }

        public static SiteCategory Get(IEnumerable<SiteCategory> cat, string name) {
            SiteCategory val = null;
            foreach (SiteCategory c in cat) {
                if (name.Equals(c["name"])) { return c; }
                if (c.ChildNodes.Count > 0) val = Get(c.SubCategory, name);
                if (val != null) break;
            }
            return val;
        }

        public static SiteCategory GetByUrl(IEnumerable<SiteCategory> cat, string url) {
            SiteCategory val = null;
            foreach (SiteCategory c in cat) {
                if (url.Equals(c["url"])) { return c; }
                if (c.ChildNodes.Count > 0) val = GetByUrl(c.SubCategory, url);
                if (val != null) break;
            }
            return val;
        }


        /// <summary>
        /// Builds a detached copy: the same element name, cloned attributes and deep-cloned
        /// children, owned by the source's document but not inserted into it.
        /// </summary>
        public SiteCategory(XmlNode ele)
            : base("", ele.Name, "", ele.OwnerDocument) {
            foreach (XmlAttribute a in ele.Attributes) {
                XmlAttribute attr = (XmlAttribute)a.Clone();
                this.Attributes.Append(attr);
            }
            foreach (XmlNode node in ele.ChildNodes) {
                XmlNode node0 = node.Clone();
                this.AppendChild(node0);
            }
        }

        /// <summary>
        /// '#' is stripped because it is not allowed in XML names.
        /// </summary>
        public SiteCategory(XmlDocument xml, string name)
            : base("", name.Replace("#", ""), "", xml) {
        }

        IDictionary<string, string> _sortByTag = new Dictionary<string, string>();
        // 並び順
        public IDictionary<string, string> SortByTag { get { return _sortByTag; } set { _sortByTag = value; } }

        public bool needPostRsq {
            get { return this["post"].Length > 0; }
        }

        public byte[] PostData {
            get { return Encoding.UTF8.GetBytes(this["post"]); }
        }

        /// <summary>
        /// A missing attribute reads as an empty string, never null; setting adds or replaces the
        /// attribute.
        /// </summary>
        public string this[string attr] {
            get { return this.Attributes[attr] == null ? string.Empty : this.Attributes[attr].Value; }
            set { SetAttribute(attr, value); }
        }

        public string this[int attr] {
            get { return this.Attributes[attr] == null ? string.Empty : this.Attributes[attr].Value; }
        }

        private new XmlAttributeCollection Attributes {
            get {
                return base.Attributes;
            }
        }


        public bool isSeemore {
            get { return this["name"].Equals("See more"); }
            // Setting false does nothing; the name is only ever overwritten with "See more".
            set {
                if (value) this["name"] = "See more";
            }
        }

        public String Title {
            get { return this["name"].Length > 0 ? this["name"] : "unknown"; }
        }

        public int Level {
            // int.Parse throws FormatException when the level attribute is absent, because the
            // indexer then yields an empty string; the setter stores any negative value as "-1".
            get { return int.Parse(this["level"]); }
            set { this["level"] = value >= 0 ? value.ToString() : "-1"; }
        }

        public string Link {
            get {
                return this["url"];
            }
        }

        public List<SiteCategory> SubCategory {
            get {
                List<SiteCategory> list = new List<SiteCategory>();
                for (XmlNode n = this.FirstChild; n != null; n = n.NextSibling) {
                    list.Add(new SiteCategory(n));
                }
                return list;
            }
        }

        public int Cnt {
            get {
                int cnt;
                // A missing or non-numeric count reads as -1.
                if (!int.TryParse(this["count"], out cnt)) return -1;
                return cnt;
            }
        }

        public int CntPerPage {
            get {
                int cntpp;
                if (!int.TryParse(this["cntPerPage"], out cntpp)) return -1;
                return cntpp;
            }
        }

        public int Depth {
            get {
                // A leaf counts 1, so a node with one child that has a leaf grandchild has depth
                // 3; each call rebuilds copies of the whole subtree.
                if (SubCategory.Count <= 0) return 1;
                else return SubCategory.Select(c => c.Depth).Max() + 1;
            }
        }

        /// <summary>
        /// sub category node
        /// </summary>
        /// <param name="newChild"></param>
        public new XmlNode AppendChild(SiteCategory newChild) {
            // Records this node's raw name attribute, which may be empty, as the child's parent
            // before appending.
            newChild["parent"] = this["name"];
            return base.AppendChild(newChild);
        }

        /// <summary>
        /// sub child list
        /// </summary>
        /// <param name="childList"></param>
        public XmlNode AppendChildren(List<SiteCategory> childList) {
            // Appends in list order and returns this node for chaining.
            foreach (SiteCategory child in childList) {
                child["parent"] = Title;
                AppendChild(child);
            }
            return this;
        }

    }

    public class Condition {
        /// <summary>
        /// 既定はカテゴリ検索（new Condition { Category = url } で使う）
        /// </summary>
        public CondStatus Status { get; set; } = CondStatus.CondCategory;
        /// <summary>
        /// サイトの商品IDを特定するコード
        /// </summary>
        public string ASIN { get; set; } = string.Empty;
        /// <summary>
        /// サイトのカテゴリ(第一階層)を指定
        /// </summary>
        public string Category { get; set; } = string.Empty;
        /// <summary>
        /// サイトの商品検索詳細ページへのurl
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Defaults to 0 when not set; Url above has no initializer and starts as null.
        /// </summary>
        public int Limit { get; set; }
        public List<String> Keys { get; set; } = new List<String>();
    }

    public class SearchEventArgs : Event {
        public byte[] postData { get; set; }
        public Object UserData { get; set; }

        /// <summary>
        /// Derived from ErrMsg, which must not be set to null, since its Length is read here.
        /// </summary>
        public bool Error { get { return ErrMsg.Length > 0; } }
        public string ErrMsg { get; set; } = string.Empty;
        public string ResultUrl { get; set; }
        public double Progress { get; set; }
        public Record Product {
            get;
            set;
        }
        public Int32 Count {
            get;
            set;
        }
        public List<Record> DataSet { get; set; }
    }
}
