/*
 * Creates a GPX file on disk and then serves as the XmlDocument loaded from it. The constructor
 * writes an empty gpx root carrying creator, version, and the GPX, Garmin-extension and XML Schema
 * namespace declarations. It then closes the writer and loads the result. The root's default
 * namespace becomes the one GpxElement gives every element it creates.
 */
using System;
using System.Xml;

namespace MiroLix.IO.GPX
{
    /// <summary>
    /// GPX用のファイル操作を提供します
    /// </summary>
    public sealed class File : XmlDocument
    {
        /// <summary>
        /// 新しいインスタンスを初期化してドキュメントを作成します
        /// </summary>
        /// <param name="file_name">ドキュメントの名前</param>
        /// <param name="encoding">エンコード方式</param>
        /// <param name="creator">Creatorの名前</param>
        /// <param name="version">バージョン名</param>
        public File(string file_name, System.Text.Encoding encoding, string creator = "Self", string version = "1.0.0.0")
        {
            // Opening the writer on file_name creates or overwrites that file.
            XmlTextWriter writer = new XmlTextWriter(file_name, encoding);
            writer.Formatting = Formatting.Indented;

            // 書き込み開始
            writer.WriteStartDocument();

            // 要素gpx開始
            writer.WriteStartElement("gpx");
            // An exception from an attribute write is only logged, and the gpx element is still
            // closed and the file loaded.
            try
            {
                // 要素gpxの属性を書き込み
                writer.WriteAttributeString("creator", creator);
                writer.WriteAttributeString("version", version);
                writer.WriteAttributeString("xmlns", null, "http://www.topografix.com/GPX/1/1");
                writer.WriteAttributeString("xmlns", "gpxtpx", null, "http://www.garmin.com/xmlschemas/TrackPointExtension/v1");
                writer.WriteAttributeString("xmlns", "gpxx", null, "http://www.garmin.com/xmlschemas/GpxExtensions/v3");
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xsi:schemaLocation", "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd " +
                                                                 "http://www.garmin.com/xmlschemas/GpxExtensions/v3 http://www.garmin.com/xmlschemas/GpxExtensionsv3.xsd " +
                                                                 "http://www.garmin.com/xmlschemas/TrackPointExtension/v1 http://www.garmin.com/xmlschemas/TrackPointExtensionv1.xsd");
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLineEx(ex.Message);
            }
            writer.WriteEndElement();

            writer.WriteEndDocument();
            // Closing flushes and releases the file before Load reads it back.
            writer.Close();

            // 開く
            Load(file_name);
        }

        /// <summary>
        /// Returns the first match in document order, for example the first trkpt, or null when
        /// there is none.
        /// </summary>
        public XmlNode GetFirstElementByTagName(string name)
        {
            XmlNodeList list = GetElementsByTagName(name);
            if (0 < list.Count)
            {
                return list[0];
            }
            return null;
        }
    }
}
