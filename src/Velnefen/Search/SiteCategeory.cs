/*
 * Represents category tree nodes built on XmlElement. A SiteCategory keeps its data in attributes
 * such as name, url, post and parent, and its child categories as child XML nodes. The static Get
 * and GetByUrl helpers search a list depth-first through SubCategory, and SiteCategories wraps
 * them to find one node by name at level L0 or L1. SubCategory and the XmlNode constructor
 * deep-copy nodes, so matches found below the top level are detached copies, not the nodes inside
 * the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Velnefen.Search
{
    public class SiteCategories: List<SiteCategory>
    {
        /// <summary>
        /// Returns a one-element list, or null rather than an empty list when no L0 element has
        /// that name.
        /// </summary>
        public virtual IEnumerable<SiteCategory> Category(string name)
        {
            SiteCategory c = SiteCategory.Get(this, name, "L0");
            if (c == null)
                return null;
            return new List<SiteCategory>() { c };
        }

        public virtual IEnumerable<SiteCategory> SubCategory(string name)
        {
            SiteCategory c = SiteCategory.Get(this, name, "L1");
            if (c == null)
                return null;
            return new List<SiteCategory>() { c };
        }
    }

    public class SiteCategory: XmlElement
    {
        /// <summary>
        /// Searches depth-first in list order: a node is checked before its children, and the first
        /// hit ends the search. The level is the element's own tag, so "L1" finds only nodes whose
        /// tag is L1.
        /// </summary>
        public static SiteCategory Get(IEnumerable<SiteCategory> cat, string name, string level)
        {
            SiteCategory sub = null;
            foreach (SiteCategory c in cat)
            {
                if (name.Equals(c["name"]) && level.Equals(c.Name))
                    return c;
                if (c.ChildNodes.Count > 0)
                    sub = Get(c.SubCategory, name, level);
                if (sub != null)
                    break;
            }

            return sub;
        }

        /// <summary>
        /// Walks the tree like the level overload, but any tag matches, so the first node with that
        /// name in depth-first order wins.
        /// </summary>
        public static SiteCategory Get(IEnumerable<SiteCategory> cat, string name)
        {
            SiteCategory sub = null;
            foreach (SiteCategory c in cat)
            {
                if (name.Equals(c["name"]))
                    return c;
                if (c.ChildNodes.Count > 0)
                    sub = Get(c.SubCategory, name);
                if (sub != null)
                    break;
            }

            return sub;
        }

        /// <summary>
        /// Searches a node that is specified url
        /// </summary>
        /// <param name="cat">SiteCategory</param>
        /// <param name="url">An identifier url</param>
        /// <returns>SiteCategory</returns>
        public static SiteCategory GetByUrl(IEnumerable<SiteCategory> cat, string url)
        {
            SiteCategory sub = null;
            foreach (SiteCategory c in cat)
            {
                // Compares the url attribute exactly; a node without url reads as "" and so
                // matches only an empty url.
                if (url.Equals(c["url"]))
                    return c;
                if (c.ChildNodes.Count > 0)
                    sub = GetByUrl(c.SubCategory, url);
                if (sub != null)
                    break;
            }

            return sub;
        }

        /// <summary>
        /// Not copied by the constructors, so copies made by SubCategory start with an empty map.
        /// </summary>
        private IDictionary<string, string> _sortByTag = new Dictionary<string, string>();

        /// <summary>
        /// Categry data object constructor
        /// </summary>
        /// <param name="ele">A SiteCategory node</param>
        public SiteCategory(XmlNode ele) : base("", ele.Name, "", ele.OwnerDocument)
        {
            // The base call creates a new, unattached element with the same tag in ele's owner
            // document. Every attribute and child is then deep-cloned, so later edits do not reach
            // ele.
            foreach (XmlAttribute a in ele.Attributes)
            {
                XmlAttribute r = (XmlAttribute)a.Clone();
                this.Attributes.Append(r);
            }

            foreach (XmlNode crNode in ele.ChildNodes)
            {
                XmlNode node = crNode.Clone();
                this.AppendChild(node);
            }
        }

        public SiteCategory(XmlDocument xml, string name)
            : base("", name, "", xml)
        {
        }

        /// <summary>
        /// Indicates whether the category needs a POST request
        /// </summary>
        public bool needPostRsq
        {
            // True when the post attribute is non-empty; PostData then gives its UTF-8 bytes, or
            // an empty array when the attribute is missing.
            get { return this["post"].Length > 0; }
        }

        public byte[] PostData
        {
            get { return Encoding.UTF8.GetBytes(this["post"]); }
        }

        /// <summary>
        /// Access data property by string
        /// </summary>
        /// <param name="attr">Attribute name of SiteCategory node</param>
        /// <returns>Attribute value</returns>
        public string this[string attr]
        {
            get
            {
                // A missing attribute reads as "" and never as null, which the search helpers and
                // needPostRsq depend on.
                if (Attributes[attr] != null)
                    return Attributes[attr].Value;
                return string.Empty;
            }
            set
            {
                // SetAttribute adds the attribute or overwrites its current value.
                SetAttribute(attr, value);
            }
        }

        public string this[int attr]
        {
            get
            {
                if (Attributes[attr] != null)
                    return Attributes[attr].Value;
                return string.Empty;
            }
        }

        new private XmlAttributeCollection Attributes
        {
            get { return base.Attributes; }
        }

        public IDictionary<string, string> SortByTag
        {
            get { return _sortByTag; }
            set { _sortByTag = value; }
        }

        public List<SiteCategory> SubCategory
        {
            get
            {
                List<SiteCategory> categories = new List<SiteCategory>();
                // Wraps each child node in a new deep-copied SiteCategory, so the list and its
                // items are rebuilt on every read.
                XmlNode node = this.FirstChild;
                while (node != null)
                {
                    categories.Add(new SiteCategory(node));
                    node = node.NextSibling;
                }

                return categories;
            }
        }

        public int Depth
        {
            get
            {
                // A leaf counts as 1; a node whose deepest chain is a child and then a grandchild
                // gives 3.
                if (this.SubCategory.Count ==0)
                    return 1;

                return this.SubCategory.Select(c => c.Depth).Max() +1;
            }
        }

        public new XmlNode AppendChild(SiteCategory newChild)
        {
            // Records the parent's name on the child before attaching it. Because this method is
            // declared new, it runs only when called through a SiteCategory reference, not through
            // XmlNode.AppendChild.
            newChild["parent"] = this["name"];
            return base.AppendChild(newChild);
        }
    }
}
