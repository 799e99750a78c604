using MiroLix.Net;

namespace MiroLix.Search
{
    /// <summary>
    /// Members get values in declaration order, so Busy is 0 and Idle is 1.
    /// </summary>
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
