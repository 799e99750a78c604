/*
 * Media type whose Description attribute carries its MIME string.
 */
namespace MiroLix.Search.AmazonMWS.Feed.Model
{
    using System.ComponentModel;

    public enum MediaType
    {
        [Description("application/octet-stream")]
        OctetStream
    }
}
