using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// Germany storefront; all behaviour comes from the base class tables.
    /// </summary>
    public class AmazonDE : Amazon
    {
        public AmazonDE()
            : base(Nation.Germany)
        {
		}
	}
}
