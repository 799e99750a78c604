using Velnefen.Net;

namespace Velnefen.Search
{
    /// <summary>
    /// Members get values in declaration order, so Busy is 0 and Idle is 1 in both enums.
    /// </summary>
    public enum SearchStatus
	{
        Busy,
        Idle,
    }
    public enum SearchStats
    {
        Busy,
        Idle,
    }
    internal enum State
    {
        ready,
        running,
        wait,
        aborted
    }
}
