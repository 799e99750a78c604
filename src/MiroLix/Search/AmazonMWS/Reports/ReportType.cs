/*
 * Turns a report name chosen at construction into its report-type code string, using a fixed
 * lookup table. Value looks the name up on each read and returns an empty string for names the
 * table lacks.
 */
using System.Collections.Generic;

namespace MiroLix.Search.AmazonMWS.Reports
{
    /// <summary>
    /// Report type
    /// </summary>
    public class ReportType
    {
        private string _key = "ProductFeed";
        /// <summary>
        /// Keys match case-sensitively, because the dictionary uses the default string comparer.
        /// </summary>
        private IDictionary<string, string> _value = new Dictionary<string, string>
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
            get
            {
                // An unknown key yields an empty string rather than throwing; for example, the
                // default "ProductFeed" has no entry, so it gives empty. A null key makes
                // ContainsKey throw.
                if (!_value.ContainsKey(_key))
                {
                    return string.Empty;
                }
                return _value[_key];
            }
        }
    }
}
