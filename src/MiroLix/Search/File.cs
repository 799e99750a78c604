/*
 * Deserializes XML into an instance of T with XmlSerializer, from a named entry inside a zip
 * stream, from any stream, or from a file path. The path overload opens the file and hands it to
 * the stream overload. Every method logs any exception through MiroLix.Diagnostics.Debug and
 * returns default(T) instead, so callers check the result for null rather than catch. The readers
 * prohibit DTDs and carry no XmlResolver, so a document cannot pull in external entities.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using MiroLix.IO;
using MiroLix.IO.Zip;
using System.IO;

namespace MiroLix.Search {
    public class File<T> {
        /// <summary>
        /// xmlをストリームでインポート
		/// エラー時はnullを返します。
        /// </summary>
        /// <param name="stream"></param>
		/// <param name="entry"></param>
        /// <returns></returns>
        public static T CategoryImportFromZipStream(System.IO.Stream stream, String entry) {
			T val = default(T);	// nullのため
			byte[] doc;
			try {
				// When the entry cannot be extracted, the method returns default(T) without
				// logging anything.
				if (!MiroLix.IO.Zip.File.ExtractFist(stream, entry, out doc, Search.Token)) return val;
				System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
				val = (T)xs.Deserialize(XmlReader.Create(new MemoryStream(doc), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
			}
			catch (Exception e) { MiroLix.Diagnostics.Debug.WriteLine(e.ToString()); }
            return val;
        }
        /// <summary>
        /// xmlをストリームでインポート
		/// エラー時はnullを返します。
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T CategoryImportXml(System.IO.Stream stream) {
			T val = default(T);	// nullのため(conditionで完結しない)
			try {
				System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
				val = (T)xs.Deserialize(XmlReader.Create(stream, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
			}
			catch (Exception e) { MiroLix.Diagnostics.Debug.WriteLine(e.ToString()); }
            return val;
        }
        /// <summary>
        /// xmlファイルをインポート
		/// エラー時はnullを返します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T CategoryImportXml(string name) {
			T val = default(T);	// nullのため
			try {
				System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
				FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read);
				// Any parse failure is caught and logged inside the stream overload, so fs.Close
				// still runs; only a failure to open the file reaches the handlers below.
				val = File<T>.CategoryImportXml(fs);
				fs.Close();
			}
			catch (FileNotFoundException e) { MiroLix.Diagnostics.Debug.WriteLine(name + e.ToString()); }
			catch (Exception e) { MiroLix.Diagnostics.Debug.WriteLine(e.ToString()); }
			return val;
        }
    }
}
