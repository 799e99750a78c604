using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;
using Velnefen.Search.AmazonMWS;

namespace Velnefen.Search.Amazon
{
	/// <summary>
	/// France storefront; all behaviour comes from the base class tables.
	/// </summary>
	public class AmazonFR : Amazon
    {
		public AmazonFR() : base(Nation.France)
        {
            
        }
	}
}
