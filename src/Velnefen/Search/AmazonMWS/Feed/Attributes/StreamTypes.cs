/*
 * Enums choosing whether requests and responses stream, and which stream direction applies.
 */
namespace MiroLix.Search.AmazonMWS.Feed.Attributes
{
    public enum RequestType
    {
        STREAMING,
        MIXED,
        DEFAULT
    }

    public enum ResponseType
    {
        STREAMING,
        DEFAULT
    }

    public enum StreamType
    {
        REQUEST_STREAM,
        RECEIVE_STREAM
    }
}
