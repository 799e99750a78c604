using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// Japan storefront; it is also the fallback site for unknown nations.
    /// </summary>
    public class AmazonJP : Amazon
    {
        public AmazonJP()
            : base(Nation.Japan)
        {
		}
	}
}
