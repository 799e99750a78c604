namespace Velnefen.Search.AmazonMWS
{
    using Velnefen.Search.AmazonMWS.Products;
    using Velnefen.Search.AmazonMWS.Products.Model;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Member names and order match ServiceStatusEnum, so both give the same values, 0 to 3.
    /// </summary>
    public enum AmazonMwsStatus
    {
        GREEN,
        GREEN_I,
        YELLOW,
        RED
    }
}
