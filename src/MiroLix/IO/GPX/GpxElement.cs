/*
 * Extension methods that build GPX nodes for a document whose root already carries the GPX
 * namespace, as File produces. Every method only creates and returns nodes, and the caller appends
 * them. For example, a trkpt goes into the trkseg that TrackNode puts under each new trk, and an
 * extensions node goes into a trkpt. Numbers are written with the invariant culture, so the
 * decimal separator is a period.
 */
using System;
using System.Globalization;
using System.Xml;

namespace MiroLix.IO.GPX
{
    /// <summary>
    /// GPXのタグを作成する拡張メソッドを提供します
    /// </summary>
    public static class GpxElement
    {
        /// <summary>
        /// Computed once per process rather than per call, so every unnamed track gets the same
        /// title. The year is written in full and the other parts are padded to two digits, so
        /// month 3 gives 03.
        /// </summary>
        private static string TrackTitle = string.Format("Track_{0:00}{1:00}{2:00}_{3:00}{4:00}{5:00}",
                                                         DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                         DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

        //XmlDocumentの0要素としてtrkを作成する
        //引数にtrkの名前をつける
        public static XmlNode TrackNode(this XmlDocument document, string name = "")
        {
            // Reads the root's namespace, so the document must already have a root element or this
            // throws NullReferenceException.
            XmlNode trk = document.CreateNode(XmlNodeType.Element, "trk", document.DocumentElement.NamespaceURI);
            XmlNode trk_name = document.CreateNode(XmlNodeType.Element, "name", document.DocumentElement.NamespaceURI);
            // An empty name falls back to TrackTitle, while a null name throws at Length.
            trk_name.InnerText = (name.Length == 0 ? TrackTitle : name);
            trk.AppendChild(trk_name);
            trk.AppendChild(document.TrkSegNode());
            return trk;
        }

        /// <summary>
        /// The time value is written as given, with no formatting or check.
        /// </summary>
        public static XmlNode MetadataNode(this XmlDocument document, string time, float total_dist, float kcal)
        {
            XmlNode metadata = document.CreateNode(XmlNodeType.Element, "metadata", document.DocumentElement.NamespaceURI);

            //timeを作る
            XmlNode time_node = document.CreateNode(XmlNodeType.Element, "time", document.DocumentElement.NamespaceURI);
            time_node.InnerText = time;
            metadata.AppendChild(time_node);

            //長さを作る
            XmlNode dist_tag = document.CreateNode(XmlNodeType.Element, "total_dist", document.DocumentElement.NamespaceURI);
            // Default ToString (invariant culture), while kcal is fixed to two decimals:
            // 3.14159 gives "3.14".
            dist_tag.InnerText = total_dist.ToString(CultureInfo.InvariantCulture);
            metadata.AppendChild(dist_tag);

            //消費カロリーを作る
            XmlNode kcal_tag = document.CreateNode(XmlNodeType.Element, "kcal", document.DocumentElement.NamespaceURI);
            kcal_tag.InnerText = string.Format(CultureInfo.InvariantCulture, "{0:f2}", kcal);
            metadata.AppendChild(kcal_tag);
            return metadata;
        }

        //trksegを記録する要素を返す
        public static XmlNode TrkSegNode(this XmlDocument document)
        {
            XmlNode trk_seg = document.CreateNode(XmlNodeType.Element, "trkseg", document.DocumentElement.NamespaceURI);
            return trk_seg;
        }

        // trkptを記録する要素を返す
        public static XmlNode TrkptNode(this XmlDocument document,
                                        double latitude = 0d, double longtitude = 0d, double height = 0d, string time = "")
        {
            // ポイントを作る
            XmlNode trkpt = document.CreateNode(XmlNodeType.Element, "trkpt", document.DocumentElement.NamespaceURI);

            // 緯度
            XmlAttribute lat = document.CreateAttribute("lat");
            // Nine decimals, invariant culture: 35.5 gives "35.500000000". With the defaults a
            // point at 0,0 is written.
            lat.Value = string.Format(CultureInfo.InvariantCulture, "{0:f9}", latitude);
            trkpt.Attributes.Append(lat);

            // 経度
            XmlAttribute lon = document.CreateAttribute("lon");
            lon.Value = string.Format(CultureInfo.InvariantCulture, "{0:f9}", longtitude);
            trkpt.Attributes.Append(lon);

            // 標高
            XmlNode ele = document.CreateNode(XmlNodeType.Element, "ele", document.DocumentElement.NamespaceURI);
            // Elevation uses six decimals, so 12.3 gives 12.300000.
            ele.InnerText = string.Format(CultureInfo.InvariantCulture, "{0:f6}", height);
            trkpt.AppendChild(ele);

            // 時間
            XmlNode time_node = document.CreateNode(XmlNodeType.Element, "time", document.DocumentElement.NamespaceURI);
            // With the default empty time, an empty time element is still appended.
            time_node.InnerText = time;
            trkpt.AppendChild(time_node);

            return trkpt;
        }

        // トラックポイントの拡張情報
        public static XmlNode TrkptExtensionNode(this XmlDocument document)
        {
            // 拡張情報を作る
            XmlNode extensions = document.CreateNode(XmlNodeType.Element, "extensions", document.DocumentElement.NamespaceURI);
            // Uses the gpxtpx prefix with the namespace File declares for it, so it serializes
            // under that prefix; lap is fixed at 1.
            XmlNode trkpt_extension = document.CreateNode(XmlNodeType.Element, "gpxtpx", "TrackPointExtension", "http://www.garmin.com/xmlschemas/TrackPointExtension/v1");
            XmlNode lap = document.CreateNode(XmlNodeType.Element, "gpxtpx", "lap", "http://www.garmin.com/xmlschemas/TrackPointExtension/v1");
            lap.InnerText = "1";
            trkpt_extension.AppendChild(lap);
            extensions.AppendChild(trkpt_extension);

            return extensions;
        }
    }
}
