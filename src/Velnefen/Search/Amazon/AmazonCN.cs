using Velnefen.Net;
using Velnefen.Search;
using Velnefen.Search.CSV;
using Velnefen.Search.HtmlParser;
using Velnefen.Search.AmazonMWS;

namespace Velnefen.Search.Amazon
{
	/// <summary>
	/// China storefront; all behaviour comes from the base class tables.
	/// </summary>
	public class AmazonCN : Amazon
    {
		public AmazonCN() : base(Nation.China)
        {
            
        }

	}
}
