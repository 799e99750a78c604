/*
 * Italy storefront scraper that passes Nation.Italy to the shared Amazon base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;
using MiroLix.Search.AmazonMWS;

namespace MiroLix.Search.Amazon
{
	public class AmazonIT : Amazon
    {
		public AmazonIT() : base(Nation.Italy)
        {
            
        }
	}
}
