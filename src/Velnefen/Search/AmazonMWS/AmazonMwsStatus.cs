/*
 * Service health levels, ordered GREEN (0) through RED (3).
 */
namespace MiroLix.Search.AmazonMWS
{
    using System.Runtime.CompilerServices;

    public enum AmazonMwsStatus
    {
        GREEN,
        GREEN_I,
        YELLOW,
        RED
    }
}
