/*
 * Declares a class with no members beyond an empty parameterless constructor.
 */
using System.Web;

namespace MiroLix.Search.AmazonMWS.Feed
{
   public class ReportSample
    {
       public ReportSample()
       {

       }
    }
}
