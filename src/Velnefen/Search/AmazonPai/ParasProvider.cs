/*
 * Reads one product item element from an XML item response into an Amazon record. It adds item
 * weight, package dimensions, and release and publication dates to what the base record holds.
 * GetBrief copies each element when its parents exist; any exception, for instance from a missing
 * ASIN or ItemAttributes element, hands the node to the base class's GetBrief instead.
 * GetExtendedInfo writes ASIN, title and URL into the inherited info dictionary and returns it.
 * ParamComparer orders strings by ordinal comparison.
 */
using System;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Velnefen.Search.AmazonPai
{
    public class AmazonPaiRecord : Amazon.AmazonRecord
    {
        private string _itemWeight = string.Empty;  // Item weight
        private string _width = string.Empty;       // Package width
        private string _height = string.Empty;      // Package height
        private string _length = string.Empty;      // Package length
        private string _releaseDate = string.Empty; // Release date
        private string _publicationDate = string.Empty; // Publication date

        /// <summary>
        /// The given url becomes the record's link; the area goes to the base constructor.
        /// </summary>
        public AmazonPaiRecord(ISearch engine, string url, Nation area)
            : base(engine, area)
        {
            this._link = url;
        }

        public override bool GetBrief(XmlNode node)
        {
            bool ok = false;
            try
            {
                // ASIN is read without a check, so an item without it goes straight to the
                // base-class fallback.
                this._id[Code.ASIN] = node["ASIN"].InnerText.Trim();
                if (((node["ItemAttributes"] != null) && node["ItemAttributes"]["ISBN"] != null))
                    this._id[Code.ISBN] = node["ItemAttributes"]["ISBN"].InnerText.Trim();
                if (node["ItemAttributes"] != null && node["ItemAttributes"]["EAN"] != null)
                    this._id[Code.EAN] = node["ItemAttributes"]["EAN"].InnerText.Trim();
                if (node["ItemAttributes"] != null && node["ItemAttributes"]["UPC"] != null)
                    this._id[Code.UPC] = node["ItemAttributes"]["UPC"].InnerText.Trim();
                if (node["ItemAttributes"] != null && node["ItemAttributes"]["ProductGroup"] != null)
                    this._category = node["ItemAttributes"]["ProductGroup"].InnerText.Trim();
                // Title is read without trimming, unlike the identifiers above.
                this._name = node["ItemAttributes"]["Title"].InnerText; 
                if (node["ItemAttributes"]["ItemDimensions"] != null  && node["ItemAttributes"]["ItemDimensions"]["Weight"] != null)
                    this._itemWeight = node["ItemAttributes"]["ItemDimensions"]["Weight"].InnerText;
                // Package weight goes to the inherited _weight field; the item's own weight is
                // kept separately in _itemWeight.
                if (node["ItemAttributes"]["PackageDimensions"] != null && node["ItemAttributes"]["PackageDimensions"]["Weight"] != null)
                    this._weight = node["ItemAttributes"]["PackageDimensions"]["Weight"].InnerText;
                if (node["ItemAttributes"]["PackageDimensions"] != null && node["ItemAttributes"]["PackageDimensions"]["Height"] != null)
                    this._height = node["ItemAttributes"]["PackageDimensions"]["Height"].InnerText;
                if (node["ItemAttributes"]["PackageDimensions"] != null && node["ItemAttributes"]["PackageDimensions"]["Length"] != null)
                    this._length = node["ItemAttributes"]["PackageDimensions"]["Length"].InnerText;
                if (node["ItemAttributes"]["PackageDimensions"] != null && node["ItemAttributes"]["PackageDimensions"]["Width"] != null)
                    this._width = node["ItemAttributes"]["PackageDimensions"]["Width"].InnerText;
                if (node["ItemAttributes"]["PublicationDate"] != null)
                    this._publicationDate = node["ItemAttributes"]["PublicationDate"].InnerText;
                if (node["ItemAttributes"]["ReleaseDate"] != null)
                    this._releaseDate = node["ItemAttributes"]["ReleaseDate"].InnerText;
                if (node["SalesRank"] != null)
                    this._rank = node["SalesRank"].InnerText;
                // The first offer listing's formatted price is preferred; the list price is used
                // only when there is no offer listing. If a listing lacks Price or FormattedPrice,
                // the exception triggers the fallback.
                if (((node["Offers"] != null) && (node["Offers"]["Offer"] != null)) && (node["Offers"]["Offer"]["OfferListing"] != null))
                {
                    this._price = node["Offers"]["Offer"]["OfferListing"]["Price"]["FormattedPrice"].InnerText;
                }
                else if (node["ItemAttributes"]["ListPrice"] != null)
                {
                    this._price = node["ItemAttributes"]["ListPrice"]["FormattedPrice"].InnerText;
                }
                if (node["ImageSets"] != null)
                {
                    // Each image set contributes its LargeImage URL; a set lacking one throws and
                    // triggers the fallback.
                    foreach (XmlNode image in node["ImageSets"])
                        this._imageUri.Add(image["LargeImage"]["URL"].InnerText);
                }
                if (node["Offers"] != null && node["Offers"]["Offer"] != null && node["Offers"]["Offer"]["OfferListing"] != null && node["Offers"]["Offer"]["OfferListing"]["Availability"] != null)
                {
                    string stock = node["Offers"]["Offer"]["OfferListing"]["Availability"].InnerText;
                    this._stock = stock;
                }
                if (node["Offers"] != null && node["Offers"]["Offer"] != null && node["Offers"]["Offer"]["OfferAttributes"] != null && node["Offers"]["Offer"]["OfferAttributes"]["Condition"] != null)
                {
                    this._condition = node["Offers"]["Offer"]["OfferAttributes"]["Condition"].InnerText;
                }
                if (node["OfferSummary"] != null && node["OfferSummary"]["TotalNew"] != null)
                {
                    // Int32.Parse throws on non-numeric text, which also sends the node to the
                    // base GetBrief.
                    this._summary.NewNumber = Int32.Parse(node["OfferSummary"]["TotalNew"].InnerText);
                }
                if (node["OfferSummary"] != null && node["OfferSummary"]["TotalUsed"] != null)
                {
                    this._summary.UsedNumber = Int32.Parse(node["OfferSummary"]["TotalUsed"].InnerText);
                }
                if (node["OfferSummary"] != null && node["OfferSummary"]["LowestNewPrice"] != null && node["OfferSummary"]["LowestNewPrice"]["FormattedPrice"] != null)
                {
                    this._summary.NewLowestPrice = node["OfferSummary"]["LowestNewPrice"]["FormattedPrice"].InnerText;
                }
                if (node["OfferSummary"] != null && node["OfferSummary"]["LowestUsedPrice"] != null && node["OfferSummary"]["LowestUsedPrice"]["FormattedPrice"] != null)
                {
                    this._summary.UsedLowestPrice = node["OfferSummary"]["LowestUsedPrice"]["FormattedPrice"].InnerText;
                }
                if (node["Offers"] != null && node["Offers"]["MoreOffersUrl"] != null)
                {
                    this._summary.Url = node["Offers"]["MoreOffersUrl"].InnerText;
                }
                ok = true;
            }
            catch (Exception)
            {
                // Fields assigned before the failure are not reset here; the result is whatever
                // the base class reports.
                ok = base.GetBrief(node);
            }
            return ok;
        }

        /// <summary>
        /// Overwrites the three keys on every call. After these assignments the dictionary is never
        /// empty, so the method returns true unless an assignment throws.
        /// </summary>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            this._info["ASIN"] = this.ID[Code.ASIN];
            this._info["Title"] = this.Name;
            this._info["URL"] = this.Uri;
            reference = this._info;
            return this._info.Count > 0 ? true : false;
        }

        public string ItemWeight
        {
            get { return this._itemWeight; }
        }

        public string Height
        {
            get { return this._height; }
        }

        public string Length
        {
            get { return this._length; }
        }

        public string Width
        {
            get { return this._width; }
        }

        public string ReleaseDate
        {
            get { return this._releaseDate; }
        }

        public string PublicationDate
        {
            get { return this._publicationDate; }
        }
    }

    /// <summary>
    /// Ordinal comparison uses UTF-16 code-unit values, independent of culture, so "Zeta" sorts
    /// before "alpha" because 'Z' (90) is less than 'a' (97).
    /// </summary>
    class ParamComparer : IComparer<String>
    {
        public int Compare(string p1, string p2)
        {
            return (String.CompareOrdinal(p1, p2));
        }
    }
}
