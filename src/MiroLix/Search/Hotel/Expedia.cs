/*
 * Builds a category tree for hotel searches by parsing two listing pages. LoadCategory creates two
 * top-level L0 nodes and hangs under them the L1 lists from _LoadCategoryJp, which reads a select
 * box plus hidden JSON inputs, and from _LoadCategoryOversea, which parses a JSON object embedded
 * in a script and walks it with the recursive _LoadCategoryOverseaJson. Both loaders swallow
 * errors and return whatever they built, sorted by name, so a failed page yields an empty branch.
 * The second constructor skips scraping and copies the main and sub categories of another Search
 * into _Category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Net;

using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Hotel
{
    public class Expedia : Search
    {
        /**
         * A constructor.
         * 
         * Initializes the Expedia site's attribute.
         * 
         * @return Nothing.
         */
        public Expedia()
        {
            Site = "http://www.expedia.co.jp";

            Xml = "expedia.xml";
            MaxDegreeOfParallelism = 16;

            _header = new List<String> { "Name", "URL" };
        }

        /**
          * A constructor.
          * 
          * Initializes the Expedia's category.
          * 
          * @param Search A Search instance.
          *  
          * @return Nothing.
          */
        public Expedia(Search search) : this()
        {
           
            // Adds two arrays to _Category, first the main categories and then the sub categories,
            // both copied from search.
            List<SiteCategory> mainc =  new List<SiteCategory>();
            foreach(SiteCategory sc in search.MainCategories)
            {
                mainc.Add(sc);
            }
            _Category.Add(mainc.ToArray());

            List<SiteCategory> subc = new List<SiteCategory>();
            foreach(SiteCategory ssc in search.SubCategories)
            {
                subc.Add(ssc);
            }
            _Category.Add(subc.ToArray());
        }

        /**
         * Loads categories.
         * 
         * @return Success or not.
         */
        public override Boolean LoadCategory()
        {
            List<SiteCategory> c = new List<SiteCategory>();


            // Nodes are created on _CategoryNodeDoc with a level tag: L0 roots hold L1 entries,
            // which hold L2 entries, and the second branch goes one level deeper to L3.
            SiteCategory jp = new SiteCategory(_CategoryNodeDoc, "L0");
            jp["name"] = "日本";

            foreach (SiteCategory cat in _LoadCategoryJp())
            {
                jp.AppendChild(cat);
            }
            c.Add(jp);

            SiteCategory oversea = new SiteCategory(_CategoryNodeDoc, "L0");
            oversea["name"] = "海外";

            foreach (SiteCategory cat in _LoadCategoryOversea())
            {
                oversea.AppendChild(cat);
            }
            c.Add(oversea);

            _Category.Add(c.ToArray());

            return true;
        }

        /**
         * Loads categories.
         * 
         * @return A list of categories.
         */
        private List<SiteCategory> _LoadCategoryJp()
        {
            List<SiteCategory> c = new List<SiteCategory>();

            try
            {
                String url = "http://ryokan.expedia.co.jp";

                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null) { throw new Exception(); }
                HtmlNode node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                //L1 select box Kanto, Kansai, Gifu etc.
                HtmlNode items = node.SelectSingleNode(".//select[@id = \"des-1\"]");
                if (items != null)
                {
                    // select second level item.
                    foreach (HtmlNode item in items.SelectNodes("./option[@value != \"0\"]"))
                    {
                        SiteCategory l1 = new SiteCategory(_CategoryNodeDoc, "L1");
                        l1["name"] = HtmlDoc.Decode(item.InnerText);
                        l1["value"] = item.Attributes["value"].Value;

                        HtmlNode input = node.SelectSingleNode(String.Format(".//input[@id = \"op_{0}\" and @value]", l1["value"]));
                        // An L1 entry is kept only when its matching input exists.
                        if (input != null)
                        {
                            var json = Json.JsonParser.FromJson(HtmlDoc.Decode(input.Attributes["value"].Value));


                            foreach (Object value in json.Values)
                            {
                                if (value is List<Object>)
                                {
                                    foreach (Object i  in (value as List<Object>))
                                    {
                                        // Each list item is a "code:name" string, e.g. "123:Foo"
                                        // gives value 123, name Foo and url {url}/avail/123; items
                                        // that do not split into exactly two parts are skipped.
                                        String[] info = (i as String).Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (info.Length == 2)
                                        {
                                            SiteCategory l2 = new SiteCategory(_CategoryNodeDoc, "L2");
                                            l2["name"] = info[1];
                                            l2["value"] = info[0];
                                            l2["url"] = String.Format("{0}/avail/{1}", url, l2["value"]);
                                            l1.AppendChild(l2);
                                        }
                                    }
                                }
                            }
                            c.Add(l1);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            // An error ends the scan silently, and whatever was built up to then is still sorted
            // by CompareByCategoryName and returned.
            c.Sort(CompareByCategoryName);

            return c;
        }

        /**
         * Loads categories.
         * 
         * @return A list of categories.
         */
        private List<SiteCategory> _LoadCategoryOversea()
        {
            List<SiteCategory> c = new List<SiteCategory>();

            try
            {
                String url = "http://www.expedia.co.jp/overseas-hotel";
               
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null) { throw new Exception(); }
                HtmlNode node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                // Only scripts whose text declares jpHotelDropDown are parsed.
                foreach (HtmlNode script in doc.DocumentNode.SelectNodes(".//script[@type = \"text/javascript\"]").Where(i => i.InnerText.Contains("var jpHotelDropDown")))
                {
                    // Trim with the prefix's characters removes any run of those characters from
                    // both ends, which strips the assignment text before JSON parsing.
                    var json = Json.JsonParser.FromJson(script.InnerText.Trim(("var jpHotelDropDown =").ToCharArray()));

                    // Regions are found anywhere in the object under the key "region"; entries
                    // whose airportCode is "Other" or "Default" are dropped.
                    foreach (IDictionary<String, Object> n2 in _LoadCategoryOverseaJson(json, "region"))
                    {
                        if (!(n2["airportCode"] as String).Equals("Other") && !(n2["airportCode"] as String).Equals("Default"))
                        {
                            SiteCategory l2 = new SiteCategory(_CategoryNodeDoc, "L1");
                            l2["name"] = HtmlDoc.Decode(n2["name"] as String);
                            l2["airportCode"] = n2["airportCode"] as String;


                            // Within a region, countries and then cities are gathered the same
                            // way, giving region L1, country L2 and city L3; only cities get a
                            // search url, built from their airportCode.
                            foreach (IDictionary<String, Object> n3 in _LoadCategoryOverseaJson(n2, "country"))
                            {
                                SiteCategory l3 = new SiteCategory(_CategoryNodeDoc, "L2");
                                l3["name"] = HtmlDoc.Decode(n3["name"] as String);

                                foreach (IDictionary<String, Object> n4 in _LoadCategoryOverseaJson(n3, "city"))
                                {
                                    SiteCategory l4 = new SiteCategory(_CategoryNodeDoc, "L3");
                                    l4["name"] = HtmlDoc.Decode(n4["name"] as String);
                                    l4["airportCode"] = n4["airportCode"] as String;
                                    l4["url"] = "http://www.expedia.co.jp/Hotel-Search?destination=" + l4["airportCode"];

                                    l3.AppendChild(l4);
                                }
                                l2.AppendChild(l3);
                            }
                            c.Add(l2);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            c.Sort(CompareByCategoryName);

            return c;
        }

        /**
         * Loads categories json.
         * 
         * @return The category class that has information every country.
         */
        private List<Object> _LoadCategoryOverseaJson(IDictionary<String, Object> json, String key)
        {
            // Depth-first search for every list stored under key: a matching key adds its list
            // items and is not searched further, other non-empty dictionaries are searched
            // recursively, and lists are never entered. For example,
            // {"a":{"region":[r1,r2]},"b":{}} with key "region" returns [r1, r2].
            List<Object> n = new List<Object>();

            foreach (KeyValuePair<String, Object> i in json)
            {
                if (i.Key.Equals(key))
                {
                    n.AddRange(i.Value as List<Object>);
                }
                else if (i.Value is IDictionary<String, Object>)
                {
                    IDictionary<String, Object> j = i.Value as IDictionary<String, Object>;
                    if (j.Count <= 0) { continue; }

                    List<Object> o = _LoadCategoryOverseaJson(j, key);
                    n.AddRange(o);
                }
            }

            return n;
        }
    }
}
