/*
 * Loads an embedded feed XML template, validates it against the embedded XSD schemas and hands it
 * out as an editable document. XsdRule's static constructor collects the schemas once. Each Feed
 * read loads and validates a fresh copy and wraps it in FeedXmlDocument. There, SetPrice fills SKU
 * and price, and Content serializes the result to a stream.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.IO;

namespace MiroLix.Search.AmazonMWS.XSD
{
    public class FeedXmlDocument : System.Xml.XmlDocument
    {
        public FeedXmlDocument(System.Xml.XmlDocument xml)
        {
            // Copies by serializing the source and parsing the text, so edits here do not touch
            // the source document.
            LoadXml(xml.OuterXml);
        }
        public System.IO.Stream Content
        {
            get
            {
                // Each read saves the current state to a new stream rewound to the start, which
                // the caller then owns and disposes.
                var ms = new System.IO.MemoryStream();
                this.Save(ms);
                ms.Position = 0;
                return ms;
            }
        }

        public void SetPrice(string sku, string price)
        {
            // Only the first SKU and first StandardPrice anywhere in the document are changed; if
            // either is missing, neither is written.
            XmlNode sku_n = this.SelectSingleNode("//SKU");
            XmlNode sp_n = this.SelectSingleNode("//StandardPrice");
            if (null != sku_n && null != sp_n)
            {
                Console.WriteLine("SKU[{0}]:{1}", sku, price);
                sku_n.InnerText = sku;
                sp_n.InnerText = price;
            }
            return;
        }
    }
    class XsdRule
    {
        static XmlSchemaSet _XmlSchemaSet;
        static Assembly asm;

        /// <summary>
        /// Runs once before first use. Every .xsd resource is read into the shared set, while .xml
        /// resource names are only printed. Any failure, including a schema error thrown by the
        /// handler, is printed and leaves the set holding whatever schemas were added before it.
        /// </summary>
        static XsdRule()
        {
            _XmlSchemaSet = new XmlSchemaSet();
            asm = Assembly.GetExecutingAssembly();
            try
            {
                List<Stream> XSD_List = new List<Stream>();
                foreach (string name in asm.GetManifestResourceNames())
                {
                    if (name.EndsWith(".xsd"))
                    {
                        XSD_List.Add(asm.GetManifestResourceStream(name));
                    }
                    if (name.EndsWith(".xml"))
                    {
                        Console.WriteLine(name);
                    }
                }

                foreach (var xsd in XSD_List)
                {
                    XmlSchema schema = XmlSchema.Read(XmlReader.Create(xsd), new ValidationEventHandler(xsdErrorHandler));
                    _XmlSchemaSet.Add(schema);
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
        }

        public static XmlDocument checkAndLoad(System.IO.Stream aXmlFile, XmlSchemaSet xsd)
        {
            XmlDocument xml = new XmlDocument();
            xml.Schemas = xsd;
            xml.Load(aXmlFile);
            xml.Validate(new ValidationEventHandler(xsdErrorHandler));
            return xml;
        }

        private static void xsdErrorHandler(object aSender, ValidationEventArgs e)
        {
            // Warnings pass silently; an error becomes an exception that stops validation or
            // schema loading at the first problem.
            if (e.Severity == XmlSeverityType.Error)
            {
                throw new Exception(e.Message);
            }
        }

        public FeedXmlDocument Feed
        {
            get
            {
                // Each read loads and validates anew, so callers get independent documents, and an
                // invalid template throws here.
                return new FeedXmlDocument(checkAndLoad(asm.GetManifestResourceStream("MiroLix.Search.AmazonMWS.XML.feed.xml"), _XmlSchemaSet));
            }

        }
    }
}
