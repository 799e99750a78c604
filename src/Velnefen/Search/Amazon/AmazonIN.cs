using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// India storefront; all behaviour comes from the base class tables.
    /// </summary>
    public class AmazonIN : Amazon
    {
        public AmazonIN()
            : base(Nation.India)
        {
            
        }
	}
}
