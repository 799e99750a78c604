/*
 * Germany storefront scraper that passes Nation.Germany to the shared base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    public class AmazonDE : Amazon
    {
        public AmazonDE()
            : base(Nation.Germany)
        {
		}
	}
}
