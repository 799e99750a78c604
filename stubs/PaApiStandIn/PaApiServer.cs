// Stand-in for the Amazon Product Advertising API (http://webservices.amazon.*/onca/xml), which
// can't be reached here. The site stand-in's server on 127.0.0.1 (SiteServer) with its own answers to proxy-style requests
// ("GET http://webservices.amazon.co.jp/onca/xml?... HTTP/1.1"), so AmazonPai runs unchanged
// through the default proxy (WebRequest.DefaultWebProxy).
//
// It recomputes each request's Signature Version 2 signature with its own test secret
// (HMAC-SHA256 of "GET\n{host}\n/onca/xml\n{sorted, RFC 3986-encoded query}") and refuses a wrong
// one, or an unknown access key, with an Errors/Error{Code, Message} document. Signed requests
// are answered from a data file, one item a line, tab-separated:
//     ASIN  Title  EAN  Price  SalesRank  [Merchant]
// Price is in major units (yen, dollars...); the Amount sent is in the API's units (yen as they
// are, others in cents). Merchant defaults to "Amazon".
// Operations: ItemSearch (Keywords: items whose ASIN or EAN equals it, or whose title holds every
// word of it) and ItemLookup (ItemId: comma-separated ASINs, or EANs with IdType=EAN; MerchantId
// keeps only that merchant's offers). ResponseGroup picks ItemAttributes, SalesRank and
// Offers/OfferSummary. Everything is sent as text/xml with status 200, as the client reads the
// Errors element from the document. Other URLs are answered from a folder of pages, as SiteServer
// does, when one is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Stubs
{
    public class PaApiServer : SiteServer
    {
        private readonly List<string[]> _items = new List<string[]>();
        private readonly string _accessKeyId;
        private readonly string _secret;

        /// <param name="itemsFile">the data file (see the top of this file)</param>
        /// <param name="accessKeyId">the one access key id it knows</param>
        /// <param name="secret">that key's secret, used to check signatures</param>
        /// <param name="folder">pages for every other URL (see SiteServer); null for none</param>
        public PaApiServer(string itemsFile, string accessKeyId, string secret, int port = 0, string folder = null) : base(folder, port)
        {
            foreach (string line in System.IO.File.ReadAllLines(itemsFile, Encoding.UTF8))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                {
                    _items.Add(line.Split('\t'));
                }
            }
            _accessKeyId = accessKeyId;
            _secret = secret;
        }

        /// <summary>Answers an API request; anything else goes to the folder.</summary>
        protected override byte[] Respond(string method, string url, string body, out string status, out string type)
        {
            Uri uri;
            if (method != "GET" || !Uri.TryCreate(url, UriKind.Absolute, out uri) ||
                !uri.Host.StartsWith("webservices.amazon.") || uri.AbsolutePath != "/onca/xml")
            {
                return base.Respond(method, url, body, out status, out type);
            }
            status = "200 OK";
            type = "text/xml; charset=UTF-8";
            return Encoding.UTF8.GetBytes(Answer(uri));
        }

        /// <summary>The XML answer to one API request.</summary>
        private string Answer(Uri uri)
        {
            var query = new List<KeyValuePair<string, string>>();
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                query.Add(new KeyValuePair<string, string>(name, value));
            }
            Func<string, string> param = name => query.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
            string operation = param("Operation") ?? string.Empty;

            if (param("AWSAccessKeyId") != _accessKeyId)
            {
                return Error(operation, "InvalidClientTokenId", "The AWS Access Key Id you provided does not exist in our records.");
            }
            if (param("Timestamp") == null || param("Signature") == null)
            {
                return Error(operation, "MissingParameter", "The request must contain the parameters Timestamp and Signature.");
            }
            string canonical = string.Join("&", query.Where(p => p.Key != "Signature")
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value)));
            string expected;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secret)))
            {
                expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(
                    "GET\n" + uri.Host.ToLowerInvariant() + "\n" + uri.AbsolutePath + "\n" + canonical)));
            }
            if (expected != param("Signature"))
            {
                return Error(operation, "SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided.");
            }

            IEnumerable<string[]> found;
            if (operation == "ItemSearch")
            {
                string keywords = param("Keywords") ?? string.Empty;
                string[] words = keywords.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
                found = _items.Where(i => i[0] == keywords || i[2] == keywords ||
                    (words.Length > 0 && words.All(w => i[1].IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)));
            }
            else if (operation == "ItemLookup")
            {
                int column = param("IdType") == "EAN" ? 2 : 0;
                string[] ids = (param("ItemId") ?? string.Empty).Split(',');
                found = _items.Where(i => ids.Contains(i[column]));
            }
            else
            {
                return Error(operation, "AWS.InvalidOperationParameter", "The Operation parameter is invalid.");
            }

            string tld = uri.Host.Substring("webservices.amazon.".Length);
            string[] groups = (param("ResponseGroup") ?? "Small").Split(',');
            string merchant = param("MerchantId");
            var items = new XElement("Items",
                new XElement("Request", new XElement("IsValid", "True")),
                new XElement("TotalResults", found.Count()),
                new XElement("TotalPages", found.Any() ? 1 : 0),
                found.Select(i => Item(i, tld, groups, merchant)));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(operation + "Response", items)).ToString();
        }

        private static XElement Item(string[] item, string tld, string[] groups, string merchant)
        {
            string currency = tld == "co.jp" ? "JPY" : tld == "com" ? "USD" : tld == "co.uk" ? "GBP" : tld == "ca" ? "CAD" :
                              tld == "cn" ? "CNY" : tld == "in" ? "INR" : tld == "com.br" ? "BRL" : tld == "com.mx" ? "MXN" : "EUR";
            decimal price = decimal.Parse(item[3], CultureInfo.InvariantCulture);
            long amount = (long)Math.Round(currency == "JPY" ? price : price * 100);
            Func<string, XElement> money = name => new XElement(name,
                new XElement("Amount", amount), new XElement("CurrencyCode", currency),
                new XElement("FormattedPrice", currency + " " + price.ToString(CultureInfo.InvariantCulture)));
            string seller = item.Length > 5 && item[5].Length > 0 ? item[5] : "Amazon";
            bool offered = string.IsNullOrEmpty(merchant) || merchant == "All" || merchant == seller;

            var x = new XElement("Item",
                new XElement("ASIN", item[0]),
                new XElement("DetailPageURL", "http://www.amazon." + tld + "/dp/" + item[0]));
            if (groups.Contains("SalesRank"))
            {
                x.Add(new XElement("SalesRank", item[4]));
            }
            if (groups.Contains("ItemAttributes"))
            {
                x.Add(new XElement("ItemAttributes", new XElement("EAN", item[2]), money("ListPrice"), new XElement("Title", item[1])));
            }
            if (groups.Contains("Offers") || groups.Contains("OfferSummary"))
            {
                x.Add(new XElement("OfferSummary", offered ? money("LowestNewPrice") : null,
                    new XElement("TotalNew", offered ? 1 : 0), new XElement("TotalUsed", 0)));
            }
            if (groups.Contains("Offers"))
            {
                x.Add(new XElement("Offers", new XElement("TotalOffers", offered ? 1 : 0),
                    offered ? new XElement("Offer",
                        new XElement("Merchant", new XElement("Name", seller)),
                        new XElement("OfferAttributes", new XElement("Condition", "New")),
                        new XElement("OfferListing", money("Price"), new XElement("Availability", "Usually ships in 24 hours"))) : null));
            }
            return x;
        }

        private static string Error(string operation, string code, string message)
        {
            return new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement((operation.Length > 0 ? operation : "Item") + "ErrorResponse",
                    new XElement("Errors", new XElement("Error", new XElement("Code", code), new XElement("Message", message))))).ToString();
        }

        /// <summary>RFC 3986: A-Z a-z 0-9 - _ . ~ as they are, every other UTF-8 byte as %XX.</summary>
        private static string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.' || b == '~')
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
