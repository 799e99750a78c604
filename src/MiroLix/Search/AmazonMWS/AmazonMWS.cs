/*
 * Wraps the Amazon MWS Products and Feeds clients behind the shared Amazon search base class. The
 * constructor picks the service URLs and the marketplace for a Nation and builds both clients,
 * which every later call reuses; product calls also reuse request objects kept as fields and
 * overwrite their seller, marketplace and item list on each call. Do turns a Condition into a list
 * of operations and runs GetMatchingProduct first, in batches. The ASINs it found then go through
 * the pricing operations, and each answer is merged into the record with the same ASIN or added as
 * a new one. Product calls retry a throttled request after a 20-second pause, and Reprice submits
 * a pricing feed, polls once a minute until it is processed and prints the processing report.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using System.Linq;

using MiroLix.Search.Trns;
using MiroLix.Search.AmazonMWS.Products;
using MiroLix.Search;
using MiroLix.Search.AmazonMWS.Products.Model;
using MiroLix.Search.AmazonMWS.Feed;
using MiroLix.Search.AmazonMWS.Feed.Model;
using MiroLix.Search.AmazonMWS.XSD;
using MiroLix.Search.Amazon;

using Debug = MiroLix.Diagnostics.Debug;
using ResponseMetadata = MiroLix.Search.AmazonMWS.Products.Model.ResponseMetadata;

namespace MiroLix.Search.AmazonMWS
{
	/// <summary>
	/// Search backend over MWS: overrides Do and ConditionLimitedValue of the base class and adds
	/// direct product, status and repricing calls. A usable instance comes only from the public
	/// constructors, which both reach the credential constructor and create the two clients; the
	/// constructor taking only a Nation is private.
	/// </summary>
	public class AmazonMWS : MiroLix.Search.Amazon.Amazon
	{
		#region インスタンス変数

        /// <summary> アマゾンプロダクトサービス </summary>
        private AmazonMwsProductsClient productService;

        /// <summary> アマゾンフィードサービス </summary>
        private AmazonMwsFeedClient feedService;

        /// <summary>
        /// Products client configuration; its ServiceURL is set from ProductServiceUrl in the
        /// constructor before it is passed to the products client.
        /// </summary>
        private AmazonMwsProductsConfig productCnf = new AmazonMwsProductsConfig();

        #region リクエストオブジェクト


        /// <summary> マッチング商品の取得リクエスト </summary>
        private GetMatchingProductRequest getMatchingProduct = new GetMatchingProductRequest();

        /// <summary> 商品の価格と在庫状態取得リクエスト </summary>
        private GetCompetitivePricingForASINRequest getCompetitivePricingForASIN = new GetCompetitivePricingForASINRequest();

        /// <summary> 商品の新品コンディションのバイボックス価格取得リクエスト </summary>
        private GetLowestOfferListingsForASINRequest getLowestOfferListingsForASIN = new GetLowestOfferListingsForASINRequest();

        /// <summary> 商品の自分の出品情報取得リクエスト </summary>
        private GetMyPriceForASINRequest getMyPriceForASIN = new GetMyPriceForASINRequest();

        /// <summary> 商品のカテゴリ取得 </summary>
        private GetProductCategoriesForASINRequest getProductCategoriesForASIN = new GetProductCategoriesForASINRequest();


        /// <summary> ID指定によるマッチング商品の取得リクエスト </summary>
        private GetMatchingProductForIdRequest getMatchingProductForId = new GetMatchingProductForIdRequest();

        /// <summary> 商品の価格と在庫状態取得リクエスト </summary>
        private GetCompetitivePricingForSKURequest getCompetitivePricingForSKU = new GetCompetitivePricingForSKURequest();

        /// <summary> 商品の新品コンディションのバイボックス価格取得リクエスト </summary>
        private GetLowestOfferListingsForSKURequest getLowestOfferListingsForSKU = new GetLowestOfferListingsForSKURequest();

        /// <summary> 商品の自分の出品情報取得リクエスト </summary>
        private GetMyPriceForSKURequest getMyPriceForSKU = new GetMyPriceForSKURequest();

        /// <summary> 商品のカテゴリ取得リクエスト </summary>
        private GetProductCategoriesForSKURequest getProductCategoriesForSKU = new GetProductCategoriesForSKURequest();


        /// <summary> マッチング商品の取得リクエスト(注) </summary>
        private ListMatchingProductsRequest listMatchingProducts = new ListMatchingProductsRequest();

        /// <summary> サービスステータスの取得リクエスト </summary>
        private GetServiceStatusRequest getServiceStatus = new GetServiceStatusRequest();
        
        /// <summary>
        /// Fallback returned by Currency when CurrencyCollection has no entry for Area, e.g. China,
        /// which has service URLs but no currency.
        /// </summary>
        private string _currency = "DEFAULT";
        
        #endregion リクエストオブジェクト


        /// <summary>
        /// Feeds client configuration; its ServiceURL comes from FeedServiceUrl for the chosen
        /// area.
        /// </summary>
        private AmazonMwsFeedConfig feedCnf = new AmazonMwsFeedConfig();
        

        #region 初期設定情報

        /// <summary> アクセスキーID </summary>
        private string accessKeyId = "YOUR_ACCESS_KEY_ID";

        /// <summary> シークレットアクセスキー </summary>
        private string secretAccessKey = "YOUR_SECRET_ACCESS_KEY";

        /// <summary> マーチャントID </summary>
        private string merchantId = "YOUR_MERCHANT_ID";
        
        /// <summary> 処理対象のマーケットプレイスID </summary>
        private string marketplaceId = "ATVPDKIKX0DER";

        /// <summary> Xmlの出力形式を定義したクラス </summary>
        private XsdRule rule = new XsdRule();

        #endregion 初期設定情報

        #region 定数
        
        /// <summary>
        /// Products API endpoint per nation, read once by the constructor; several European nations
        /// share one host.
        /// </summary>
        private static IDictionary<Nation, string> ProductServiceUrl =
            new Dictionary<Nation, string> (){
                {Nation.UnitedStates, "https://mws.amazonservices.com/Products/2011-10-01"},
				{Nation.Canada, "https://mws.amazonservices.ca/Products/2011-10-01"},
				{Nation.Germany, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
				{Nation.Spain, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
				{Nation.France, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
				{Nation.India, "https://mws-eu.amazonservices.in/Products/2011-10-01"},
				{Nation.Italy, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
				{Nation.UnitedKingdom, "https://mws-eu.amazonservices.com/Products/2011-10-01"},
				{Nation.Japan, "https://mws.amazonservices.jp/Products/2011-10-01"},
				{Nation.China, "https://mws.amazonservices.com.cn/Products/2011-10-01"}
			};

        /// <summary>
        /// Default operation list that Do uses when the condition names no category; only the
        /// "asin" entry is read in this class.
        /// </summary>
        static Dictionary<string, List<string>> ProductSupportedReq = new Dictionary<string, List<string>>(){
            {"asin", new List<string>(){
                "GetProductCategories",
                "GetCompetitivePricing",
                "GetLowestOfferListings",
                "GetMatchingProduct",
                "GetMyPrice"
            }},
            {"id", new List<string>(){} }
        };

        /// <summary>
        /// Number of throttle retries allowed after the first attempt, shared by all instances
        /// because it is static. With 3, a request is sent at most four times, with a 20-second
        /// sleep before each of the three retries.
        /// </summary>
        public static int MaxRretryCntWhenRequestThrottled = 3;
		
		/// <summary>
		/// Feeds API host per nation, indexed directly by the constructor in the same way as
		/// ProductServiceUrl.
		/// </summary>
		private static IDictionary<Nation, string> FeedServiceUrl =
            new Dictionary<Nation, string> (){
                {Nation.UnitedStates, "https://mws.amazonservices.com"},
				{Nation.Canada, "https://mws.amazonservices.ca"},
				{Nation.Germany, "https://mws.amazonservices.de"},
				{Nation.Spain, "https://sellercentral.amazon.es"},
				{Nation.France, "https://mws.amazonservices.fr"},
				{Nation.India, "https://sellercentral.amazon.it"},
				{Nation.Italy, "https://mws.amazonservices.it"},
				{Nation.UnitedKingdom, "https://mws.amazonservices.co.uk"},
				{Nation.Japan, "https://mws.amazonservices.jp"},
				{Nation.China, "https://mws.amazonservices.com.cn"}
			};

        /// <summary>
        /// ISO currency code per nation, read by Currency; a nation without an entry falls back to
        /// _currency.
        /// </summary>
        private static IDictionary<Nation, string> CurrencyCollection =
            new Dictionary<Nation, string> (){
                {Nation.UnitedStates, "USD"},
                {Nation.Canada, "CAD"},
                {Nation.Germany, "EUR"},
                {Nation.Spain, "EUR"},
                {Nation.France, "EUR"},
                {Nation.India, "INR"},
                {Nation.Italy, "EUR"},
                {Nation.UnitedKingdom, "GBP"},
                {Nation.Japan, "JPY"},
                {Nation.Australia, "AUD"},
                {Nation.Mexico, "MXN"},
                {Nation.Brazil, "BRL"}
            };

        /// <summary>
        /// Per-operation limit. Do treats these keys as the set of accepted category names,
        /// ConditionLimitedValue returns the values, and the Do* helpers use the value as the size
        /// of their batch buffer.
        /// </summary>
        private static IDictionary<string, int> _conditionLimitedValue =
            new Dictionary<string, int>(){
                {"GetMatchingProduct", 10},
                {"GetMatchingProductForId", 5},
                {"GetCompetitivePricing", 20},
                {"GetLowestOfferListings", 20},
                {"GetMyPrice", 20},
                {"GetProductCategories", 0},
                {"GetServiceStatus", 0},
                {"Reprice", 10},
                {"", 0}
            };

        /// <summary>
        /// Milliseconds each Do* helper sleeps after a batch, spacing out successive requests of
        /// the same operation.
        /// </summary>
        private static IDictionary<string, int> _waitTimeValue =
            new Dictionary<string, int>(){
                {"GetMatchingProduct", 500},
                {"GetMatchingProductForId", 500},
                {"GetCompetitivePricing", 500},
                {"GetLowestOfferListings", 500},
                {"GetMyPrice", 500},
                {"GetProductCategories", 500},
                {"GetServiceStatus", 0},
                {"Reprice", 500},
                {"", 0}
            };

        #endregion 定数

		#endregion インスタンス変数

		#region メソッド
        
        #region 商品情報

        #region 商品情報取得系

        public List<GetMyPriceForASINResult> GetMyPriceForASIN(List<string> asin, int retryNum = 0)
        {
            // Retry scheme shared by the ASIN product calls: retryNum is 0 on the first call, and
            // a RequestThrottled error recurses with retryNum + 1 until it reaches
            // MaxRretryCntWhenRequestThrottled. Any other products error, or throttling on the
            // last try, returns null, while exceptions of other types propagate to the caller.
            bool isThrottled = false;

            // Retries wait 20 seconds before sending; the first attempt, with retryNum 0, does not
            // wait.
            if(retryNum > 0){
                System.Threading.Thread.Sleep(20000);
                Debug.WriteLine(retryNum.ToString(), "Process Retring");
            }

            try
            {
                // The request is an instance field, so these assignments replace whatever the
                // previous call set; the whole ASIN list goes into a single request.
                getMyPriceForASIN.SellerId = merchantId;
                getMyPriceForASIN.MarketplaceId = marketplaceId;
                getMyPriceForASIN.ASINList = new ASINListType { ASIN = asin };

                GetMyPriceForASINResponse response = productService.GetMyPriceForASIN(getMyPriceForASIN);
                return response.GetMyPriceForASINResult;
            }
            catch (AmazonMwsProductsException ex)
            {
                Console.WriteLine("Caught Exception: " + ex.Message);
                Console.WriteLine("Response Status Code: " + ex.StatusCode);
                Console.WriteLine("Error Code: " + ex.ErrorCode);
                Console.WriteLine("Error Type: " + ex.ErrorType);
                Console.WriteLine("Request ID: " + ex.RequestId);
                Console.WriteLine("XML: " + ex.XML);
                Console.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
                // Only this error code leads to a retry, and the comparison ignores case.
                isThrottled = ex.ErrorCode.Equals("RequestThrottled", StringComparison.OrdinalIgnoreCase);
            }
            if(isThrottled && retryNum < MaxRretryCntWhenRequestThrottled){
                // ++retryNum passes the incremented count, e.g. a throttled first call (0) retries
                // with 1 and a throttled call at 3 ends with null.
                return GetMyPriceForASIN(asin, ++retryNum);
            }
            return null;
        }

        public void GetProductCategoriesForASIN(List<string> asin, int retryNum = 0)
        {
            if(retryNum > 0){
                System.Threading.Thread.Sleep(20000);
                Debug.WriteLine(retryNum.ToString(), "Process Retring");
            }

            try
            {
                getProductCategoriesForASIN.SellerId = merchantId;
                getProductCategoriesForASIN.MarketplaceId = marketplaceId;
                // Sends one request per ASIN, reusing the same request field and changing only its
                // ASIN. The responses are not kept and the method returns nothing. A products
                // error stops the loop at the failing ASIN and is logged, and the method does not
                // retry.
                foreach(var item in asin){
                    getProductCategoriesForASIN.ASIN = item;
                    GetProductCategoriesForASINResponse response = productService.GetProductCategoriesForASIN(getProductCategoriesForASIN);
                }
            }
            catch (AmazonMwsProductsException ex)
            {
                Console.WriteLine("Caught Exception: " + ex.Message);
                Console.WriteLine("Response Status Code: " + ex.StatusCode);
                Console.WriteLine("Error Code: " + ex.ErrorCode);
                Console.WriteLine("Error Type: " + ex.ErrorType);
                Console.WriteLine("Request ID: " + ex.RequestId);
                Console.WriteLine("XML: " + ex.XML);
                Console.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
                ex.ErrorCode.Equals("RequestThrottled", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
		/// 			GetCompetitivePricingForASIN operation sample
        /// </summary>
        public List<GetCompetitivePricingForASINResult> GetCompetitivePricingForASIN(List<string> asin, int retryNum = 0)
        {
            // Follows the same request, retry and null-on-failure scheme as GetMyPriceForASIN, but
            // asks for competitive pricing of the ASIN list and logs errors to the console.
            bool isThrottled = false;

            if(retryNum > 0){
                System.Threading.Thread.Sleep(20000);
                Debug.WriteLine(retryNum.ToString(), "Process Retring");
            }

            try
            {
                getCompetitivePricingForASIN.SellerId = merchantId;
                getCompetitivePricingForASIN.MarketplaceId = marketplaceId;
                getCompetitivePricingForASIN.ASINList = new ASINListType { ASIN = asin };

                GetCompetitivePricingForASINResponse response = productService.GetCompetitivePricingForASIN(getCompetitivePricingForASIN);
                return response.GetCompetitivePricingForASINResult;
            }
            catch (AmazonMwsProductsException ex)
            {
                Console.WriteLine("Caught Exception: " + ex.Message);
                Console.WriteLine("Response Status Code: " + ex.StatusCode);
                Console.WriteLine("Error Code: " + ex.ErrorCode);
                Console.WriteLine("Error Type: " + ex.ErrorType);
                Console.WriteLine("Request ID: " + ex.RequestId);
                Console.WriteLine("XML: " + ex.XML);
                Console.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
                isThrottled = ex.ErrorCode.Equals("RequestThrottled", StringComparison.OrdinalIgnoreCase);
            }
            if(isThrottled && retryNum < MaxRretryCntWhenRequestThrottled){
                return GetCompetitivePricingForASIN(asin, ++retryNum);
            }
            return null;
        }

        /// <summary>
		/// 			GetLowestOfferListingsForASIN operation sample
        /// </summary>
        public List<GetLowestOfferListingsForASINResult> GetLowestOfferListingsForASIN(List<string> asin, int retryNum = 0)
        {
            // Same retry scheme as GetMyPriceForASIN; here the error details go through Debug
            // instead of the console.
            bool isThrottled = false;

            if(retryNum > 0){
                System.Threading.Thread.Sleep(20000);
                Debug.WriteLine(retryNum.ToString(), "Process Retring");
            }

            try
            {
                getLowestOfferListingsForASIN.SellerId = merchantId;
                getLowestOfferListingsForASIN.MarketplaceId = marketplaceId;
                getLowestOfferListingsForASIN.ASINList = new ASINListType { ASIN = asin };
                
                GetLowestOfferListingsForASINResponse response = productService.GetLowestOfferListingsForASIN(getLowestOfferListingsForASIN);
                return response.GetLowestOfferListingsForASINResult;
            }
            catch (AmazonMwsProductsException ex)
            {
                Debug.WriteLine("Caught Exception: " + ex.Message);
                Debug.WriteLine("Response Status Code: " + ex.StatusCode);
                Debug.WriteLine("Error Code: " + ex.ErrorCode);
                Debug.WriteLine("Error Type: " + ex.ErrorType);
                Debug.WriteLine("Request ID: " + ex.RequestId);
                Debug.WriteLine("XML: " + ex.XML);
                Debug.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
                isThrottled = ex.ErrorCode.Equals("RequestThrottled", StringComparison.OrdinalIgnoreCase);
            }

            if(isThrottled && retryNum < MaxRretryCntWhenRequestThrottled){
                return GetLowestOfferListingsForASIN(asin, ++retryNum);
            }
            return null;
        }

        /// <summary> マッチング商品の取得リクエスト </summary>
        public List<GetMatchingProductResult> GetMatchingProductForASIN(List<string> asin, int retryNum = 0)
        {
            // Matching-product lookup with the shared retry scheme; DoGetMatchingProduct calls it
            // with at most ten ASINs at a time and treats null as a failed batch.
            bool isThrottled = false;

            if(retryNum > 0){
                System.Threading.Thread.Sleep(20000);
                Debug.WriteLine(retryNum.ToString(), "Process Retring");
            }

            try
            {
                getMatchingProduct.SellerId = merchantId;
                getMatchingProduct.MarketplaceId = marketplaceId;
                getMatchingProduct.ASINList = new ASINListType { ASIN = asin };

                GetMatchingProductResponse response = productService.GetMatchingProduct(getMatchingProduct);
                return response.GetMatchingProductResult;
            }
            catch (AmazonMwsProductsException ex)
            {
                Debug.WriteLine("Caught Exception: " + ex.Message);
                Debug.WriteLine("Response Status Code: " + ex.StatusCode);
                Debug.WriteLine("Error Code: " + ex.ErrorCode);
                Debug.WriteLine("Error Type: " + ex.ErrorType);
                Debug.WriteLine("Request ID: " + ex.RequestId);
                Debug.WriteLine("XML: " + ex.XML);
                Debug.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
                isThrottled = ex.ErrorCode.Equals("RequestThrottled", StringComparison.OrdinalIgnoreCase);
            }

            if(isThrottled && retryNum < MaxRretryCntWhenRequestThrottled){
                return GetMatchingProductForASIN(asin, ++retryNum);
            }
            return null;
        }
        #endregion 商品情報取得系

        /// <summary> サービスの状態を取得 </summary>
        public AmazonMwsStatus GetServiceStatus()
        {
            // Starts at RED, so missing credentials, an unset result or status, and a products
            // exception all report RED.
            AmazonMwsStatus result = AmazonMwsStatus.RED;

            // An empty credential skips the network call entirely.
            if(merchantId.Length == 0 || accessKeyId.Length == 0 || secretAccessKey.Length == 0)
                return result;

            try
            {
                getServiceStatus.SellerId = merchantId;
                GetServiceStatusResponse response = productService.GetServiceStatus(getServiceStatus);
                Debug.WriteLine("Service Response");
                Debug.WriteLine("=============================================================================");
                Debug.WriteLine("        GetServiceStatusResponse");
                if (response.IsSetGetServiceStatusResult())
                {
                    Debug.WriteLine("            GetServiceStatusResult");
                    GetServiceStatusResult getServiceStatusResult = response.GetServiceStatusResult;
                    if (getServiceStatusResult.IsSetStatus()) {
                        // Any status other than GREEN, GREEN_I and YELLOW maps to RED.
                        switch(getServiceStatusResult.Status){
                            case ServiceStatusEnum.GREEN:
                                result = AmazonMwsStatus.GREEN;
                                break;
                            case ServiceStatusEnum.GREEN_I:
                                result = AmazonMwsStatus.GREEN_I;
                                break;
                            case ServiceStatusEnum.YELLOW:
                                result = AmazonMwsStatus.YELLOW;
                                break;
                            default:
                                result = AmazonMwsStatus.RED;
                                break;
                        };
                    }
                    
                    if (getServiceStatusResult.IsSetTimestamp()) {
                    }
                    if (getServiceStatusResult.IsSetMessageId()) {
                        Debug.WriteLine("                MessageId", getServiceStatusResult.MessageId);
                    }
                    if (getServiceStatusResult.IsSetMessages()) {
                        Debug.WriteLine("                Messages");
                        foreach (var message in getServiceStatusResult.Messages.Message) {
                            Debug.WriteLine("                    Message");
                            if (message.IsSetLocale()) {
                                Debug.WriteLine("                        Locale", message.Locale);
                            }
                            if (message.IsSetText()) {
                                Debug.WriteLine("                        Text", message.Text);
                            }
                        }
                    }

                }
                if (response.IsSetResponseMetadata())
                {
                    Debug.WriteLine("            ResponseMetadata");
                    ResponseMetadata  responseMetadata = response.ResponseMetadata;
                    if (responseMetadata.IsSetRequestId())
                    {
                        Debug.WriteLine("                RequestId", responseMetadata.RequestId);
                    }
                }
                Debug.WriteLine("            ResponseHeaderMetadata");
                Debug.WriteLine("                RequestId");
                Debug.WriteLine("                    " + response.ResponseHeaderMetadata.RequestId);
                Debug.WriteLine("                ResponseContext");
                Debug.WriteLine("                    " + response.ResponseHeaderMetadata.ResponseContext);
                Debug.WriteLine("                Timestamp");
                Debug.WriteLine("                    " + response.ResponseHeaderMetadata.Timestamp);
            }
            catch (AmazonMwsProductsException ex)
            {
                Debug.WriteLine("Caught Exception: " + ex.Message);
                Debug.WriteLine("Response Status Code: " + ex.StatusCode);
                Debug.WriteLine("Error Code: " + ex.ErrorCode);
                Debug.WriteLine("Error Type: " + ex.ErrorType);
                Debug.WriteLine("Request ID: " + ex.RequestId);
                Debug.WriteLine("XML: " + ex.XML);
                Debug.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
            }
            return result;
        }
        #endregion 商品情報

        #region フィード

        /// <summary> 送信したフィードの反映チェック </summary>
        private bool checkSubmissionDone(IList<string> SubmissionIdList)
        {
            // Returns true only when every returned submission reports _DONE_ or _CANCELLED_ (a
            // cancelled feed never becomes done; its result call then fails at the service). An
            // unset result or any exception gives false. A result with no submission entries
            // counts as done.
            bool isDone = true;
            AmazonMwsFeedClient service = feedService;

            // A fresh request is built on each check, unlike the product calls, which reuse
            // request fields.
            GetFeedSubmissionListRequest request = new GetFeedSubmissionListRequest();
            request.Merchant = merchantId;
            request.FeedSubmissionIdList = new IdList { Id = SubmissionIdList.ToList() };

            try
            {
                GetFeedSubmissionListResponse response = service.GetFeedSubmissionList(request);
                if (response.IsSetGetFeedSubmissionListResult())
                {
                    foreach (FeedSubmissionInfo result in response.GetFeedSubmissionListResult.FeedSubmissionInfo)
                    {
                        Console.WriteLine(String.Format("{0}: {1}", result.FeedSubmissionId, result.FeedProcessingStatus));
                        // Statuses are compared as strings against the enum names, and the first
                        // unfinished submission ends the scan.
                        if (!result.FeedProcessingStatus.Equals(FeedProcessingStatus._DONE_.ToString()) && !result.FeedProcessingStatus.Equals(FeedProcessingStatus._CANCELLED_.ToString()))
                        {
                            isDone = false;
                            break;
                        }
                    }
                }
                else
                {
                    isDone = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                isDone = false;
            }
            return isDone;
        }
        
        /// <summary> 価格フィードを送信し、フィード送信IDを取得 </summary>
        /// <param name="list"> 送信する価格情報 </param>
        private IList<string> getSubmissionIdList(IDictionary<string, string> list)
        {
            // Builds a single pricing feed from every entry of list, passing each key and value to
            // SetPrice, and submits it. The returned list holds at most one submission id. It is
            // empty when the response lacks an id or a feed exception occurs.
            List<string> result = new List<string>();
            AmazonMwsFeedClient service = feedService;
            try
            {
                var request = new SubmitFeedRequest();
                request.Merchant = merchantId;

                request.MarketplaceIdList = new IdList { Id = new List<string> { marketplaceId } };
                
                // SetPrice is called once per entry before Content is read, so the content
                // reflects every pair in list.
                var setDocument = rule.Feed;
                foreach(var item in list){
                    setDocument.SetPrice(item.Key, item.Value);
                }
                var content = setDocument.Content;

                request.FeedContent = content;
                // The MD5 is computed from the content stream, which moves its position, so
                // Position is reset to 0 afterwards; otherwise the upload would start from the end
                // of the stream.
                request.ContentMD5 = AmazonMwsFeedClient.CalculateContentMD5(request.FeedContent);
                request.FeedContent.Position = 0;
                request.FeedType = new FeedType("PricingFeed").Value;

                var response = service.SubmitFeed(request);
                if (response.IsSetSubmitFeedResult())
                {
                    SubmitFeedResult submitFeedResult = response.SubmitFeedResult;
                    if (submitFeedResult.IsSetFeedSubmissionInfo())
                    {
                        FeedSubmissionInfo feedSubmissionInfo = submitFeedResult.FeedSubmissionInfo;
                        if (feedSubmissionInfo.IsSetFeedSubmissionId())
                        {
                            result.Add(feedSubmissionInfo.FeedSubmissionId);
                        }
                    }
                }
            }
            catch (AmazonMwsFeedException ex)
            {
                Console.WriteLine("Caught Exception: " + ex.Message);
                Console.WriteLine("Response Status Code: " + ex.StatusCode);
                Console.WriteLine("Error Code: " + ex.ErrorCode);
                Console.WriteLine("Error Type: " + ex.ErrorType);
                Console.WriteLine("Request ID: " + ex.RequestId);
                Console.WriteLine("XML: " + ex.XML);
                Console.WriteLine("ResponseHeaderMetadata: " + ex.ResponseHeaderMetadata);
            }
            return result;
        }

        /// <summary>
        /// Returns false only when no submission id came back. Otherwise it blocks until the feed
        /// is processed, prints the processing report and returns true whatever the report says.
        /// </summary>
        public bool Reprice(IDictionary<string,string> list)
        {
            IList<string> ids = getSubmissionIdList(list);
            if(ids.Count == 0)
                return false;

            /* Wait Completed statement */
            while(!checkSubmissionDone(ids))
            {
                // Polls once a minute. An exception inside checkSubmissionDone counts as not done,
                // so it does not end the wait.
                System.Threading.Thread.Sleep(new TimeSpan(0, 1, 0));
            }

            /* Check Errors */
            using (var errorStream = new MemoryStream(16 * 1024))
            {
                var request = new GetFeedSubmissionResultRequest();
                request.Merchant = merchantId;
                // ids[0] is the only id, since getSubmissionIdList adds at most one.
                request.FeedSubmissionId = ids[0];
                request.FeedSubmissionResult = errorStream;

                feedService.GetFeedSubmissionResult(request);
                // The report is written into errorStream, and rewinding to 0 lets the whole buffer
                // be read back and printed as UTF-8. The 16 KB is only an initial capacity; the
                // stream grows for larger reports.
                var byteArray = new byte[errorStream.Length];
                errorStream.Position = 0;
                errorStream.Read(byteArray, 0, (int)errorStream.Length);
                Console.WriteLine(UTF8Encoding.UTF8.GetString(byteArray));
            }
            return true;
        }
        #endregion フィード
        
        private AmazonMWS(Nation area)
            : base(area)
        {
            // Only sets the nation and leaves both clients null, which is why it is reached only
            // through the credential constructor.
            this.Area = area;
        }

        /// <summary>
        /// Forwards the account's keys, merchant id and area to the credential constructor.
        /// </summary>
        public AmazonMWS(AccountInfo account)
            :this( account.AccessKeyId, account.SecretAccessKey
                    , account.MerchantId, account.Area){}

        public AmazonMWS(string access_key, string secret_key, string seller_id
                            , Nation area = Nation.UnitedStates)
            : this(area)
        {
            accessKeyId = access_key;
            secretAccessKey = secret_key;
            merchantId = seller_id;
            // MaretPlaceID, indexed by area, supplies the marketplace id used by every product
            // request and by the feed submission.
            marketplaceId = MaretPlaceID[area];
            // These tables are indexed without checks, so an area missing from FeedServiceUrl or
            // ProductServiceUrl throws KeyNotFoundException before any client exists. The URLs are
            // set on the config objects before the configs are passed to the client constructors.
            feedCnf.ServiceURL = FeedServiceUrl[area];
            productCnf.ServiceURL = ProductServiceUrl[area];
            productService = new AmazonMwsProductsClient(accessKeyId, secretAccessKey, productCnf);
            feedService = new AmazonMwsFeedClient(accessKeyId, secretAccessKey, feedCnf);
        }

		#region Doメソッド群

        /// <summary> マッチング商品の検索 </summary>
        /// <param name="asin"> 検索した際に、各商品に対し検知可能かを示す為に利用 </param>
        /// <returns> 取得したレコード </returns>
        private List<Record> DoGetMatchingProduct(ref IDictionary<string,bool> asin)
        {
            // Sends the keys to GetMatchingProduct ten at a time and sets asin[key] to true for
            // each ASIN returned without an InvalidParameterValue error; Do later reads those
            // flags. Example: 23 keys give batches at i = 0, 10 and 20 with 10, 10 and 3 ASINs,
            // and the Where filter drops the last buffer's seven unused null slots.
            List<Record> result = new List<Record>();
            // The keys are copied first because the loop writes back into the dictionary.
            var keys = asin.Keys.ToList();
            
            for(int i = 0; i < asin.Count; i += 10){
                string[] work = new string[_conditionLimitedValue["GetMatchingProduct"]];
                keys.CopyTo(i, work, 0, Math.Min(10, keys.Count - i));

                var resultValue = GetMatchingProductForASIN(work.Where(t=>{ return t != null; }).ToList<string>());

                // A null result, from a non-throttle error or retries used up, skips the batch's
                // records and also its sleep, which leaves those keys false.
                if(resultValue == null)
                    continue;

                foreach(var item in resultValue){
                    // Any other error code still marks the ASIN found and adds a record. An ASIN
                    // that was not already a key is added to the dictionary by the indexer.
                    if(item.IsSetError() && item.Error.Code.Equals("InvalidParameterValue"))
                        continue;
                    
                    asin[item.ASIN] = true;
                    
                    result.Add(new AmazonMWSRecord(this, item.ASIN){
                        Product = item.Product,
                    });
                }
                System.Threading.Thread.Sleep(_waitTimeValue["GetMatchingProduct"]);
            }
            return result;
        }

        /// <param name="asin"> 検索キー </param>
        /// <param name="list"> 検索結果、元の値にマージされる </param>
        private void DoGetLowestOfferListings(List<string> asin, ref List<Record> list)
        {
            // Works in batches of 20 ASINs. For each result, the record with the same ASIN in list
            // gets its Product replaced, or a new record is added when none matches. Example: 25
            // ASINs give two requests, with 20 and 5 ASINs.
            for(int i = 0; i < asin.Count; i += 20){
                string[] work = new string[_conditionLimitedValue["GetLowestOfferListings"]];
                asin.CopyTo(i, work, 0, Math.Min(20, asin.Count - i));

                var resultValue = GetLowestOfferListingsForASIN(work.Where(t=>{ return t != null; }).ToList<string>());
                if(resultValue != null)
                {
                    foreach(var rr in resultValue){
                        // Records are matched by their ASIN id. A match that is not an
                        // AmazonMWSRecord becomes null through as, so a new record is added beside
                        // it.
                        AmazonMWSRecord record = list.Find(t => {
                            return t.ID[Code.ASIN].Equals(rr.ASIN);
                        }) as AmazonMWSRecord;
                        if(record != null){
                            record.Product = rr.Product;
                        }else{
                            list.Add(new AmazonMWSRecord(this, rr.ASIN){
                                Product = rr.Product,
                            });
                        }
                    }
                }
                System.Threading.Thread.Sleep(_waitTimeValue["GetLowestOfferListings"]);
            }
        }

        /// <param name="asin"> 検索キー </param>
        /// <param name="list"> 検索結果、元の値にマージされる </param>
        private void DoGetCompetitivePricing(List<string> asin, ref List<Record> list)
        {
            // Steps by 10 while the buffer taken from the table holds 20, so each pass fills at
            // most 10 slots and the null rest is filtered out; 25 ASINs give requests of 10, 10
            // and 5. Results merge into list the same way as in DoGetLowestOfferListings.
            for(int i = 0; i < asin.Count; i += 10){
                string[] work = new string[_conditionLimitedValue["GetCompetitivePricing"]];
                asin.CopyTo(i, work, 0, Math.Min(10, asin.Count - i));
                
                var resultValue = GetCompetitivePricingForASIN(work.Where(t=>{ return t != null; }).ToList<string>());
                if(resultValue != null)
                {
                    foreach(var rr in resultValue){
                        AmazonMWSRecord record = list.Find(t => {
                            return t.ID[Code.ASIN].Equals(rr.ASIN);
                        }) as AmazonMWSRecord;
                        if(record != null){
                            record.Product = rr.Product;
                        }else{
                            list.Add(new AmazonMWSRecord(this, rr.ASIN){
                                Product = rr.Product,
                            });
                        }
                    }
                }
                System.Threading.Thread.Sleep(_waitTimeValue["GetCompetitivePricing"]);
            }
        }

        /// <param name="asin"> 検索キー </param>
        /// <param name="list"> 検索結果、元の値にマージされる </param>
        private void DoGetMyPrice(List<string> asin, ref List<Record> list)
        {
            // Uses the same batching of 10 into a 20-slot buffer and the same merge by ASIN as
            // DoGetCompetitivePricing, but calls GetMyPriceForASIN.
            for(int i = 0; i < asin.Count; i += 10){
                string[] work = new string[_conditionLimitedValue["GetMyPrice"]];
                asin.CopyTo(i, work, 0, Math.Min(10, asin.Count - i));
                
                var resultValue = GetMyPriceForASIN(work.Where(t=>{ return t != null; }).ToList<string>());
                if(resultValue != null)
                {
                    foreach(var rr in resultValue){
                        AmazonMWSRecord record = list.Find(t => {
                            return t.ID[Code.ASIN].Equals(rr.ASIN);
                        }) as AmazonMWSRecord;
                        if(record != null){
                            record.Product = rr.Product;
                        }else{
                            list.Add(new AmazonMWSRecord(this, rr.ASIN){
                                Product = rr.Product,
                            });
                        }
                    }
                }
                System.Threading.Thread.Sleep(_waitTimeValue["GetMyPrice"]);
            }
        }

		#endregion Doメソッド群
        
        /// <summary> Overrideされた検索メソッド </summary>
        public override List<Record> Do(Condition cond)
        {
            // Builds the operation list and registers every key as not yet found. It then runs the
            // matching step and afterwards the pricing steps on the chosen keys, all of them
            // writing into result.
            List<Record> result = new List<Record>();

            List<string> supportedReq = new List<string>();

            IDictionary<string, bool> ReqList = new Dictionary<string,bool>();
            
            // No category means the five default ASIN operations. Otherwise a ';'-separated name
            // is kept only if it is a key of _conditionLimitedValue, e.g. "GetMyPrice;Foo;;" keeps
            // only GetMyPrice. Accepted names with no step below, such as Reprice or
            // GetServiceStatus, run nothing.
            if (cond.Category.Length == 0) {
                supportedReq.AddRange(ProductSupportedReq["asin"]);
            }else{
                foreach(var category in cond.Category.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries)){
                    if(_conditionLimitedValue.ContainsKey(category))
                        supportedReq.Add(category);
                }
            }

            // When nothing is requested, the result is an empty list and no request is sent.
            if(supportedReq.Count == 0)
                return result;

            // Dictionary.Add throws ArgumentException if cond.Keys holds the same key twice.
            foreach(var kw in cond.Keys){
                ReqList.Add(kw, false);
            }

            /* 基本情報の取得 */
            if(supportedReq.Contains("GetMatchingProduct"))
                result.AddRange(DoGetMatchingProduct(ref ReqList));

            /* リクエスト詳細 */
            var targetItems = ReqList.Where(t=>{ return t.Value || !supportedReq.Contains("GetMatchingProduct"); }).Select(t=>{ return t.Key; }).ToList();
            // targetItems holds the keys GetMatchingProduct found when that step ran, and every
            // key otherwise. If GetMatchingProduct was requested and found nothing, the pricing
            // steps are skipped.
            if(targetItems.Count() == 0)
                return result;

            // The steps run in this order, and each replaces Product on records whose ASIN it
            // returned. When several steps run, the last one to return an ASIN, GetMyPrice if it
            // did, decides the Product that record ends with.
            if(supportedReq.Contains("GetLowestOfferListings"))
                DoGetLowestOfferListings(targetItems, ref result);

            if(supportedReq.Contains("GetCompetitivePricing"))
                DoGetCompetitivePricing(targetItems, ref result);

            if(supportedReq.Contains("GetMyPrice"))
                DoGetMyPrice(targetItems, ref result);

            return result;
        }

		/// <summary> httpリクエストを同一IPから送信した際のTooMuchRequest回避に使用 </summary>
		/// <returns> 同一IPからリクエスト可能な最大値 </returns>
		public override int ConditionLimitedValue(string condition)
        {
            // Unknown conditions return 0, the same value as the empty-string entry.
            if (!_conditionLimitedValue.ContainsKey(condition)) {
                return 0;
            }
            return _conditionLimitedValue[condition];
        }

        public string Currency
        {
            get
            {
                // The key is checked first so that an unknown Area falls back to _currency instead
                // of throwing; e.g. Japan gives JPY.
                if(!CurrencyCollection.ContainsKey(Area))
                    return _currency;
                return CurrencyCollection[Area];
            }
        }
		#endregion メソッド
    }
}
