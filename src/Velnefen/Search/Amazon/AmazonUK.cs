/*
 * United Kingdom storefront scraper that passes Nation.UnitedKingdom to the base constructor.
 */
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Amazon
{
    public class AmazonUK : Amazon
    {
        public AmazonUK()
            : base(Nation.UnitedKingdom)
        {		
		}
	}
}
