using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// United Kingdom storefront; all behaviour comes from the base class tables.
    /// </summary>
    public class AmazonUK : Amazon
    {
        public AmazonUK()
            : base(Nation.UnitedKingdom)
        {		
		}
	}
}
