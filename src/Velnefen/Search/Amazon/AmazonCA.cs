/*
 * Canada storefront scraper that passes Nation.Canada to the shared base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    public class AmazonCA : Amazon
    {
        public AmazonCA()
            : base(Nation.Canada)
        {
		}
    }
}
