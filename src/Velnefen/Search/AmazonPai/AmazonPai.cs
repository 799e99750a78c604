/*
 * Searches the Amazon Product Advertising service through signed REST requests and turns the XML
 * replies into AmazonPaiRecord objects. Each query builds a parameter dictionary and has
 * SignedRequestHelper sign it with the instance's area and keys. It then fetches the XML through
 * htmldoc.GetXml and checks it with ResponseIfError, which stores any service error in
 * LastErrorMsg and raises a progress event. Do picks an ASIN search or a keyword search from the
 * Condition and passes the signed URL to one of two LoadResult overloads, which fill the caller's
 * list up to a capacity. Requests sign with whatever credentials the chosen constructor left in
 * the fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web;
using MiroLix.Search.Amazon;

namespace MiroLix.Search.AmazonPai
{
    public class AmazonPai : MiroLix.Search.Amazon.Amazon
    {
        /// <summary>
        /// Sent as the Version parameter of every request built in this class.
        /// </summary>
        private const string _version = "2011-08-01";
        /// <summary>
        /// Chains to the area constructor first, so Area and _header are set before the three
        /// credential fields are overwritten.
        /// </summary>
        public AmazonPai(Nation area,string access_key,string secret_key,string account, List<string> output = null)
            : this(area, output)
        {
            AWS_ACCESS_KEY_ID = access_key;
            AWS_SECRET_KEY = secret_key;
            ACCOUNT_ID = account;
        }

        /// <summary>
        /// Same as the constructor above, but ACCOUNT_ID keeps its field default and is sent as
        /// AssociateTag.
        /// </summary>
        public AmazonPai(Nation area, string access_key, string secret_key, List<string> output = null)
            : this(area, output)
        {
            AWS_ACCESS_KEY_ID = access_key;
            AWS_SECRET_KEY = secret_key;
        }
        /// <summary>
        /// The two credential-taking constructors overwrite the key fields. The area-only
        /// constructor leaves all three defaults in place.
        /// </summary>
        private string AWS_ACCESS_KEY_ID = "YOUR_AWS_ACCESS_KEY_ID";
        private string AWS_SECRET_KEY = "YOUR_AWS_SECRET_KEY";
        private string ACCOUNT_ID = "YOUR_ASSOCIATE_TAG";

        /// <summary>
        /// Receives the list built by the background Do call started in DoAsync.
        /// </summary>
        List<Record> temp = new List<Record>();

        public AmazonPai(Nation area, List<string> output = null)
            :base(area)
        {
            this.Area = area;
            // The header list is replaced only when a non-null list is passed; otherwise the base
            // class value stays.
            if (output != null) _header = output;
        }

        /// <summary>
        /// Checks the credentials by sending a test ItemSearch for the keyword "Confirm". It
        /// returns false when nothing is fetched or the reply holds an Errors element, in which
        /// case LastErrorMsg is also set.
        /// </summary>
        public bool Isvalid()
        {
            SignedRequestHelper helper = new SignedRequestHelper(this.Area, this.AWS_ACCESS_KEY_ID, this.AWS_SECRET_KEY);
            IDictionary<string, string> r1 = new Dictionary<string, string>();
            r1["Service"] = "AWSECommerceService";
            r1["Version"] = _version;
            r1["Operation"] = "ItemSearch";
            r1["SearchIndex"] = "All";
            r1["Keywords"] = "Confirm";
            r1["AssociateTag"] = ACCOUNT_ID;
            r1["ResponseGroup"] = "ItemAttributes,Images,Offers,SalesRank"; 
            
            String request = helper.Sign(r1);
            XmlDocument xml = this.htmldoc.GetXml(request, "UTF-8");

            if (xml == null || this.ResponseIfError(xml)) return false;

            return true;
        }

        /// <summary>
        /// Parses one keyword search reply into result. It returns -1 on a service error, 0 when
        /// TotalResults is zero or less, and otherwise the service's TotalResults value, which is
        /// not the number of records added.
        /// </summary>
        private int LoadResult(String url, int capacity, ref List<Record> result)
        {
            int total = 0;

            try
            {
                XmlDocument xml = this.htmldoc.GetXml(url, "UTF-8");
                if (xml != null)
                {
                    if (ResponseIfError(xml))
                    {
                        return -1;
                    }
                    total = int.Parse(xml.GetElementsByTagName("TotalResults")[0].InnerText);
                    if (total <= 0)
                    {
                        return 0;
                    }

                    // Progress is reported for every item, including ones whose GetBrief failed,
                    // but only successful records are added. The loop stops once result holds
                    // capacity records. With capacity 0, the first item is still processed before
                    // the check breaks the loop.
                    foreach (XmlNode node in xml.GetElementsByTagName("Item"))
                    {
                        AmazonPaiRecord reco = new AmazonPaiRecord(this, node["DetailPageURL"].InnerText, base.Area);
                        if (reco.GetBrief(node)) result.Add(reco);

                        ProgressChanged(capacity, reco);
                        if (result.Count >= capacity) break;
                    }
                }
                else
                {
                    // A failed fetch is still reported as a progress step with no record, so
                    // listeners see the request end.
                    base.ProgressChanged(capacity, null);
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
            }

            // Any exception ends the scan early; records already added stay in result and total
            // keeps the value read so far.
            return total;
        }

        /// <summary>
        /// Only the first Errors element's first Error child is read. A Code of X and a Message of
        /// "bad key" give LastErrorMsg "[X]:bad key", which is then pushed to listeners.
        /// </summary>
        private Boolean ResponseIfError(XmlDocument xml)
        {
            if (xml.GetElementsByTagName("Errors").Count > 0)
            {
                var err = xml.GetElementsByTagName("Errors")[0];
                this.LastErrorMsg = String.Format("[{0}]:{1}",
                    err["Error"]["Code"].InnerText,
                    err["Error"]["Message"].InnerText);
                this.ProgressChanged(new SearchEventArgs() { ErrMsg = this.LastErrorMsg });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Variant used for ASIN searches: items are filtered against key through the record's
        /// ASIN, ISBN, EAN and UPC codes. Progress is reported only for records that are added.
        /// </summary>
        private int LoadResult(String url, int capacity, string key, ref List<Record> result)
        {
            int total = 0;

            try
            {
                XmlDocument xml = this.htmldoc.GetXml(url, "UTF-8");
                if (xml != null)
                {
                    if (ResponseIfError(xml))
                    {
                        return -1;
                    }

                    total = int.Parse(xml.GetElementsByTagName("TotalResults")[0].InnerText);

                    // Unlike the keyword overload, an empty result is also reported as a progress
                    // step with no record.
                    if (total <= 0)
                    {
                        base.ProgressChanged(capacity, null);
                        return 0;
                    }
 
                    foreach (XmlNode node in xml.GetElementsByTagName("Item"))
                    {
                        AmazonPaiRecord reco = new AmazonPaiRecord(this, node["DetailPageURL"].InnerText, base.Area);

                        if (reco.GetBrief(node) && key.Equals(reco.ID[Code.ASIN]) || key.Equals(reco.ID[Code.ISBN]) || key.Equals(reco.ID[Code.EAN]) || key.Equals(reco.ID[Code.UPC]))
                        {
                            result.Add(reco);
                            ProgressChanged(capacity, reco);
                        }
                        
                        if (result.Count >= capacity) break;
                    }
                }
                else
                {
                    base.ProgressChanged(capacity, null);    
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
            }

            return total;
        }

        /// <summary>
        /// Returns at once. The search runs on a task, and its list replaces temp when the task
        /// finishes.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            temp.Clear();

            System.Threading.Tasks.Task.Factory.StartNew(()=>{
                temp = this.Do(cond);
            });

            return true;
        }

        /// <summary>
        /// The ASIN branch wins when both an ASIN and keys are given. With neither, the empty list
        /// is returned. The totals returned by LoadResult are not used here, so callers see only
        /// the list and LastErrorMsg.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            List<Record> result = new List<Record>();

            try
            {

                SignedRequestHelper helper = new SignedRequestHelper(this.Area, this.AWS_ACCESS_KEY_ID, this.AWS_SECRET_KEY);
                // Cleared before each search so an error from an earlier call does not linger.
                LastErrorMsg = String.Empty;

                if (!string.IsNullOrEmpty(cond.ASIN))
                {
                    IDictionary<string, string> r1 = new Dictionary<string, string>();
                    r1["Service"] = "AWSECommerceService";
                    r1["Version"] = _version;
                    r1["Operation"] = "ItemSearch";
                    r1["SearchIndex"] = "All";
                    // The ASIN is sent as a plain keyword; LoadResult then keeps only items whose
                    // codes match it.
                    r1["Keywords"] = cond.ASIN;
                    r1["AssociateTag"] = ACCOUNT_ID;
                    r1["ResponseGroup"] = "ItemAttributes,Images,Offers,VariationOffers,SalesRank";

                    String request = helper.Sign(r1);
                    this.LoadResult(request, cond.Limit, cond.ASIN, ref result);
                }
                else if (cond.Keys?.Count > 0)
                {
                    // Keys ["red", "shoe"] build "red+shoe+", and trimming gives "red+shoe". Trim
                    // also strips any '+' at the start of the first key or the end of the last
                    // one.
                    String kws = String.Empty;
                    foreach (string i in cond.Keys)
                    {
                        kws += i;
                        kws += "+";
                    }
                    kws = kws.Trim(new char[] { '+' });

                    IDictionary<string, string> r1 = new Dictionary<string, string>();
                    r1["Service"] = "AWSECommerceService";
                    r1["Version"] = _version;
                    r1["Operation"] = "ItemSearch";
                    r1["SearchIndex"] = "All";
                    r1["Keywords"] = kws;
                    r1["AssociateTag"] = ACCOUNT_ID;
                    r1["ResponseGroup"] = "ItemAttributes,Images,Offers,VariationOffers,SalesRank";

                    String request = helper.Sign(r1);
                    this.LoadResult(request, cond.Limit, ref result);
                }
            }
            catch (System.Exception e)
            {
                // Only an exception with exactly this message switches to the base class search.
                // Any other exception returns the records gathered so far.
                if (e.Message.Equals("Amazon Product Advertisement Api not supported!"))
                {
                    result = base.Do(cond);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the SalesRank text of the first matching item. It returns an empty string on a
        /// failed fetch, a service error, no results, no matching item, or any exception.
        /// </summary>
        public string SalesRank(string code)
        {
            string ret = string.Empty;

            SignedRequestHelper helper = new SignedRequestHelper(this.Area, this.AWS_ACCESS_KEY_ID, this.AWS_SECRET_KEY);
            IDictionary<string, string> r1 = new Dictionary<string, string>();
            r1["Service"] = "AWSECommerceService";
            r1["Version"] = _version;
            r1["Operation"] = "ItemSearch";
            r1["SearchIndex"] = "All";
            r1["Keywords"] = code;
            r1["AssociateTag"] = ACCOUNT_ID;
            // Asks only for the groups needed to match codes and read the rank.
            r1["ResponseGroup"] = "SalesRank,ItemAttributes";

            int total = 0;

            try
            {
                String request = helper.Sign(r1);
                XmlDocument xml = this.htmldoc.GetXml(request, "UTF-8");
                if (xml != null)
                {
                    if (ResponseIfError(xml))
                    {
                        return ret;
                    }

                    total = int.Parse(xml.GetElementsByTagName("TotalResults")[0].InnerText);

                    if (total <= 0)
                    {
                        return ret;
                    }

                    foreach (XmlNode node in xml.GetElementsByTagName("Item"))
                    {
                        // Items match on ASIN, ISBN or EAN, and the first matching item that
                        // carries a SalesRank wins. An item without an ISBN or EAN element is
                        // matched on the codes it does carry.
                        XmlElement attrs = node["ItemAttributes"];
                        if(code.Equals(node["ASIN"].InnerText) || (attrs != null && attrs["ISBN"] != null && code.Equals(attrs["ISBN"].InnerText)) || (attrs != null && attrs["EAN"] != null && code.Equals(attrs["EAN"].InnerText)))
                        {
                            if(node["SalesRank"] != null)
                            {
                                ret = node["SalesRank"].InnerText;
                                break;
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Looks the ASIN up (ItemLookup) asking only for offers of the given merchant ("Amazon"
        /// for Amazon itself). Returns one record per returned item that carries at least one
        /// such offer, so an empty list means the merchant does not offer it (or the lookup
        /// failed; LastErrorMsg then holds a service error).
        /// </summary>
        public List<Record> SearchItem(string asin, Provider merchant)
        {
            List<Record> result = new List<Record>();

            try
            {
                SignedRequestHelper helper = new SignedRequestHelper(this.Area, this.AWS_ACCESS_KEY_ID, this.AWS_SECRET_KEY);
                IDictionary<string, string> r1 = new Dictionary<string, string>();
                r1["Service"] = "AWSECommerceService";
                r1["Version"] = _version;
                r1["Operation"] = "ItemLookup";
                r1["IdType"] = "ASIN";
                r1["ItemId"] = asin;
                // The merchant's ID restricts the returned offers to that seller, so an item with
                // no Offer child means the seller has no offer.
                r1["MerchantId"] = merchant.ID;
                r1["AssociateTag"] = ACCOUNT_ID;
                r1["ResponseGroup"] = "ItemAttributes,Offers";

                // A null reply or a service error returns the empty list. Only a service error
                // sets LastErrorMsg.
                XmlDocument xml = this.htmldoc.GetXml(helper.Sign(r1), "UTF-8");
                if (xml == null || ResponseIfError(xml))
                {
                    return result;
                }

                foreach (XmlNode node in xml.GetElementsByTagName("Item"))
                {
                    if (node["Offers"] != null && node["Offers"]["Offer"] != null)
                    {
                        AmazonPaiRecord reco = new AmazonPaiRecord(this, node["DetailPageURL"].InnerText, base.Area);
                        if (reco.GetBrief(node)) result.Add(reco);
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Always returns null; no request is made.
        /// </summary>
        private XmlDocument FethItem(string url)
        {
            XmlDocument doc = null;

            return doc;
        }
    }
}
