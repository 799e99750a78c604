using System.Security;
using System.Net.Security;
using System.Web;
using System.Management;

namespace Velnefen.Net
{  
   /// <summary>
   /// Returns true when the HTML is a robot-check page rather than normal content.
   /// </summary>
   public delegate bool IsRobotCheckPage(string html);
    public delegate void AntiRobotCheck(string url, string key);

}
