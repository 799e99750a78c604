/*
 * Fills an Amazon product record from one XML item node. GetBrief reads the ASIN and hands the
 * ItemAttributes and OfferSummary nodes to private helpers, which copy each child element that is
 * present into inherited fields; GetBrief itself reads the sales rank, image sets and the first
 * offer inline. Every price goes through GetPrice. A failure inside a helper is written to debug
 * output and the fields set before it are kept, while a failure in GetBrief itself hands parsing
 * to the base class. Dimension getters convert the stored raw text on every read, and
 * IsFulfilledByAmazon runs a new search each time it is read.
 */
using System;
using System.Xml;

namespace MiroLix.Search.AmazonPai
{
    /// <summary>
    /// Record of Amazon.
    /// </summary>
    public class AmazonPaiRecord : MiroLix.Search.Amazon.AmazonRecord
    {
        #region Private Member

        /// <summary>
        /// The new modifier hides inherited fields of the same name, so values parsed into these
        /// are seen only by this class's members, not by base code reading its own fields.
        /// </summary>
        new private string _itemWeight = String.Empty;
        new private string _width = String.Empty;
        new private string _height = String.Empty;
        new private string _length = String.Empty;
        /// <summary>
        /// Dates are stored as the raw element text and are never parsed.
        /// </summary>
        private string _releaseDate = String.Empty;
        private string _publicationDate = String.Empty;

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="AmazonPaiRecord"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="url">The URL.</param>
        /// <param name="area">The area.</param>
        public AmazonPaiRecord(ISearch engine, string url, Nation area) : base(engine,area)
        {
            // The base constructor takes no URL, so the link is set here after it runs.
            _link = url;
        }

        #region Private Method

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private string GetPrice(XmlNode node)
        {
            // Stays empty when Amount is not numeric. For example, Amount "1999" with CurrencyCode
            // "USD" gives "19.99(USD)", but for Japan it gives "1999.00(JPY)", because only
            // non-Japan amounts are divided by 100.
            string price = String.Empty;
            double amount;
            // A null node or a missing Amount element throws here, and the exception goes to the
            // caller's catch block.
            if (double.TryParse(node["Amount"].InnerText, out amount))
            {
                price = String.Format("{0:f2}({1})", (Engine.Area == Nation.Japan ? amount : (amount / 100)),
                                      node["CurrencyCode"].InnerText);
            }
            return price;
        }

        /// <summary>
        /// Gets the item attributes.
        /// </summary>
        /// <param name="ItemAttributes">The item attributes.</param>
        private void GetItemAttributes(XmlNode ItemAttributes)
        {
            // Any exception stops the remaining fields, and the ones already assigned stay. A null
            // ItemAttributes node also lands in the catch block on the first lookup.
            try
            {
                if (ItemAttributes["ISBN"] != null)
                {
                    // Identifiers are keyed by code type, and a present element overwrites any
                    // earlier value.
                    _id[Code.ISBN] = ItemAttributes["ISBN"].InnerText.Trim();
                }
                if (ItemAttributes["EAN"] != null)
                {
                    _id[Code.EAN] = ItemAttributes["EAN"].InnerText.Trim();
                }
                if (ItemAttributes["UPC"] != null)
                {
                    _id[Code.UPC] = ItemAttributes["UPC"].InnerText.Trim();
                }
                if (ItemAttributes["ProductGroup"] != null)
                {
                    _category = ItemAttributes["ProductGroup"].InnerText.Trim();
                }
                if (ItemAttributes["ItemPartNumber"] != null)
                {
                    _item_model_number = ItemAttributes["ItemPartNumber"].InnerText.Trim();
                }
                if (ItemAttributes["MPN"] != null)
                {
                    _manufacturer_reference = ItemAttributes["MPN"].InnerText.Trim();
                }
                if (ItemAttributes["Model"] != null)
                {
                    _model = ItemAttributes["Model"].InnerText.Trim();
                }
                if (ItemAttributes["Title"] != null)
                {
                    _name = ItemAttributes["Title"].InnerText.Trim();
                }
                if (ItemAttributes["Studio"] != null)
                {
                    // Studio is stored as the brand and Publisher as _by. An absent element leaves
                    // the earlier value unchanged.
                    _brand = ItemAttributes["Studio"].InnerText.Trim();
                }
                if (ItemAttributes["Publisher"] != null)
                {
                    _by = ItemAttributes["Publisher"].InnerText.Trim();
                }
                if (ItemAttributes["PackageQuantity"] != null)
                {
                    _packageQuantity = ItemAttributes["PackageQuantity"].InnerText.Trim();
                }
                if (ItemAttributes["Platform"] != null)
                {
                    _platform = ItemAttributes["Platform"].InnerText.Trim();
                }
                // Only the item weight comes from ItemDimensions. Package weight, height, length
                // and width come from PackageDimensions and are kept untrimmed, to be converted
                // when read.
                if (ItemAttributes["ItemDimensions"] != null && ItemAttributes["ItemDimensions"]["Weight"] != null)
                {
                    _itemWeight = ItemAttributes["ItemDimensions"]["Weight"].InnerText;
                }
                if (ItemAttributes["PackageDimensions"] != null && ItemAttributes["PackageDimensions"]["Weight"] != null)
                {
                    _weight = ItemAttributes["PackageDimensions"]["Weight"].InnerText;
                }
                if (ItemAttributes["PackageDimensions"] != null && ItemAttributes["PackageDimensions"]["Height"] != null)
                {
                    _height = ItemAttributes["PackageDimensions"]["Height"].InnerText;
                }
                if (ItemAttributes["PackageDimensions"] != null && ItemAttributes["PackageDimensions"]["Length"] != null)
                {
                    _length = ItemAttributes["PackageDimensions"]["Length"].InnerText;
                }
                if (ItemAttributes["PackageDimensions"] != null && ItemAttributes["PackageDimensions"]["Width"] != null)
                {
                    _width = ItemAttributes["PackageDimensions"]["Width"].InnerText;
                }
                if (ItemAttributes["PublicationDate"] != null)
                {
                    _publicationDate = ItemAttributes["PublicationDate"].InnerText;
                }
                if (ItemAttributes["ReleaseDate"] != null)
                {
                    _releaseDate = ItemAttributes["ReleaseDate"].InnerText;
                }
                if (ItemAttributes["ListPrice"] != null)
                {
                    // GetBrief may overwrite this list price afterwards with the first offer
                    // listing's price.
                    _price = GetPrice(ItemAttributes["ListPrice"]);
                }
                // Feature elements can repeat, and each one is appended in document order. The
                // list is never cleared, so parsing twice duplicates entries.
                foreach (XmlNode node in ItemAttributes.ChildNodes)
                {
                    if (node.Name.Equals("Feature"))
                    {
                        _features.Add(node.InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so GetBrief goes on and can still return true.
                Diagnostics.Debug.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// Gets the MORE seller info.
        /// </summary>
        /// <param name="OfferSummary">The offer summary.</param>
        private void GetOfferSummary(XmlNode OfferSummary)
        {
            // Int32.Parse throws on non-integer text, which skips the remaining counts and prices.
            // An absent OfferSummary node fails the same way and is caught here.
            try
            {
                if (OfferSummary["TotalNew"] != null)
                {
                    _summary.NewNumber = Int32.Parse(OfferSummary["TotalNew"].InnerText);
                }
                if (OfferSummary["TotalUsed"] != null)
                {
                    _summary.UsedNumber = Int32.Parse(OfferSummary["TotalUsed"].InnerText);
                }
                if (OfferSummary["TotalCollectible"] != null)
                {
                    _summary.CollectibleNumber = Int32.Parse(OfferSummary["TotalCollectible"].InnerText);
                }
                if (OfferSummary["TotalRefurbished"] != null)
                {
                    _summary.RefurbishedNumber = Int32.Parse(OfferSummary["TotalRefurbished"].InnerText);
                }
                if (OfferSummary["LowestNewPrice"] != null)
                {
                    // GetPrice returns an empty string when the Amount is not numeric.
                    _summary.NewLowestPrice = GetPrice(OfferSummary["LowestNewPrice"]);
                }
                if (OfferSummary["LowestUsedPrice"] != null)
                {
                    _summary.UsedLowestPrice = GetPrice(OfferSummary["LowestUsedPrice"]);
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine(ex.ToString());
            }
        }

        #endregion

        #region Protected Member

        /// <summary>
        /// Gets the brief.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public override bool GetBrief(XmlNode node)
        {
            // Becomes true only if no exception escapes this try block. Failures caught inside the
            // helpers do not affect it.
            bool result = false;
            try
            {
                // A missing ASIN element throws, so the whole record falls back to the base
                // parser.
                _id[Code.ASIN] = node["ASIN"].InnerText.Trim();
                #region ItemAttributes
                GetItemAttributes(node["ItemAttributes"]);
                #endregion
                #region SalesRank
                if (node["SalesRank"] != null)
                {
                    _rank = node["SalesRank"].InnerText;
                }
                #endregion
                #region ImageSets
                if (node["ImageSets"] != null)
                {
                    foreach (XmlNode n in node["ImageSets"])
                    {
                        // Each image set must have LargeImage/URL and ThumbnailImage/URL, or the
                        // exception sends parsing to the base parser. Both lists grow together,
                        // one entry per set.
                        _imageUri.Add(n["LargeImage"]["URL"].InnerText);
                        _thumbnailUri.Add(n["ThumbnailImage"]["URL"].InnerText);
                    }
                }
                #endregion
                #region Offers
                // The indexer returns the first matching child, so only the first Offer is read.
                if (node["Offers"] != null && 
                    node["Offers"]["Offer"] != null &&
                    node["Offers"]["Offer"]["OfferListing"] != null)
                {
                    // Replaces any ListPrice value set earlier. If the OfferListing has no Price,
                    // GetPrice receives null and throws.
                    _price = GetPrice(node["Offers"]["Offer"]["OfferListing"]["Price"]);
                }
                if (node["Offers"] != null && 
                    node["Offers"]["Offer"] != null &&
                    node["Offers"]["Offer"]["OfferListing"] != null &&
                    node["Offers"]["Offer"]["OfferListing"]["Availability"] != null)
                {
                    string stock = node["Offers"]["Offer"]["OfferListing"]["Availability"].InnerText;
                    _stock = stock;
                }
                if (node["Offers"] != null &&
                    node["Offers"]["Offer"] != null &&
                    node["Offers"]["Offer"]["OfferAttributes"] != null &&
                    node["Offers"]["Offer"]["OfferAttributes"]["Condition"] != null)
                {
                    _condition = node["Offers"]["Offer"]["OfferAttributes"]["Condition"].InnerText;
                }
                #endregion
                #region OfferSummary
                // Called even when the node is absent, because the helper catches the resulting
                // exception.
                GetOfferSummary(node["OfferSummary"]);
                if (node["Offers"] != null &&
                    node["Offers"]["MoreOffersUrl"] != null)
                {
                    _summary.Url = node["Offers"]["MoreOffersUrl"].InnerText;
                }
                #endregion
                result = true;
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine(ex.ToString());
                // The base parser reruns on the same node, and its result becomes this method's
                // result. Fields already set here are not reset first.
                result = base.GetBrief(node);
            }
            return result;
        }

        /// <summary>
        /// Gets the extended info.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns></returns>
        public override bool GetExtendedInfo(out System.Collections.Generic.IDictionary<string, string> reference)
        {
            // These three entries are rewritten on each call from the current ID, Name and Uri, so
            // they follow the latest parse.
            _info["ASIN"] = ID[Code.ASIN];
            _info["Title"] = Name;
            _info["URL"] = Uri;

            reference = _info;

            if (_info.Count > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Public Member

        /// <summary>
        /// Gets the item weight.
        /// </summary>
        /// <value>The item weight.</value>
        public string ItemWeight
        {
            get {
                // Returned as raw text, unconverted, unlike Weight.
                return _itemWeight;
            }
        }

        /// <summary>
        /// Gets the weight.
        /// </summary>
        /// <value>The weight.</value>
        public override string Weight
        {
            get
            {
                // Converts the raw package weight text on every read, and the stored value is not
                // changed.
                return Pounds2Kg(_weight);
            }
        }
        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public string Height
        {
            get
            {
                // Reads the hidden field filled from PackageDimensions/Height, not the base class
                // field.
                return Inch2Cm(_height);
            }
        }
        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public string Length
        {
            get
            {
                return Inch2Cm(_length);
            }
        }
        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public string Width
        {
            get {
                return Inch2Cm(_width);
            }
        }
        /// <summary>
        /// Gets the release date.
        /// </summary>
        /// <value>The release date.</value>
        public string ReleaseDate
        {
            get
            {
                return _releaseDate;
            }
        }
        /// <summary>
        /// Gets the publication date.
        /// </summary>
        /// <value>The publication date.</value>
        public string PublicationDate
        {
            get
            {
                return _publicationDate;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is fulfilled by amazon.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is fulfilled by amazon; otherwise, <c>false</c>.
        /// </value>
        public bool IsFulfilledByAmazon
        {
            get
            {
                // Every read sends a new SearchItem request for this ASIN with a provider ID of
                // "Amazon", and returns true when at least one result comes back. The engine must
                // be an AmazonPai instance, because the as cast yields null otherwise.
                return (_engine as AmazonPai).SearchItem(_id[Code.ASIN], new Provider() {ID = "Amazon"}).Count > 0;
            }
        }
        #endregion
    }
}
