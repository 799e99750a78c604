using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MiroLix.Search.AmazonPai
{
    /// <summary>
    /// Signs Product Advertising API requests (AWS Signature Version 2) and builds the request URL
    /// on the API host of the nation.
    /// </summary>
    public class SignedRequestHelper
    {
        private const string REQUEST_URI = "/onca/xml";
        private const string REQUEST_METHOD = "GET";

        /// <summary>
        /// The API hosts. Any other nation is not served by the API.
        /// </summary>
        private static readonly IDictionary<Nation, string> _endpoints = new Dictionary<Nation, string>()
        {
            { Nation.UnitedStates, "webservices.amazon.com" },
            { Nation.Canada, "webservices.amazon.ca" },
            { Nation.UnitedKingdom, "webservices.amazon.co.uk" },
            { Nation.Germany, "webservices.amazon.de" },
            { Nation.France, "webservices.amazon.fr" },
            { Nation.Japan, "webservices.amazon.co.jp" },
            { Nation.Italy, "webservices.amazon.it" },
            { Nation.Spain, "webservices.amazon.es" },
            { Nation.China, "webservices.amazon.cn" },
            { Nation.India, "webservices.amazon.in" },
            { Nation.Brazil, "webservices.amazon.com.br" },
            { Nation.Mexico, "webservices.amazon.com.mx" },
        };

        private readonly string _endPoint;
        private readonly string _akid;
        private readonly byte[] _secret;

        /// <summary>
        /// Throws "Amazon Product Advertisement Api not supported!" for a nation the API does not
        /// serve; AmazonPai.Do falls back to the HTML scraper on exactly that message.
        /// </summary>
        public SignedRequestHelper(Nation area, string awsAccessKeyId, string awsSecretKey)
        {
            if (!_endpoints.TryGetValue(area, out _endPoint))
            {
                throw new Exception("Amazon Product Advertisement Api not supported!");
            }
            _akid = awsAccessKeyId ?? string.Empty;
            _secret = Encoding.UTF8.GetBytes(awsSecretKey ?? string.Empty);
        }

        /// <summary>
        /// Adds AWSAccessKeyId and Timestamp (now, unless the request carries one), sorts the parameters by ordinal name, and returns
        /// http://{host}/onca/xml?{query}&amp;Signature={signature}. The given dictionary is not changed.
        /// </summary>
        public string Sign(IDictionary<string, string> request)
        {
            SortedDictionary<string, string> sorted = new SortedDictionary<string, string>(request, new ParamComparer());
            sorted["AWSAccessKeyId"] = _akid;
            if (!sorted.ContainsKey("Timestamp"))
                sorted["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd\\THH:mm:ss\\Z", System.Globalization.CultureInfo.InvariantCulture);

            string query = CanonicalQuery(sorted);
            string toSign = REQUEST_METHOD + "\n" + _endPoint + "\n" + REQUEST_URI + "\n" + query;
            string signature;
            using (HMACSHA256 hmac = new HMACSHA256(_secret))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign)));
            }

            return "http://" + _endPoint + REQUEST_URI + "?" + query + "&Signature=" + PercentEncodeRfc3986(signature);
        }

        /// <summary>
        /// name=value pairs in the given order, joined by '&amp;', both percent-encoded.
        /// </summary>
        private static string CanonicalQuery(SortedDictionary<string, string> sorted)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> kvp in sorted)
            {
                pairs.Add(PercentEncodeRfc3986(kvp.Key) + "=" + PercentEncodeRfc3986(kvp.Value));
            }
            return String.Join("&", pairs.ToArray());
        }

        /// <summary>
        /// RFC 3986: only A-Z a-z 0-9 - _ . ~ stay as they are; every other UTF-8 byte becomes %XX
        /// (upper case), so a space is %20 and '+' is %2B.
        /// </summary>
        private static string PercentEncodeRfc3986(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(str ?? string.Empty))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
                    b == '-' || b == '_' || b == '.' || b == '~')
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}
