using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// Canada storefront; all behaviour comes from the base class tables.
    /// </summary>
    public class AmazonCA : Amazon
    {
        public AmazonCA()
            : base(Nation.Canada)
        {
		}
    }
}
