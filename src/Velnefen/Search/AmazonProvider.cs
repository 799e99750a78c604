/*
 * Provider holds one seller offer for an item as string fields (id, name, link, price, stock,
 * shipping, condition) plus a condition level. Subclasses fill most of these fields directly,
 * because only ID, Name, Level and Uri have public setters. CompareByPrice orders two providers by
 * the numeric value scraped from their price text, and it fits the Comparison<Provider> shape that
 * List.Sort accepts. ProviderSummary is a separate container with settable properties for new and
 * used offer counts, lowest prices, a link and a used condition.
 */
using System;


using MiroLix.Net;

namespace MiroLix.Search {
    public class Provider : IProvider {
        protected ISearch _engine;
        /// <summary>
        /// Every string field starts as an empty string, so each getter returns "" rather than null
        /// until a subclass or setter assigns a value.
        /// </summary>
        protected String _id = String.Empty;
        protected String _name = String.Empty;
        protected String _link = String.Empty;
        protected String _price = String.Empty;
        protected String _stock = String.Empty;
        protected String _shipping = String.Empty;
        protected String _condition = String.Empty;

        public Provider() { }

        /// <summary>
        /// Only this constructor sets the engine; with the parameterless constructor, Engine stays
        /// null.
        /// </summary>
        public Provider(ISearch engine) {
            _engine = engine;
        }

        public virtual ISearch Engine { get { return _engine; } }
        public String Stock { get { return _stock; } }
        public String Shipping { get { return _shipping; } }

        public String ID { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Defaults to New (1) until set.
        /// </summary>
        private ConditionLevel _level = ConditionLevel.New;
        public virtual ConditionLevel Level {
            get { return _level; }
            set { _level = value; }
        }

        public virtual String Name {
            get { return _name; }
            set { _name = value; }
        }

        public virtual String Price { get { return _price; } }
        public virtual String Uri { get { return _link; } set { _link = value; } }

        public virtual String Condition {
            get { return _condition; }
        }

        /// <summary>
        /// Sorts in ascending order: with prices parsed as 100 and 250 the result is -1, so the
        /// cheaper provider comes first when this is used with List.Sort.
        /// </summary>
        public static int CompareByPrice(Provider x, Provider y) {
            // Equal prices compare as 0. Double.Parse throws if the scraped value is not a number.
            if ((Double.Parse(HtmlDoc.ScrapeValue(x.Price)) < Double.Parse(HtmlDoc.ScrapeValue(y.Price)))) {
                return -1;
            }
            else if (Double.Parse(HtmlDoc.ScrapeValue(x.Price)) == Double.Parse(HtmlDoc.ScrapeValue(y.Price)))
                return 0;
            else
                return 1;
        }
    }
    /// <summary>
    /// 出品者を格納するクラス。
    /// </summary>
    public class ProviderSummary {
        /// <summary>
        /// Counts default to 0, and prices and the link default to empty strings; every value is
        /// set from outside and none is computed here.
        /// </summary>
        int	new_number = 0;
        int used_number = 0;
        String new_lowest_price = String.Empty;
        String used_lowest_price = String.Empty;
        String link = String.Empty;
        String _condition = String.Empty;

        public String UsedCondition {
            get { return _condition; }
            set { _condition = value; }
        }

        public String Url {
            get { return link; }
            set {
                link = value;
            }
        }

        public String NewLowestPrice { get { return new_lowest_price; } set { new_lowest_price = value; } }
        public String UsedLowestPrice { get { return used_lowest_price; } set { used_lowest_price = value; } }

        public int NewNumber {
            get {
                return new_number;
            }
            set {
                new_number = value;
            }
        }

        public int UsedNumber {
            get {
                return used_number;
            }
            set {
                used_number = value;
            }
        }

        public int CollectibleNumber { get; set; }
        public int RefurbishedNumber { get; set; }
    }
}
