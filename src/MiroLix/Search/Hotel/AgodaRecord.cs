/*
 * Turns one hotel's listing entry and detail page into a flat set of named text fields. GetBrief
 * reads the hotel name and page link from a search-result node. RefreshDetails then downloads that
 * link and fills the private fields from the page. GetExtendedInfo copies those fields into _info
 * under fixed keys and then hands off to the base class. The static CurrentArea is shared by every
 * instance and picks which label lists in _featureList and _usefulInfoList are used, so it must
 * name a Nation present in both, and RefreshDetails must run before GetExtendedInfo or the detail
 * keys hold only their empty defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

using MiroLix.Search.HtmlParser;
using MiroLix.Net;

namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// Record subclass whose details come from parsing one hotel page; members used here but not
    /// declared here, such as _name, _link, _description, _imageUri and _info, come from Record.
    /// </summary>
    class AgodaRecord : Record
    {
        /// <summary>
        /// Host prefix joined onto the relative hotel href in GetBrief to make _link.
        /// </summary>
        private String _site = String.Empty;
        /// <summary>
        /// Map link built in RefreshDetails; its query text is where _lat and _lon are taken from.
        /// </summary>
        private String _map = String.Empty;

        /// <summary>
        /// These hold the whole regex match with its prefix: a map link containing
        /// latitude=13.75&amp;longitude=100.5 gives _lat "latitude=13.75" and _lon
        /// "longitude=100.5", not bare numbers.
        /// </summary>
        private String _lon = String.Empty; 
        private String _lat = String.Empty;
        /// <summary>
        /// Photo captions, one per photo: the title, else the strong caption, else empty.
        /// </summary>
        private List<String> _imageDesc = new List<String>();

        /// <summary>
        /// Maps each facility paragraph's text to true when its class is black and false when it is
        /// gray; GetExtendedInfo looks entries up by exact label text.
        /// </summary>
        private IDictionary<String, Boolean> _feature = new Dictionary<String, Boolean>();   //Feature
        /// <summary>
        /// Label text to value text from the useful-information panel, read back through
        /// _getUsefulInfo.
        /// </summary>
        private IDictionary<String, String> _usefulInfo = new Dictionary<string, string>();

        private String _continent = String.Empty;
        private String _country = String.Empty;
        /// <summary>
        /// Up to four breadcrumb levels below the country; slots left null are skipped when written
        /// to _info.
        /// </summary>
        private String[] _area = new String[4];

        /// <summary>
        /// Ends as a rating string such as "3.5", or "0" when the star class matches none of the
        /// known patterns.
        /// </summary>
        private String _star_rank = String.Empty;
        private String _address = String.Empty;
        private String _number_of_rooms = String.Empty;

        private String _nearest_transport = String.Empty;
        private String _area_recommended = String.Empty;
        private String _distance_airport = String.Empty;
        private String _customer_comments = String.Empty;
        private String _attractions = String.Empty;

        private String _children = String.Empty;
        private String _infant = String.Empty;
        private String _policies = String.Empty;
        private String _extra_policies = String.Empty;

        /// <summary>
        /// Hotel name keyed by the CurrentArea in effect when the page was read.
        /// </summary>
        private IDictionary<Nation, String> _nameDic = new Dictionary<Nation, String>();

        /// <summary>
        /// Static, so changing it switches the label lists and the localized Name key for every
        /// record at once; only UnitedStates and Thailand have entries in the lists below.
        /// </summary>
        public static Nation CurrentArea = Nation.Thailand;

        public AgodaRecord(ISearch engine)
            : base(engine)
        {
            // Every relative link taken from the listing is joined onto this host.
            _site = "http://www.agoda.co.th";
        }

        /**
         * Gets the name and the url of link of hotel.
         * 
         * @param node Html node.
         * @return Success or not.
         */
        public override Boolean GetBrief(HtmlNode node)
        {
            // The anchor around the hotel picture carries the page link, and the alt text of its
            // image is used as the hotel name.
            HtmlNode anode = node.SelectSingleNode(".//div[@id =\"divhotelpic\"]/a[@href]");
            if (anode != null)
            {
                HtmlNode pic = anode.SelectSingleNode(".//img[@alt]");
                _name = HtmlDoc.Decode(pic.Attributes["alt"].Value);
                _link = _site + HtmlDoc.Decode(anode.Attributes["href"].Value);
                // Drops the query string so the link names the page only, e.g. host +
                // "/hotel/x.html?cid=5" becomes host + "/hotel/x.html"; the host prefix keeps the
                // index above zero whenever a '?' is present.
                if (_link.IndexOf("?") > 0)
                {
                    _link = _link.Substring(0, _link.IndexOf("?"));
                }
            }
            // The base result is returned whether or not the anchor was found.
            return base.GetBrief(node);
        }

        /**
         * Refreshes details.
         * 
         * @return Success or not.
         */
        public override Boolean RefreshDetails()
        {
            // Any exception below, including a failed download, stops the remaining steps and
            // falls through to base.RefreshDetails; fields already set before the exception keep
            // their values.
            try
            {
                // The page at _link, which GetBrief sets, is downloaded as UTF-8.
                HtmlDocument doc = htmldoc.Get(_link, "UTF-8", "");
                // A missing document is turned into an exception so it takes the same fallback
                // path as a parse error.
                if (doc == null || doc.DocumentNode == null) { throw new Exception(); }
                HtmlNode node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                
                //Map Address
                
                HtmlNode gmap = node.SelectSingleNode(".//a[@id =\"ctl00_ctl00_MainContent_ContentMain_hotelheader1_lnkPopGoogleMap\"]");
                // The map link is built on Engine.Site, not on _site.
                if (gmap != null)
                {
                    _map = Engine.Site + HtmlDoc.Decode(gmap.Attributes["href"].Value);
                    Regex r = new Regex("latitude=[0-9\\.-]*");
                    Match m = r.Match(_map);
                    if (m.Success)
                    {
                        _lat = m.Value;
                    }

                    Regex r1 = new Regex("longitude=[0-9\\.-]*");
                    Match m1 = r1.Match(_map);
                    if (m1.Success)
                    {
                        _lon = m1.Value;
                    }
                }

                //Images
                HtmlNode images = node.SelectSingleNode(".//table[@id =\"ctl00_ctl00_MainContent_ContentMain_HotelPhotos1_dtlPhoto\"]");
                if (images != null)
                {
                    foreach (HtmlNode image in images.SelectNodes(".//td"))
                    {
                        HtmlNode pic = image.SelectSingleNode(".//img[@src]");
                        // Each cell holding an image adds exactly one entry to both _imageUri and
                        // _imageDesc, which GetExtendedInfo relies on when it reads both lists by
                        // the same index.
                        if (pic != null)
                        {
                            // Photos are listed by their lazy-load "data-original" address, or by
                            // src when they have none.
                            _imageUri.Add(pic.GetAttributeValue("data-original", pic.Attributes["src"].Value));
                            if (!pic.GetAttributeValue("title", "").Equals(""))
                            {
                                _imageDesc.Add(pic.Attributes["title"].Value);
                            }
                            else
                            {
                                 HtmlNode strong = image.SelectSingleNode(".//strong");
                                // An empty caption keeps the captions in step with the photos.
                                _imageDesc.Add(strong != null ? HtmlDoc.Decode(strong.InnerText) : "");
                            }
                        }
                    }
                }

                //Feature
                HtmlNode facility = node.SelectSingleNode(".//div[@class = \"content_facility\"]");
                if (facility != null)
                {
                    foreach (HtmlNode feature in facility.SelectNodes(".//p[@class = \"black\"]|.//p[@class = \"gray\"]"))
                    {
                        // Dictionary.Add throws when the same feature text appears twice, which
                        // ends parsing through the catch.
                        _feature.Add(feature.InnerText, feature.Attributes["class"].Value.Equals("black"));
                    }
                }

                //Description
                HtmlNode description = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_HotelInformation1_pnlDescription\"]");
                if (description != null)
                {
                    _description = HtmlDoc.Decode(description.InnerText);
                }


                //Policies
                HtmlNode policies = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_HotelInformation1_pnlPolicies\"]");
                // The policy text is the panel's first direct text node; the first children_exbeds
                // block is read as the infant rule and the second as the children rule.
                if (policies != null)
                {
                    //CheckInout + frontdesk
                    _policies = policies.SelectSingleNode("./text()").InnerText.Trim();
                    

                    //Children + Infant
                    if (policies.SelectSingleNode(".//div[@class = \"overflow children_exbeds\"][1]") != null)
                    {
                        _infant = policies.SelectSingleNode(".//div[@class = \"overflow children_exbeds\"][1]").InnerText.Trim();
                    }
                    if (policies.SelectSingleNode(".//div[@class = \"overflow children_exbeds\"][2]") != null)
                    {
                        _children = policies.SelectSingleNode(".//div[@class = \"overflow children_exbeds\"][2]").InnerText.Trim();
                    }


                    //Extra bed policies
                    HtmlNode extra_policies = policies.SelectSingleNode(".//div[contains(@class ,\"exbeds_list\")]");
                    // contains() matches any class list that includes exbeds_list, not only an
                    // exact class value.
                    if (extra_policies != null)
                    {
                        _extra_policies = extra_policies.InnerText.Trim();
                    }
                }

                //UsefulInfo
                HtmlNode usefulInfo = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_HotelInformation1_pnlUsefulInfo\"]");

                if (usefulInfo != null)
                {
                    HtmlNodeCollection collectionInfo =  usefulInfo.SelectNodes(".//div[@class = \"pspacer\"]");

                    if (collectionInfo != null)
                    {
                        foreach (HtmlNode info in collectionInfo)
                        {
                            // Each row needs both a useful_left label and a floatleft value; a
                            // label repeated in two rows makes Add throw.
                            _usefulInfo.Add(info.SelectSingleNode("./div[@class = \"useful_left\"]").InnerText.Trim(), info.SelectSingleNode("./div[@class = \"floatleft\"]").InnerText.Trim());
                        }
                    }
                }

                //Name in each language
                
                HtmlNode breadLink = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_breadCrumb_nav_breadcrumb\"]");
                if (breadLink != null)
                {
                    // Breadcrumb links are read by position: index 2 is the continent, index 3 the
                    // country, and later links fill _area; with fewer than four links the indexing
                    // throws and parsing ends in the catch.
                    HtmlNodeCollection collectionBread = breadLink.SelectNodes(".//a[@href]");

                    _continent = collectionBread[2].InnerText;
                    _country =  collectionBread[3].InnerText;

                    int count = 0;
                    // Stops at the end of the breadcrumb or when all four _area slots are filled,
                    // e.g. nine links put links 4 to 7 into _area and leave link 8 unused.
                    for (int i = 4; i < collectionBread.Count && count < _area.Length; i++)
                    {
                        _area[count++] = collectionBread[i].InnerText;
                    }
                }


                HtmlNode name = node.SelectSingleNode(".//span[@id =\"ctl00_ctl00_MainContent_ContentMain_hotelheader1_lblHotelName\"]");
                if (name != null)
                {
                    // Stored under the current CurrentArea, so if CurrentArea changes later,
                    // GetExtendedInfo no longer finds this name.
                    _nameDic.Add(CurrentArea, name.InnerText );
                }

                    //Star
                HtmlNode star_rank = node.SelectSingleNode(".//input[@id = \"ctl00_ctl00_MainContent_ContentMain_hotelheader1_btnHotelStar\"]");
                if (star_rank != null)
                {
                    _star_rank = star_rank.Attributes["class"].Value;
                    // Half-star classes are tested before whole ones because Contains("hstars1")
                    // also matches "hstars1_5"; e.g. a class holding "hstars3_5" fails the 1 and 2
                    // tests and yields "3.5".
                    if (_star_rank.Contains("hstars1_5"))
                    {
                        _star_rank = "1.5";
                    }
                    else if( _star_rank.Contains("hstars1"))
                    {
                        _star_rank = "1";
                    }
                    else if (_star_rank.Contains("hstars2_5"))
                    {
                        _star_rank = "2.5";
                    }
                    else if (_star_rank.Contains("hstars2"))
                    {
                        _star_rank = "2";
                    }
                    else if (_star_rank.Contains("hstars3_5"))
                    {
                        _star_rank = "3.5";
                    }
                    else if (_star_rank.Contains("hstars3"))
                    {
                        _star_rank = "3";
                    }
                    else if (_star_rank.Contains("hstars4_5"))
                    {
                        _star_rank = "4.5";
                    }
                    else if (_star_rank.Contains("hstars4"))
                    {
                        _star_rank = "4";
                    }
                    else if (_star_rank.Contains("hstars5"))
                    {
                        _star_rank = "5";
                    }
                    else
                    {
                        _star_rank = "0";
                    }
                }

                    //Address + map
                    HtmlNode address = node.SelectSingleNode(".//p[@class = \"fontsmalli sblueboldunder\"]");
                    if (address != null)
                    {
                        String split = HtmlDoc.Decode(address.InnerText);
                        // Keeps the text before the first '(', e.g. "12 Main Rd (City Centre)"
                        // gives "12 Main Rd "; when '(' is absent or comes first, the whole text
                        // is kept, and trimming is left to GetExtendedInfo.
                        _address = split.Substring(0 , split.IndexOf("(") > 0 ? split.IndexOf("(") : split.Length);
                    }

                    //Number of rooms
                    HtmlNode number_of_rooms = node.SelectSingleNode(".//td[@id = \"ctl00_ctl00_MainContent_ContentMain_ThumbPhotos_rRooms\"]");
                    if (number_of_rooms != null)
                    {
                        // The room count is taken from the cell's last child node.
                        HtmlNode num = number_of_rooms.LastChild;
                        _number_of_rooms = num.InnerText.Trim();

                    }


                    //Bullet Description
                if (node.SelectSingleNode(".//div[@id = \"divHotelBulletDescription\"]") != null)
                {
                    //Nearest transport
                    HtmlNode nearest_transport = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_BulletHotelDescription_pnlNearestTransport\"]");
                    // These five panels are read only when the bullet-description block exists;
                    // each joins its paragraphs' trimmed text with no separator, e.g. "Near A" and
                    // "Near B" give "Near ANear B".
                    if (nearest_transport != null)
                    {
                        foreach (HtmlNode trans in nearest_transport.SelectNodes(".//p[@class]"))
                        {
                            _nearest_transport += HtmlDoc.Decode(trans.InnerText).Trim();
                        }
                    }

                    //Area recommended
                    HtmlNode area_recommended = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_BulletHotelDescription_pnlAreaRecommended\"]");
                    if (area_recommended != null)
                    {
                        foreach (HtmlNode rec in area_recommended.SelectNodes(".//p[@class]"))
                        {
                            _area_recommended += HtmlDoc.Decode(rec.InnerText).Trim();
                        }
                    }

                    //Distance to airport
                    HtmlNode distance_airport = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_BulletHotelDescription_pnlDistanceToAirport\"]");
                    if (distance_airport != null)
                    {
                        foreach (HtmlNode air in distance_airport.SelectNodes(".//p[@class]"))
                        {
                            _distance_airport += HtmlDoc.Decode(air.InnerText).Trim();
                        }
                    }

                    //Customer comments
                    HtmlNode customer_comments = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_BulletHotelDescription_pnlCustomerComments\"]");
                    if (customer_comments != null)
                    {
                        foreach (HtmlNode com in customer_comments.SelectNodes(".//p[@class]"))
                        {
                            _customer_comments += HtmlDoc.Decode(com.InnerText).Trim();
                        }
                    }

                    //Attraction
                    HtmlNode attractions = node.SelectSingleNode(".//div[@id = \"ctl00_ctl00_MainContent_ContentMain_BulletHotelDescription_pnlTopAttractions\"]");
                    if (attractions != null)
                    {
                        foreach (HtmlNode attr in attractions.SelectNodes(".//p[@class]"))
                        {
                            _attractions += HtmlDoc.Decode(attr.InnerText).Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The fallback's result is ignored; this method returns true on every path.
                base.RefreshDetails();
            }
            return true;
        }

        /**
         * Gets extend infomation.
         * 
         * @param reference References.
         * @return Success or not. 
         */
        public override Boolean GetExtendedInfo(out IDictionary<String, String> reference)
        {
            // Fills _info from the fields set by GetBrief and RefreshDetails, overwriting any
            // earlier values under the same keys.
            _info["URL"] = _link;
            _info["Name"] = _name;
            // Empty when RefreshDetails stored no name for CurrentArea (page not read).
            _info["Name" + CurrentArea] = _nameDic.ContainsKey(CurrentArea) ? _nameDic[CurrentArea] : "";
 
            _info["continent"] = _continent;
            _info["country"] = _country;
            // Area keys are numbered from 1, e.g. two breadcrumb levels give area_1 and area_2 and
            // no area_3 or area_4.
            for (int i = 0; i < _area.Length; i++)
            {
                if (_area[i] != null)
                {
                    _info["area_" + (i + 1)] = _area[i];
                }
            }
            _info["star_rank"] = _star_rank;
            _info["address"] = _address.Trim();
            _info["longitude"] = _lon;
            _info["latitude"] = _lat;
            _info["number_of_rooms"] = _number_of_rooms;

            _info["nearest_transport"] = _nearest_transport;
            _info["area_recommended"] = _area_recommended;
            _info["distance_airport"] = _distance_airport;
            _info["customer_comments"] = _customer_comments;
            _info["attractions "] = _attractions;


            // At most 50 photos are written, as photo1_url and photo1_description up to photo50;
            // the description at each index exists because RefreshDetails adds to both lists
            // together.
            for (int i = 0; i < Math.Min(_imageUri.Count, 50); i++)
            {
                String _keyPicName = String.Format("photo{0}_url", i + 1);
                String _keyPicDesc = String.Format("photo{0}_description", i + 1);
                _info[_keyPicName] = _imageUri[i];
                _info[_keyPicDesc] = _imageDesc[i];
            }
            

            // Feature 
            foreach (String f in _featureList[CurrentArea])
            {
                // Every label in the current area's list is written, so each hotel gets the same
                // feature keys: "True" or "False" from the stored flag, or "FALSE" when the page
                // had no such facility.
                _info[f] = _getFeature(f);
            }

            _info["description"] = _description;
            _info["policies"] = _policies;
            _info["infant"] = _infant;
            _info["children"] = _children;
            _info["extra_policies"] = _extra_policies;
            
            // Useful Information
            foreach (String uf in _usefulInfoList[CurrentArea])
            {
                // Labels missing from the page are written as empty strings.
                _info[uf] = _getUsefulInfo(uf);
            }

            // reference is produced by the base implementation from the _info just filled.
            return base.GetExtendedInfo(out reference);
        }

        /**
         * Gets a value for a key.
         * 
         * @param key A string key.
         * @return A value of the key. 
         */
        private String _getUsefulInfo(String key)
        {
            // A missing label yields an empty string instead of a KeyNotFoundException.
            if (!_usefulInfo.ContainsKey(key))
            {
                return "";
            }

            return _usefulInfo[key];
        }

        /**
         * Gets a value for a key.
         * 
         * @param key A string key.
         * @return A value of the key. 
         */
        private string _getFeature(string key)
        {
            // Absent features give "FALSE", while present ones go through bool.ToString and give
            // "True" or "False", so the letter case differs between the two.
            if (!_feature.ContainsKey(key))
            {
                return "FALSE";
            }

            return _feature[key].ToString();
        }

        /// <summary>
        /// Facility labels per Nation, matched exactly against the page's paragraph text; each
        /// label becomes an _info key holding the feature flag.
        /// </summary>
        public static IDictionary<Nation, List<String>> _featureList = new Dictionary< Nation ,List<String>>
        {
            {Nation.UnitedStates, new List<String>(){
                "24hr room service",
    "airport transfer",
    "babysitting",
    "bar/pub",
    "bicycle rental",
    "business center",
    "casino",
    "coffee shop",
    "concierge",
    "disabled facilities",
    "elevator",
    "executive floor",
    "family room",
    "laundry service/dry cleaning",
    "meeting facilities",
    "nightclub",
    "pets allowed",
    "poolside bar",
    "restaurant",
    "room service",
    "safety deposit boxes",
    "salon",
    "shops",
    "shuttle service",
    "smoking area",
    "tours",
    "Wi-Fi in public areas",
    "fitness center",
    "games room",
    "garden",
    "golf course (on site)",
    "golf course (within 3 km)",
    "hot spring bath",
    "indoor pool",
    "jacuzzi",
    "kids club",
    "massage",
    "outdoor pool",
    "pool (kids)",
    "private beach",
    "sauna",
    "spa",
    "squash courts",
    "steamroom",
    "tennis courts",
    "water sports (motorized)",
    "water sports (non-motorized)",
    "Free LAN access",
    "car park",
    "valet parking"
            }},
             {Nation.Thailand , new List<String>{
                    "Wi-Fi ในพื้นที่สาธารณะ",
"ไนท์คลับ",
"คอฟฟี่ช็อป",
"คาสิโน",
"จักรยานให้เช่า",
"จุดบริการทัวร์",
"ตู้นิรภัย",
"นำสัตว์เลี้ยงเข้าพักได้",
"บริการซักรีด/ซักแห้ง",
"บริการพี่เลี้ยงเด็ก",
"บริการรถรับส่ง",
"บริการรถรับ-ส่งถึงสนามบิน",
"บาร์/ผับ",
"บาร์ริมสระน้ำ",
"พนักงานต้อนรับ",
"พื้นที่สูบบุหรี่",
"ร้านเสริมสวย",
"ร้านค้า",
"ร้านอาหาร",
"รูมเซอร์วิส",
"รูมเซอร์วิส 24 ชั่วโมง",
"ลิฟท์",
"ศูนย์ธุรกิจ",
"ห้องแฟมิลี่รูม",
"ห้องประชุม",
"ห้องพักชั้นพิเศษ",
"อำนวยความสะดวกคนพิการ",
"กีฬาทางน้ำ",
"กีฬาทางน้ำ (มีเครื่องยนต์)",
"จาคุซซี",
"ชายหาดส่วนตัว",
"ซาวน่า",
"บริการนวด",
"สโมสรสำหรับเด็ก",
"สนามเทนนิส",
"สนามกอล์ฟ (ในระยะ 3 กม.)",
"สนามกอล์ฟ (สถานที่เดียวกัน)",
"สนามสควอช",
"สปา",
"สระว่ายน้ำ (สำหรับเด็ก)",
"สระว่ายน้ำในร่ม",
"สระว่ายน้ำกลางแจ้ง",
"สวน",
"ห้องเล่นเกม",
"ห้องฟิตเนส",
"ห้องอบไอน้ำ",
"อ่างอาบน้ำร้อน",
"ฟรี LAN และ WiFi",
"ที่จอดรถ",
"บริการนำรถไปจอด"
                }}
        };

        /// <summary>
        /// Useful-information labels per Nation, matched exactly against each row's left-hand label
        /// text; each entry becomes an _info key.
        /// </summary>
        public static Dictionary<Nation, List<String>> _usefulInfoList = new Dictionary<Nation, List<String>>
        {
            {Nation.UnitedStates, new List<string>{
                
            "Breakfast Charge (when not included in room rate)",
            "Check-Out",
            "Distance from City Center",
            "Distance to Airport",
            "Earliest Check-In",
            "Elevator",
            "Internet Usage Fee",
            "Non-Smoking Rooms / Floors",
            "Number of Bars",
            "Number of Floors",
            "Number of Restaurants",
            "Number of Rooms",
            "Parking Available",
            "Room Service (Yes, No, 24 Hrs)",
            "Room Voltage",
            "Time to Airport (Minutes)",
            "Year Hotel Built",
            "Notice"
                
            }},

            {Nation.Thailand , new List<string>{
                "ค่าอาหารเช้า (เมื่อไม่รวมอยู่ในราคาห้องพัก)",
            "เช็คเอาท์",
            "ระยะห่างจากตัวเมือง",
            "ระยะห่างจากสนามบิน",
            "เช็คอินได้เร็วที่สุด",
            "ลิฟท์",
            "ห้อง/ชั้นปลอดบุหรี่",
            "จำนวนบาร์",
            "จำนวนชั้น",
            "จำนวนภัตตาคาร",
            "จำนวนห้อง",
            "มีที่จอดรถ",
            "ฝ่ายต้อนรับเปิดถึงเวลา",
            "รูมเซอร์วิส (มี, ไม่มี, 24 ชั่วโมง)",
            "แรงดันไฟฟ้าในห้องพัก",
            "ระยะเวลาเดินทางสู่สนามบิน (นาที)",
            "โรงแรมสร้างขึ้นในปี",
            "โรงแรมปรับปรุงครั้งล่าสุดเมื่อปี"
            }}
        };
    }
}
