/*
 * Maps a readable report name to its MWS report type code: the constructor stores the name, and
 * Value looks it up in a fixed table.
 */
using System.Collections.Generic;
using Velnefen.Search.AmazonMWS.XSD;

namespace Velnefen.Search.AmazonMWS
{
    namespace Reports
    {
        public class ReportType
        {
            private string _key = "ProductFeed";
            private IDictionary<string, string> _value = new Dictionary<string, string>()
            {
                {"InventoryReport", "_GET_FLAT_FILE_OPEN_LISTINGS_DATA_"},
                {"OpenListingsReport", "_GET_MERCHANT_LISTINGS_DATA_BACK_COMPAT_"},
                {"ActiveListingsReport", "_GET_MERCHANT_LISTINGS_DATA_"},
                {"OpenListingsLiteReport", "_GET_MERCHANT_LISTINGS_DATA_LITE_"},
                {"OpenListingsLiterReport", "_GET_MERCHANT_LISTINGS_DATA_LITER_"},
                {"SoldListingsReport", "_GET_CONVERGED_FLAT_FILE_SOLD_LISTINGS_DATA_"},
                {"CanceledListingsReport", "_GET_MERCHANT_CANCELLED_LISTINGS_DATA_"},
                {"ListingQualityandSuppressedListingReport", "_GET_MERCHANT_LISTINGS_DEFECT_DATA_"}
            };

            public ReportType(string key)
            {
                _key = key;
            }

            public string Value
            {
                // Matching is exact and case-sensitive, so "inventoryreport" or any unknown name
                // gives string.Empty; a null name makes ContainsKey throw ArgumentNullException.
                get { return _value.ContainsKey(_key) ? _value[_key] : string.Empty; }
            }
        }
    }
}
