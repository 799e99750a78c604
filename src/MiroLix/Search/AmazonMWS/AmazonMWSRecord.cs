/*
 * Wraps an Amazon product lookup result as a search record keyed by ASIN and turns it into a flat
 * table of display strings. The Product setter merges the non-null parts of each assigned product
 * into one held instance. GetExtendedInfo later reads offer listings and the first attribute set
 * from that instance. It writes seller count, lowest price and shipping, release date and package
 * dimensions into _info, then defers to the base record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace MiroLix.Search.AmazonMWS
{
    using Diagnostics;

    public class AmazonMWSRecord : Record
    {
        /// <summary>
        /// Stays null until the first non-null Product assignment, then accumulates sections across
        /// later assignments.
        /// </summary>
        private Products.Model.Product  _product;
        public AmazonMWSRecord(Search engin, string asin)
            : base (engin)
        {
            // The ASIN is the record's identifier under Code.ASIN and is copied back out as the
            // first extended-info entry.
            _id[Code.ASIN] = asin;
        }

        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            // Every key is reset to "0" first, so a missing section, or an exception part way
            // through, leaves that field at "0" rather than a value from an earlier call.
            _info["ASIN"]            = _id[Code.ASIN];
            _info["Number of sellers"]  = "0";
            _info["Lowest price"]       = "0";
            _info["Lowest shipping"]    = "0";
            _info["Release Date"]       = "0";
            _info["weight(kg)"]         = "0";
            _info["height(cm)"]         = "0";
            _info["length(cm)"]         = "0";
            _info["width(cm)"]          = "0";
            // Any exception here is only written to debug output, including the one raised when
            // Product was never assigned. Fields filled before the failure keep their values and
            // the rest stay "0".
            try
            {
                if (_product.IsSetLowestOfferListings() == true)
                {
                    _info["Number of sellers"] = _product.LowestOfferListings.LowestOfferListing.Count.ToString();
                    // Only the first listing is read for price and shipping; an empty list gives a
                    // count of "0" and leaves both prices at "0".
                    if (0 < _product.LowestOfferListings.LowestOfferListing.Count && _product.LowestOfferListings.LowestOfferListing[0].IsSetPrice() == true)
                    {
                        // Each value is the amount followed by its currency code in parentheses,
                        // e.g. amount 12.50 with code USD gives "12.50 (USD)".
                        _info["Lowest price"]    = string.Format("{0} ({1})", _product.LowestOfferListings.LowestOfferListing[0].Price.ListingPrice.Amount, _product.LowestOfferListings.LowestOfferListing[0].Price.ListingPrice.CurrencyCode);
                        _info["Lowest shipping"] = string.Format("{0} ({1})", _product.LowestOfferListings.LowestOfferListing[0].Price.Shipping.Amount, _product.LowestOfferListings.LowestOfferListing[0].Price.Shipping.CurrencyCode);
                    }
                }

                if (Product.IsSetAttributeSets() == true && Product.AttributeSets.IsSetAny() == true && 0 < Product.AttributeSets.Any.Count)
                {
                    // Only the first element of the attribute set is examined.
                    var  node     = (XmlElement)Product.AttributeSets.Any[0];
                    // Strips the element's namespace prefix from the serialized text and reparses
                    // it, so the unprefixed XPath queries below can match its children.
                    var  inx_xml  = node.OuterXml.Replace(node.Prefix + ":", "");
                    var  xml_doc  = new XmlDocument();
                    xml_doc.LoadXml( inx_xml );
                    var  xmn_release_date = xml_doc.SelectSingleNode(".//ReleaseDate");
                    if (xmn_release_date != null)
                    {
                        _info["Release Date"] = xmn_release_date.InnerText;
                    }

                    var  xmn_height = xml_doc.SelectSingleNode(".//PackageDimensions/Height");
                    if (xmn_height != null)
                    {
                        // Parsed with the invariant culture, so a dot decimal separator is
                        // expected on any machine. Multiplying by 2.54 converts inches to
                        // centimetres, e.g. 10 becomes "25.40". A non-numeric value throws into
                        // the catch below.
                        _info["height(cm)"] = string.Format("{0:F2}", double.Parse(xmn_height.InnerText, CultureInfo.InvariantCulture) * 2.54);
                    }

                    var  xmn_length = xml_doc.SelectSingleNode(".//PackageDimensions/Length");
                    if (xmn_length != null)
                    {
                        _info["length(cm)"] = string.Format("{0:F2}", double.Parse(xmn_length.InnerText, CultureInfo.InvariantCulture) * 2.54);
                    }

                    var  xmn_width = xml_doc.SelectSingleNode(".//PackageDimensions/Width");
                    if (xmn_width != null)
                    {
                        _info["width(cm)"] = string.Format("{0:F2}", double.Parse(xmn_width.InnerText, CultureInfo.InvariantCulture) * 2.54);
                    }

                    var  xmn_weight = xml_doc.SelectSingleNode(".//PackageDimensions/Weight");
                    if (xmn_weight != null)
                    {
                        // 0.4535 converts pounds to kilograms, e.g. 2 gives 0.907, formatted as
                        // "0.91".
                        _info["weight(kg)"] = string.Format("{0:F2}", double.Parse(xmn_weight.InnerText, CultureInfo.InvariantCulture) * 0.4535);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString ());
            }
            // The boolean and reference come from the base implementation, called only after _info
            // is filled.
            return  base.GetExtendedInfo (out reference);
        }

        /// <summary>
        /// The getter returns the internally held merged instance, not the object last assigned.
        /// Assigning null is ignored. Otherwise each non-null section of the value replaces the
        /// matching section, while sections that are null in the value keep what earlier
        /// assignments stored, so separate responses can be combined.
        /// </summary>
        public Products.Model.Product  Product
        {
            get{ return _product;  }
            set
            {
                if (null == value)
                {
                    return ;
                }
                if (null == _product)
                {
                    // Created on first assignment, so even that assignment goes through the
                    // section-by-section merge below instead of holding the caller's object.
                    _product = new Products.Model.Product();
                }
                if (null != value.AttributeSets)
                {
                    _product.AttributeSets = value.AttributeSets; 
                } 
                if (null != value.CompetitivePricing)
                {
                    _product.CompetitivePricing = value.CompetitivePricing; 
                } 
                if (null != value.Identifiers)
                { 
                    _product.Identifiers = value.Identifiers; 
                } 
                if (null != value.LowestOfferListings)
                { 
                    _product.LowestOfferListings = value.LowestOfferListings; 
                } 
                if (null != value.Offers)
                { 
                    _product.Offers = value.Offers; 
                } 
                if (null != value.Relationships)
                { 
                    _product.Relationships = value.Relationships; 
                } 
                if (null != value.SalesRankings)
                { 
                    _product.SalesRankings = value.SalesRankings; 
                } 
            }
        }
    }
}
