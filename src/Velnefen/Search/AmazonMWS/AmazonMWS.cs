/*
 * Wraps the MWS Products and Feeds APIs for one seller and marketplace: product lookups by ASIN, a
 * service-status check, and repricing through a submitted pricing feed. The public constructor
 * picks the marketplace id and both service URLs from static tables keyed by Nation, then builds
 * the two clients that the API methods call. Do is the search entry point: it reads ';'-separated
 * command names from the condition, fetches lowest offers and then matching products in fixed-size
 * batches, and merges both into one AmazonMWSRecord per ASIN. Reprice submits one feed, polls its
 * status until it finishes, and prints the result. AmazonMWSRecord later flattens the merged
 * product data into display fields such as lowest price and package dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.IO;
using System.Globalization;
using Velnefen.Search.AmazonMWS.Feed;
using Velnefen.Search.AmazonMWS.Feed.Model;
using Velnefen.Search.AmazonMWS.Products;
using Velnefen.Search.AmazonMWS.Products.Model;
using Velnefen.Search.AmazonMWS.XSD;
using Velnefen.Search.Amazon;

namespace Velnefen.Search.AmazonMWS
{
    public class AmazonMWS : Amazon.Amazon
    {
        /// <summary>
        /// Both clients are created only in the public constructor, from the credentials and the
        /// per-area service URLs, and every API method here calls through them.
        /// </summary>
        private AmazonMwsProductsClient productService = null;
        private AmazonMwsFeedClient feedService = null;
        /// <summary>
        /// Its ServiceURL is filled from ProductServiceUrl in the public constructor before the
        /// products client is built from it.
        /// </summary>
        AmazonMwsProductsConfig productCnf = new AmazonMwsProductsConfig();

        #region Product request

        /// <summary>
        /// One request object per operation is kept as a field and refilled on each call, so after
        /// a call its SellerId, MarketplaceId and ASIN list still hold that call's values. Only the
        /// lowest-offers, matching-product and service-status requests are used in this class.
        /// </summary>
        GetMatchingProductRequest          getMatchingProduct          = new GetMatchingProductRequest();
        GetCompetitivePricingForASINRequest getCompetitivePricingForASIN = new GetCompetitivePricingForASINRequest();
        GetLowestOfferListingsForASINRequest getLowestOfferListingsForASIN = new GetLowestOfferListingsForASINRequest();
        GetMyPriceForASINRequest            getMyPriceForASIN           = new GetMyPriceForASINRequest();
        GetProductCategoriesForASINRequest  getProductCategoriesForASIN = new GetProductCategoriesForASINRequest();
        GetMatchingProductForIdRequest      getMatchingProductForId     = new GetMatchingProductForIdRequest();
        GetCompetitivePricingForSKURequest  getCompetitivePricingForSKU = new GetCompetitivePricingForSKURequest();
        GetLowestOfferListingsForSKURequest getLowestOfferListingsForSKU = new GetLowestOfferListingsForSKURequest();
        GetMyPriceForSKURequest             getMyPriceForSKU            = new GetMyPriceForSKURequest();
        GetProductCategoriesForSKURequest   getProductCategoriesForSKU  = new GetProductCategoriesForSKURequest();
        ListMatchingProductsRequest         listMatchingProducts        = new ListMatchingProductsRequest();
        GetServiceStatusRequest             getServiceStatus            = new GetServiceStatusRequest();
        #endregion
        /// <summary>
        /// Fallback returned by Currency when Area has no entry in CurrencyCollection.
        /// </summary>
        private string _currency = "DEFAULT";

        /// <summary>
        /// Asks for the lowest offer listings of all given ASINs in one request and returns the
        /// per-ASIN results. An AmazonMwsProductsException is swallowed and yields null, which Do
        /// treats as an empty batch; any other exception reaches the caller. Do passes at most 20
        /// ASINs per call.
        /// </summary>
        public List<GetLowestOfferListingsForASINResult> GetLowestOfferListingsForASIN(List<string> asin)
        {
            try
            {
                getLowestOfferListingsForASIN.SellerId = merchantId;
                getLowestOfferListingsForASIN.MarketplaceId = marketplaceId;
                var list = new ASINListType();
                list.ASIN = asin;
                getLowestOfferListingsForASIN.ASINList = list;

                var resp = productService.GetLowestOfferListingsForASIN(getLowestOfferListingsForASIN);
                return resp.GetLowestOfferListingsForASINResult;
            }
            catch (AmazonMwsProductsException ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetLowestOfferListingsForASIN but for full product data; Do passes at
        /// most 10 ASINs per call and merges the results into records made by the lowest-offers
        /// pass.
        /// </summary>
        public List<GetMatchingProductResult> GetMatchingProduct(List<string> asin)
        {
            try
            {
                getMatchingProduct.SellerId = merchantId;
                getMatchingProduct.MarketplaceId = marketplaceId;
                var list = new ASINListType();
                list.ASIN = asin;
                getMatchingProduct.ASINList = list;

                var resp = productService.GetMatchingProduct(getMatchingProduct);
                return resp.GetMatchingProductResult;
            }
            catch (AmazonMwsProductsException ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Starts at RED, and only a response with a Status set can change it. An empty merchant
        /// id, access key or secret key returns RED without contacting the service, and an
        /// AmazonMwsProductsException from the call also leaves RED.
        /// </summary>
        public AmazonMwsStatus GetServiceStatus()
        {
            var status = AmazonMwsStatus.RED;
            if (merchantId.Length == 0 ||
                accessKeyId.Length == 0 ||
                secretAccessKey.Length == 0)
            {
                return status;
            }
            try
            {
                getServiceStatus.SellerId = merchantId;
                var resp = productService.GetServiceStatus(getServiceStatus);
                if (resp.IsSetGetServiceStatusResult())
                {
                    var getServiceStatusResult = resp.GetServiceStatusResult;
                    if (getServiceStatusResult.IsSetStatus())
                    {
                        switch (getServiceStatusResult.Status)
                        {
                            // Maps the service enum onto AmazonMwsStatus one to one; any value not
                            // listed falls to RED.
                            case ServiceStatusEnum.GREEN: status = AmazonMwsStatus.GREEN; break;
                            case ServiceStatusEnum.GREEN_I: status = AmazonMwsStatus.GREEN_I; break;
                            case ServiceStatusEnum.YELLOW: status = AmazonMwsStatus.YELLOW; break;
                            case ServiceStatusEnum.RED: default: status = AmazonMwsStatus.RED; break;
                        }
                    }
                    if (getServiceStatusResult.IsSetTimestamp())
                    {
                    }
                    if (getServiceStatusResult.IsSetMessageId())
                    {
                    }
                    if (getServiceStatusResult.IsSetMessages())
                    {
                        var messages = getServiceStatusResult.Messages;
                        foreach (var internalValue in messages.Message)
                        {
                            if (internalValue.IsSetLocale())
                            {
                            }
                            if (internalValue.IsSetText())
                            {
                            }
                        }
                    }
                }
                if (resp.IsSetResponseMetadata())
                {
                    var responseMetadata = resp.ResponseMetadata;
                    if (responseMetadata.IsSetRequestId())
                    {
                    }
                }
            }
            catch (AmazonMwsProductsException ex)
            {
            }
            return status;
        }

        /// <summary>
        /// Looks up the currency code for Area; a nation without an entry, such as China, gives
        /// "DEFAULT".
        /// </summary>
        public string Currency
        {
            get
            {
                return CurrencyCollection.ContainsKey(Area) 
                    ? CurrencyCollection[Area]
                    : _currency;
            }
        }

        #region Feed request

        AmazonMwsFeedConfig feedCnf = new AmazonMwsFeedConfig();
        /// <summary>
        /// Initial values only; the public constructor replaces all four, taking marketplaceId from
        /// MaretPlaceID for the chosen area.
        /// </summary>
        string accessKeyId = "YOUR_ACCESS_KEY_ID";
        string secretAccessKey = "YOUR_SECRET_ACCESS_KEY";
        string merchantId = "YOUR_MERCHANT_ID";
        string marketplaceId = "ATVPDKIKX0DER";
        /// <summary>
        /// Supplies the feed document that getSubmissionIdList fills with prices.
        /// </summary>
        XsdRule rule = new XsdRule();

        /// <summary>
        /// Asks the service for the status of every id in the list and returns true only when each
        /// returned submission is _DONE_ or _CANCELLED_. It stops at the first other status, and
        /// returns false when the response has no result or any exception is thrown, so Reprice
        /// keeps polling in those cases. If the result holds no submissions, the loop never runs
        /// and true is returned.
        /// </summary>
        private bool checkSubmissionDone(IList<string> SubmissionIdList)
        {
            bool ret = true;
            GetFeedSubmissionListRequest request = new GetFeedSubmissionListRequest();
            request.Merchant = merchantId;
            request.FeedSubmissionIdList = new IdList { Id = SubmissionIdList.ToList() };
            try
            {
                GetFeedSubmissionListResponse response = feedService.GetFeedSubmissionList(request);
                if (response.IsSetGetFeedSubmissionListResult())
                {
                    GetFeedSubmissionListResult result = response.GetFeedSubmissionListResult;
                    List<FeedSubmissionInfo> list = result.FeedSubmissionInfo;
                    // Each status arrives as text, so it is compared against the member names that
                    // ToString produces for FeedProcessingStatus.
                    foreach (FeedSubmissionInfo info in list)
                    {
                        Console.WriteLine("{0}: {1}", info.FeedSubmissionId, info.FeedProcessingStatus);
                        // A cancelled feed never becomes done, so it ends the wait too; its
                        // result call then fails at the service.
                        if (!info.FeedProcessingStatus.Equals(FeedProcessingStatus._DONE_.ToString()) && !info.FeedProcessingStatus.Equals(FeedProcessingStatus._CANCELLED_.ToString()))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                else
                {
                    // A response without a result counts as not done, so Reprice polls again.
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                // Every exception type is printed and treated as not done, so Reprice tries again
                // on its next poll instead of stopping.
                Console.WriteLine(ex.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds one pricing feed holding every entry of the dictionary, submits it, and returns a
        /// list with that submission's id, or an empty list if the response lacks an id or an
        /// AmazonMwsFeedException is thrown. Each key and value is passed to SetPrice as given, and
        /// an empty dictionary still submits a feed.
        /// </summary>
        private IList<string> getSubmissionIdList(IDictionary<string, string> list)
        {
            var ret = new List<string>();
            try
            {
                SubmitFeedRequest submitfeedrequest = new SubmitFeedRequest();
                submitfeedrequest.Merchant = merchantId;
                submitfeedrequest.MarketplaceIdList = new IdList
                                                          {
                                                              Id = new List<string>() { marketplaceId }
                                                          };
                var doc = rule.Feed;
                foreach (var row in list)
                {
                    doc.SetPrice(row.Key, row.Value);
                }
                submitfeedrequest.FeedContent = doc.Content;
                // The MD5 is calculated over the same stream that is uploaded; Position is then
                // set back to 0 so SubmitFeed reads the content from its first byte.
                submitfeedrequest.ContentMD5 = AmazonMwsFeedClient.CalculateContentMD5(submitfeedrequest.FeedContent);
                submitfeedrequest.FeedContent.Position = 0;
                submitfeedrequest.FeedType = new FeedType("PricingFeed").Value;
                SubmitFeedResponse response = feedService.SubmitFeed(submitfeedrequest);
                if (response.IsSetSubmitFeedResult())
                {
                    SubmitFeedResult submitFeedResult = response.SubmitFeedResult;
                    if (submitFeedResult.IsSetFeedSubmissionInfo())
                    {
                        FeedSubmissionInfo feedSubmissionInfo = submitFeedResult.FeedSubmissionInfo;
                        // At most one id is added, since a single feed is submitted per call.
                        if (feedSubmissionInfo.IsSetFeedSubmissionId())
                        {
                            ret.Add(feedSubmissionInfo.FeedSubmissionId);
                        }
                    }
                }
            }
            catch (AmazonMwsFeedException ex)
            {
                // The error details are printed and the empty list is returned, which makes
                // Reprice return false.
                Console.WriteLine("Caught Exception: " + ex.Message);
                Console.WriteLine("Response Status Code: " + ex.StatusCode);
                Console.WriteLine("Error Code: " + ex.ErrorCode);
                Console.WriteLine("Error Type: " + ex.ErrorType);
                Console.WriteLine("Request ID: " + ex.RequestId);
                Console.WriteLine("XML: " + ex.XML);
                Console.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
            }
            return ret;
        }

        /// <summary>
        /// Blocks the calling thread. It polls once a minute with no cap on the number of polls, so
        /// it returns only after the service reports every submission done or cancelled. It returns
        /// false only when no submission id was obtained.
        /// </summary>
        public bool Reprice(IDictionary<string, string> list)
        {
            // An empty list means the submit failed or returned no id, so there is nothing to
            // poll.
            IList<string> submissions = getSubmissionIdList(list);
            if (submissions.Count == 0)
            {
                return false;
            }
            while (!checkSubmissionDone(submissions))
            {
                // Waits one minute between polls; the first check runs right after the submit.
                Thread.Sleep(new TimeSpan(0, 1, 0));
            }

            // 16384 is only the starting capacity; the MemoryStream grows if the result is larger.
            using (MemoryStream fsFeedSubmissionResult = new MemoryStream(Convert.ToInt32(16384)))
            {
                var getFeedSubmissionResultRequest = new GetFeedSubmissionResultRequest();
                getFeedSubmissionResultRequest.Merchant = merchantId;
                // Only the first id is fetched; getSubmissionIdList never returns more than one.
                getFeedSubmissionResultRequest.FeedSubmissionId = submissions[0];
                getFeedSubmissionResultRequest.FeedSubmissionResult = fsFeedSubmissionResult;
                // Make the call to Amazon MWS
                feedService.GetFeedSubmissionResult(getFeedSubmissionResultRequest);

                // Write the raw feed submission result to the console
                byte[] content = new byte[fsFeedSubmissionResult.Length];
                // Rewinds so Read copies the result from its first byte, whatever position the
                // service call left.
                fsFeedSubmissionResult.Position = 0;
                // A MemoryStream read returns every requested byte that exists, so one call fills
                // the buffer of Length bytes.
                fsFeedSubmissionResult.Read(content, 0, (int)fsFeedSubmissionResult.Length);
                Console.WriteLine(Encoding.UTF8.GetString(content));
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Chains to the private constructor, which passes area to the base and sets Area, then
        /// stores the credentials and picks the marketplace id and both service URLs for that area
        /// before building the clients. The area must be a key of MaretPlaceID, FeedServiceUrl and
        /// ProductServiceUrl, which list the same ten nations; Australia, Mexico or Brazil make the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public AmazonMWS(string access_key, string secret_key, string seller_id, Nation area = Nation.UnitedStates)
            : this(area)
        {
            accessKeyId = access_key;
            secretAccessKey = secret_key;
            merchantId = seller_id;

            marketplaceId = MaretPlaceID[area];
            feedCnf.ServiceURL = FeedServiceUrl[area];
            productCnf.ServiceURL = ProductServiceUrl[area];

            // Clients are created last so they receive the credentials and URLs assigned just
            // above.
            productService = new AmazonMwsProductsClient(accessKeyId, secretAccessKey, productCnf);
            feedService = new AmazonMwsFeedClient(accessKeyId, secretAccessKey, feedCnf);
        }

        /// <summary>
        /// Reached only by chaining from the public constructor; on its own it leaves the
        /// credentials and clients unset.
        /// </summary>
        private AmazonMWS(Nation area)
            : base(area)
        {
            Area = area;
        }

        /// <summary>
        /// Products endpoint per nation, copied into productCnf by the public constructor.
        /// </summary>
        private static IDictionary<Nation, string> ProductServiceUrl = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "https://mws.amazonservices.com/Products/2011-10-01"},
            {Nation.Canada,        "https://mws.amazonservices.ca/Products/2011-10-01"},
            {Nation.Germany,   "https://mws-eu.amazonservices.com/Products/2011-10-01"},
            {Nation.Spain,     "https://mws-eu.amazonservices.com/Products/2011-10-01"},
            {Nation.France,    "https://mws-eu.amazonservices.com/Products/2011-10-01"},
            {Nation.India,     "https://mws-eu.amazonservices.in/Products/2011-10-01"},
            {Nation.Italy,     "https://mws-eu.amazonservices.com/Products/2011-10-01"},
            {Nation.UnitedKingdom, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
            {Nation.Japan,         "https://mws.amazonservices.jp/Products/2011-10-01"},
            {Nation.China,         "https://mws.amazonservices.com.cn/Products/2011-10-01"}
        };

        /// <summary>
        /// Feeds endpoint per nation, copied into feedCnf by the public constructor.
        /// </summary>
        private static IDictionary<Nation, string> FeedServiceUrl = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "https://mws.amazonservices.com"},
            {Nation.Canada,        "https://mws.amazonservices.ca"},
            {Nation.Germany,        "https://mws.amazonservices.de"},
            {Nation.Spain,        "https://sellercentral.amazon.es"},
            {Nation.France,        "https://mws.amazonservices.fr"},
            {Nation.India,     "https://sellercentral.amazon.it"},
            {Nation.Italy,     "https://mws.amazonservices.it"},
            {Nation.UnitedKingdom,    "https://mws.amazonservices.co.uk"},
            {Nation.Japan,            "https://mws.amazonservices.jp"},
            {Nation.China,         "https://mws.amazonservices.com.cn"}
        };

        /// <summary>
        /// Currency codes read by Currency; it lists Australia, Mexico and Brazil, which have no
        /// marketplace id or URLs here, and has no entry for China.
        /// </summary>
        private static IDictionary<Nation, string> CurrencyCollection = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "USD"},
            {Nation.Canada,        "CAD"},
            {Nation.Germany,        "EUR"},
            {Nation.Spain,        "EUR"},
            {Nation.France,        "EUR"},
            {Nation.India,     "INR"},
            {Nation.Italy,     "EUR"},
            {Nation.UnitedKingdom,    "GBP"},
            {Nation.Japan,            "JPY"},
            {Nation.Australia,            "AUD"},
            {Nation.Mexico,             "MXN"},
            {Nation.Brazil,   "BRL"}
        };

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list are seen through _header.
        /// </summary>
        public void SetHeader(List<string> headers)
        {
            _header = headers;
        }

        /// <summary>
        /// Command names that Do accepts, since it drops any name not found here, and the values
        /// ConditionLimitedValue reports. The values 20 and 10 equal the batch sizes Do uses for
        /// the two commands it runs. Do never matches the empty-string key, because empty entries
        /// are removed during the split.
        /// </summary>
        private static IDictionary<string, int> _conditionLimitedValue
            = new Dictionary<string, int>()
              {
                  {"GetMatchingProduct", 10},
                  {"GetMatchingProductForId", 5},
                  {"GetCompetitivePricingForSKU", 20},
                  {"GetCompetitivePricingForASIN", 20},
                  {"GetLowestOfferListingsForSKU", 20},
                  {"GetLowestOfferListingsForASIN", 20},
                  {"GetMyPriceForSKU", 20},
                  {"GetMyPriceForASIN", 20},
                  {"GetProductCategoriesForSKU", 0},
                  {"GetProductCategoriesForASIN", 0},
                  {"GetServiceStatus", 0},
                  {"Reprice", 10},
                  {"", 0}
              };

        /// <summary>
        /// Milliseconds passed to Thread.Sleep after each batch; Do reads only the
        /// GetLowestOfferListingsForASIN and GetMatchingProduct entries.
        /// </summary>
        private static IDictionary<string, int> _waitTimeValue
            = new Dictionary<string, int>()
              {
                  {"GetMatchingProduct", 500},
                  {"GetMatchingProductForId", 500},
                  {"GetCompetitivePricingForSKU", 500},
                  {"GetCompetitivePricingForASIN", 500},
                  {"GetLowestOfferListingsForSKU", 500},
                  {"GetLowestOfferListingsForASIN", 500},
                  {"GetMyPriceForSKU", 500},
                  {"GetMyPriceForASIN", 500},
                  {"GetProductCategoriesForSKU", 500},
                  {"GetProductCategoriesForASIN", 500},
                  {"GetServiceStatus", 0},
                  {"Reprice", 500},
                  {"", 0}
              };

        /// <summary>
        /// Marketplace id per nation, chosen by the public constructor and sent with each product
        /// request.
        /// </summary>
        public static IDictionary<Nation, string> MaretPlaceID = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "ATVPDKIKX0DER"},
            {Nation.Canada, "A2EUQ1WTGCTBG2"},
            {Nation.Germany, "A1PA6795UKMFR9"},
            {Nation.Spain, "A1RKKUPIHCS9HS"},
            {Nation.France, "A13V1IB3VIYZZH"},
            {Nation.India, "A21TJRUUN4KGV"},
            {Nation.Italy, "APJ6JRA9NG5V4"},
            {Nation.UnitedKingdom, "A1F83G8C2ARO7P"},
            {Nation.Japan, "A1VC38T7YXB528"},
            {Nation.China, "AAHKV2X7AFYLW"}
        };

        /// <summary>
        /// Only GetLowestOfferListingsForASIN and GetMatchingProduct are acted on; other accepted
        /// names are kept in target but do nothing. Lowest offers run first so GetMatchingProduct
        /// can merge into the records they create. Every batch is followed by a sleep, the last one
        /// included.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            var ret = new List<Record>();

            var target = new List<string>();

            // Example: "GetMatchingProduct;;Foo" splits into two names, and "Foo" is dropped
            // because it is not a key of _conditionLimitedValue.
            string[] commands = cond.Category.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string command in commands)
            {
                if (_conditionLimitedValue.ContainsKey(command))
                {
                    target.Add(command);
                }
            }
            if (target.Contains("GetLowestOfferListingsForASIN"))
            {
                // Batches of 20: with 45 keys the loop copies 20, 20 and then 5 keys (Math.Min(20,
                // 45 - 40)); unused slots of the fresh array stay null and are filtered out before
                // the call, as are null entries already in cond.Keys.
                for (int i = 0; i < cond.Keys.Count; i += 20)
                {
                    var keys = new string[20];
                    cond.Keys.CopyTo(i, keys, 0,
                        Math.Min(20, cond.Keys.Count - i));
                    var rst = GetLowestOfferListingsForASIN(keys.Where(p => p != null).ToList());
                    if (rst != null)
                    {
                        foreach (var product in rst)
                        {
                            // One new record per returned result; this pass does not look for
                            // existing records, so a repeated ASIN gives repeated records.
                            ret.Add(new AmazonMWSRecord(this, product.ASIN){Product = product.Product});
                        }
                    }
                    Thread.Sleep(_waitTimeValue["GetLowestOfferListingsForASIN"]);
                }
            }

            if (target.Contains("GetMatchingProduct"))
            {
                // Same batching with 10 keys per request; 25 keys give batches of 10, 10 and 5.
                for (int i = 0; i < cond.Keys.Count; i += 10)
                {
                    var keys = new string[10];
                    cond.Keys.CopyTo(i, keys, 0,
                        Math.Min(10, cond.Keys.Count - i));
                    var rst = GetMatchingProduct(keys.Where(p => p != null).ToList());
                    if (rst != null)
                    {
                        foreach (var product in rst)
                        {
                            var rr = product;
                            // Find returns the first record in ret with this ASIN, or null. When
                            // none exists a new record is added; otherwise the Product setter
                            // merges the matching-product fields into it without erasing the
                            // lowest offer listings from the first pass.
                            var record = ret.Find(t => t.ID[Code.ASIN].Equals(rr.ASIN));
                            var apark = record as AmazonMWSRecord;
                            if (apark != null)
                            {
                                apark.Product = product.Product;
                            }
                            else
                            {
                                ret.Add(new AmazonMWSRecord(this, product.ASIN){ Product = product.Product });
                            }
                        }
                    }

                    Thread.Sleep(_waitTimeValue["GetMatchingProduct"]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the table value for a known command and 0 for any other name.
        /// </summary>
        public override int ConditionLimitedValue(string condition)
        {
            return _conditionLimitedValue.ContainsKey(condition)
                ? _conditionLimitedValue[condition]
                : 0;
        }
    }

    /// <summary>
    /// Search result for one ASIN, holding product data merged from one or more MWS responses and
    /// turning it into display fields.
    /// </summary>
    public class AmazonMWSRecord : Record
    {
        private Product _product = null;

        /// <summary>
        /// The ASIN is stored under Code.ASIN, the key Do searches by when merging.
        /// </summary>
        public AmazonMWSRecord(Search engin, string asin) : base(engin)
        { 
            _id[Code.ASIN] = asin;
        }

        /// <summary>
        /// Fills _info with fixed keys, first set to "0" so every key exists even when data is
        /// absent or parsing fails, then overwrites them from the product. Any exception ends the
        /// filling silently and keeps the values set so far; a record whose Product was never set
        /// throws on the first check and reports only defaults and its ASIN.
        /// </summary>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            _info["ASIN"] = _id[Code.ASIN];
            _info["Number of sellers"] = "0";
            _info["Lowest price"] = "0";
            _info["Lowest shipping"] = "0";
            _info["Release Date"] = "0";
            _info["weight(kg)"] = "0";
            _info["height(cm)"] = "0";
            _info["length(cm)"] = "0";
            _info["width(cm)"] = "0";
            try
            {
                if (_product.IsSetLowestOfferListings())
                {
                    _info["Number of sellers"] = _product.LowestOfferListings.LowestOfferListing.Count.ToString();
                    // Listing [0] supplies both price and shipping, each shown as amount then
                    // currency in brackets, e.g. "12.99 (USD)"; with zero listings the seller
                    // count becomes "0" and both prices keep their default.
                    if (_product.LowestOfferListings.LowestOfferListing.Count > 0
                        && _product.LowestOfferListings.LowestOfferListing[0].IsSetPrice())
                    {
                        _info["Lowest price"] = string.Format("{0} ({1})",
                            _product.LowestOfferListings.LowestOfferListing[0].Price.ListingPrice.Amount,
                            _product.LowestOfferListings.LowestOfferListing[0].Price.ListingPrice.CurrencyCode);
                        _info["Lowest shipping"] = string.Format("{0} ({1})",
                            _product.LowestOfferListings.LowestOfferListing[0].Price.Shipping.Amount,
                            _product.LowestOfferListings.LowestOfferListing[0].Price.Shipping.CurrencyCode);
                    }
                }

                // Only the first element of AttributeSets.Any is read, cast to XmlElement; a node
                // of another kind throws and lands in the catch.
                if (Product.IsSetAttributeSets() &&
                    Product.AttributeSets.IsSetAny())
                {
                    if (Product.AttributeSets.Any.Count > 0)
                    {
                        var rootNode = (System.Xml.XmlElement)Product.AttributeSets.Any[0];
                        // Removing the prefix text from the serialized XML before reloading lets
                        // the XPath queries below use plain names such as ReleaseDate; for a
                        // prefix "ns2", every "ns2:" is removed.
                        var xmlStr = rootNode.OuterXml.Replace(rootNode.Prefix + ":", "");
                        var doc = new System.Xml.XmlDocument();
                        doc.LoadXml(xmlStr);
                        // Paths start with .// so the element is found at any depth; an absent
                        // node keeps the default "0".
                        var release_date = doc.SelectSingleNode(".//ReleaseDate");
                        if (release_date != null)
                        {
                            _info["Release Date"] = release_date.InnerText;
                        }
                        // Dimensions are parsed with the invariant culture, so '.' is the decimal
                        // mark, then scaled by 2.54 and formatted with two decimals: a Height of
                        // 10 becomes "25.40". Text that fails to parse throws, leaving this and
                        // every later field at "0".
                        var height = doc.SelectSingleNode(".//PackageDimensions/Height");
                        if (height != null)
                        {
                            //cm
                            _info["height(cm)"] = string.Format("{0:F2}", Double.Parse(height.InnerText, CultureInfo.InvariantCulture) * 2.54);
                        }
                        var length = doc.SelectSingleNode(".//PackageDimensions/Length");
                        if (length != null)
                        {
                            _info["length(cm)"] = string.Format("{0:F2}", Double.Parse(length.InnerText, CultureInfo.InvariantCulture) * 2.54);
                        }
                        var width = doc.SelectSingleNode(".//PackageDimensions/Width");
                        if (width != null)
                        {
                            _info["width(cm)"] = string.Format("{0:F2}", Double.Parse(width.InnerText, CultureInfo.InvariantCulture) * 2.54);
                        }
                        // Weight is scaled by 0.4535, so 2 gives 0.907, shown as "0.91".
                        var weight = doc.SelectSingleNode(".//PackageDimensions/Weight");
                        if (weight != null)
                        {
                            // kg
                            _info["weight(kg)"] = string.Format("{0:F2}", Double.Parse(weight.InnerText, CultureInfo.InvariantCulture) * 0.4535);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            return base.GetExtendedInfo(out reference);
        }

        /// <summary>
        /// The setter merges rather than replaces: a null value is ignored, and each non-null part
        /// of value overwrites the matching part of the stored product, which is created on first
        /// use. So Do can assign lowest-offer data and then attribute data to the same record and
        /// keep both. The getter returns null until a non-null value is set.
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set 
            {
                if (value == null)
                {
                    return;
                }
                if (_product == null)
                {
                    _product = new Product();
                }
                if (value.AttributeSets != null)
                {
                    _product.AttributeSets = value.AttributeSets;
                }
                if (value.CompetitivePricing != null)
                {
                    _product.CompetitivePricing = value.CompetitivePricing;
                }
                if (value.Identifiers != null)
                {
                    _product.Identifiers = value.Identifiers;
                }
                if (value.LowestOfferListings != null)
                {
                    _product.LowestOfferListings = value.LowestOfferListings;
                }
                if (value.Offers != null)
                {
                    _product.Offers = value.Offers;
                }
                if (value.Relationships != null)
                {
                    _product.Relationships = value.Relationships;
                }
                if (value.SalesRankings != null)
                {
                    _product.SalesRankings = value.SalesRankings;
                }
            }
        }
    }
}
