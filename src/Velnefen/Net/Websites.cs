using System.Security;
using System.Net.Security;
using System.Web;
using System.Management;

namespace MiroLix.Net
{  
   /// <summary>
   /// Returns true when the HTML (fetched from url) is a robot-check page rather than normal content.
   /// </summary>
   public delegate bool IsRobotCheckPage(string html, string url);
    public delegate void AntiRobotCheck(string url, string key);

}
