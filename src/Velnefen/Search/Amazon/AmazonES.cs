/*
 * Spain storefront scraper that passes Nation.Spain to the shared Amazon base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;
using MiroLix.Search.AmazonMWS;

namespace MiroLix.Search.Amazon
{
	public class AmazonES : Amazon
    {
		public AmazonES() : base(Nation.Spain)
        {
            
        }
	}
}
