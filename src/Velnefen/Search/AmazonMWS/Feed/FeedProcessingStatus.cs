/*
 * Internal feed processing states whose names include leading and trailing underscores.
 */
namespace MiroLix.Search.AmazonMWS.Feed
{
    internal enum FeedProcessingStatus
    {
        _AWAITING_ASYNCHRONOUS_REPLY_,
        _CANCELLED_,
        _DONE_,
        _IN_PROGRESS_,
        _IN_SAFETY_NET_,
        _SUBMITTED_,
        _UNCONFIRMED_
    }
}
