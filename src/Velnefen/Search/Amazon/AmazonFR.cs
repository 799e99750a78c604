/*
 * France storefront scraper that passes Nation.France to the shared Amazon base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;
using MiroLix.Search.AmazonMWS;

namespace MiroLix.Search.Amazon
{
	public class AmazonFR : Amazon
    {
		public AmazonFR() : base(Nation.France)
        {
            
        }
	}
}
