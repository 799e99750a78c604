using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;
using Velnefen.Search.AmazonMWS;

namespace Velnefen.Search.Amazon
{
	/// <summary>
	/// Spain storefront; it has no result-count parser, so counts read zero.
	/// </summary>
	public class AmazonES : Amazon
    {
		public AmazonES() : base(Nation.Spain)
        {
            
        }
	}
}
