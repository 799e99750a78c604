/*
 * China storefront scraper that passes Nation.China to the shared Amazon base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;
using MiroLix.Search.AmazonMWS;

namespace MiroLix.Search.Amazon
{
	public class AmazonCN : Amazon
    {
		public AmazonCN() : base(Nation.China)
        {
            
        }

	}
}
