/*
 * Service status levels bound to a fixed XML namespace, so XmlSerializer reads and writes them by
 * member name, GREEN through RED.
 */
namespace MiroLix.Search.AmazonMWS.Products.Model
{
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://mws.amazonservices.com/schema/Products/2011-10-01"), XmlRoot(Namespace="http://mws.amazonservices.com/schema/Products/2011-10-01", IsNullable=false)]
    public enum ServiceStatusEnum
    {
        GREEN,
        GREEN_I,
        YELLOW,
        RED
    }
}
