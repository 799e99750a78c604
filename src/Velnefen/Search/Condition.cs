/*
 * Describes a query passed to a searcher's Do: either a category URL (CondCategory, the default)
 * or a keyword list (CondKeys), plus a cap on how many records to return. The defaults are one
 * record, an empty category and ASin, and an empty keyword list.
 */
using System.Collections.Generic;

namespace Velnefen.Search
{
    public class Condition
    {
        /// <summary>
        /// Scrap passes Int32.MaxValue here, and TopX passes its X.
        /// </summary>
        private int limit = 1;
        private string category = string.Empty;
        private string asin = string.Empty;
        private CondStatus status = CondStatus.CondCategory;
        private List<string> keys = new List<string>();

        public CondStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public string ASin
        {
            get { return asin; }
            set { asin = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public List<string> Keys
        {
            get { return keys; }
            set { keys = value; }
        }
    }
}
