/*
 * India storefront scraper that passes Nation.India to the shared Amazon base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    public class AmazonIN : Amazon
    {
        public AmazonIN()
            : base(Nation.India)
        {
            
        }
	}
}
