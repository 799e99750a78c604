/*
 * Scrapes an Amazon search result page into AmazonRecord entries held by this Records collection.
 * Retrieve stores the url, category and engine, loads the page, and refetches it until a div with
 * id atfResults, btfResults or mainResults appears. It then hands each such container's
 * descendants whose id starts with result_ to either a sequential brief pass or a parallel detail
 * pass. Both passes build a record from an element's name attribute and the decoded href of the
 * link whose href contains that name, and both stop once stopAtNum records exist. The constructor
 * registers isRobotCheckPage as the page loader's robot-check callback.
 */
using System;
using System.Collections.Generic;
using MiroLix.Net;
using MiroLix.Search.Amazon;
using MiroLix.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    class AmazonRecords : Records
    {
        private string _category;

        /// <summary>
        /// Category passed to the most recent Retrieve call, which also forwards it to every record
        /// it builds.
        /// </summary>
        public string Category
        {
            get { return _category; }
            private set { _category = value; }
        }

        //ページがロボットチェックページかどうか調べる
        static private bool isRobotCheckPage(string html , string url = "")
        {
            bool result = true;
            HtmlDocument doc = new HtmlDocument();
            try
            {
                doc.LoadHtml (html);
                // A page counts as a robot check exactly when it contains an input whose id is
                // captchacharacters.
                if (doc.DocumentNode.SelectSingleNode(".//input[@id = \"captchacharacters\"]") != null)
                    result = true;
                else
                    result = false;
            }
            catch
            {
                // HTML that cannot be parsed is also reported as a robot check page.
                return true;
            }
            return result;
        }

        /// <summary>
        /// useTimer goes straight to the base Records constructor, and the captcha test is attached
        /// to the inherited htmldoc.
        /// </summary>
        public AmazonRecords(bool useTimer = true) : base(useTimer)
        {
            htmldoc.RobotCheckPageFunc = isRobotCheckPage;
        }

        /// <summary>
        /// A stopAtNum of zero or below means no limit. Any exception is swallowed, including the
        /// one thrown when the page still has no div after the retries, and the list is built from
        /// whatever was added before it.
        /// </summary>
        public override List<Record> Retrieve(string url, string category, ISearch engine, int stopAtNum = -1, HtmlDoc custmizedHtml = null, bool details = false)
        {
            Url = url;
            Category = category;
            Engine = engine;
            try{
            
                // Uses custmizedHtml when one is supplied, otherwise the inherited htmldoc, and
                // collects every div under the first body of the first html element.
                HtmlNodeCollection mainNodes = (custmizedHtml != null ? custmizedHtml : htmldoc).Get(url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div");

                int count = 0;
                // Retries, at most 100 times, while the page has no div nodes or no result
                // container.
                while(
                    ( mainNodes == null || !mainNodes.Any(d => d.Id != null && (d.Id.Equals("atfResults") || d.Id.Equals("btfResults") || d.Id.Equals("mainResults"))) ) 
                    && count < 100 ){
                    mainNodes = htmldoc.Get(url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div");
                    count++;
                }

                // Only containers with one of the three ids are scraped; divs elsewhere on the
                // page are ignored.
                foreach (HtmlNode main in mainNodes.Where(d => d.Id != null && (d.Id.Equals("atfResults") || d.Id.Equals("btfResults") || d.Id.Equals("mainResults"))))
                {
                    // A limit reached in an earlier container (atfResults, then btfResults) ends
                    // the scrape.
                    if (stopAtNum > 0 && this.Count() >= stopAtNum)
                        break;
                    // Searches all descendants, not just direct children, for ids beginning with
                    // result_, e.g. result_0 or result_12.
                    IEnumerable<HtmlNode> subset = main.SelectNodes(".//*").Where(d => d.Id != null && d.Id.StartsWith("result_"));
                    // details true runs the parallel pass that fetches details, false runs the
                    // sequential pass without detail lookup.
                    if(details){
                        DoScrapSubDetail(subset, category, stopAtNum);
                    }else{
                        DoScrapSubBrief(subset, category, stopAtNum);
                    }
                }
            }
            catch (Exception)
            {
            }
            // ToList makes a new list, so later additions to the collection do not change what the
            // caller received.
            return Keys.ToList();
        }
        
        void  DoScrapSubBrief(IEnumerable<HtmlNode> subset, string category = "", int stopAtNum = -1){
            foreach (HtmlNode result in subset)
            {
                try
                {
                    // Matches the first anchor whose href contains the result element's name
                    // attribute. A result without a name attribute throws, and the catch below
                    // skips only that result.
                    HtmlNode zoomLink = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\")]", result.Attributes["name"].Value));
                    if(zoomLink == null){
                        HtmlNode zoomLink2 = result.SelectSingleNode("//div[@class = \"imageBox\"]");
                        if(zoomLink2 != null && zoomLink2.ParentNode.Name.Equals("a")){
                            zoomLink = zoomLink2.ParentNode;
                        }
                    }
                    else
                    {
                        // The href is HTML-decoded before it reaches the record, and Engine.Area
                        // and the category are passed along with it.
                        using (var rec = new AmazonRecord(Engine, result.Attributes["name"].Value, Engine.Area, HtmlDoc.Decode(zoomLink.Attributes["href"].Value), category))
                        {
                            Add(rec);
                            // Checked after each addition, so the brief pass stops as soon as the
                            // count reaches stopAtNum.
                            if (stopAtNum > 0 && this.Count() >= stopAtNum)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        
        void DoScrapSubDetail(IEnumerable<HtmlNode> subset, string category = "", int stopAtNum = -1)
        {
            // Runs at most four results at once. Ten results give min(10, 4) = 4 workers and two
            // results give 2. An empty subset still yields 1, because ParallelOptions rejects a
            // degree of zero.
            Parallel.ForEach(subset, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Math.Min (subset.Count(), 4))}, (result, state) =>
            {
                try
                {
                    HtmlNode zoomLink = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\")]", result.Attributes["name"].Value));
                    if(zoomLink == null){
                        HtmlNode zoomLink2 = result.SelectSingleNode("//div[@class = \"imageBox\"]");
                        if(zoomLink2 != null && zoomLink2.ParentNode.Name.Equals("a")){
                            zoomLink = zoomLink2.ParentNode;
                        }
                    }
                    else
                    {
                        // The record is built and its details are refreshed outside the lock, so
                        // this slow per-record work runs in parallel and only the add is
                        // serialized.
                        AmazonRecord newRec = new AmazonRecord(Engine, result.Attributes["name"].Value, Engine.Area, HtmlDoc.Decode(zoomLink.Attributes["href"].Value), category);
                        // Only records whose detail refresh succeeds are added; reaching stopAtNum
                        // (above zero) stops the loop.
                        if (newRec.RefreshDetails(true))
                        {
                            // Records are added one at a time, so none passes the limit.
                            lock (state)
                            {
                                // A worker that finishes after another has called Stop discards
                                // its record here instead of adding it.
                                if (!state.IsStopped)
                                {
                                    Add(newRec);
                                    if (stopAtNum > 0 && this.Count() >= stopAtNum)
                                        state.Stop();
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                }
            });
        }
    }
}
