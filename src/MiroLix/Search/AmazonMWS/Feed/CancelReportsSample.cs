/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace MiroLix.Search.AmazonMWS.Feed
{
	/**
	 * MarketplaceWebServiceFeeds  CancelReports  Sample
	 */
	public class CancelReportsSample {

	    public CancelReportsSample() {
	    }
	}
}
