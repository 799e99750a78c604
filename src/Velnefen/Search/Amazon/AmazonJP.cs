/*
 * Japan storefront scraper that passes Nation.Japan to the shared base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    public class AmazonJP : Amazon
    {
        public AmazonJP()
            : base(Nation.Japan)
        {
		}
	}
}
