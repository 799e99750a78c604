/*
 * Reads the operating system language codes through WMI, adding one value for each
 * Win32_OperatingSystem instance returned.
 */
using System.Collections.Generic;
using System.Management;

namespace Velnefen.Net
{
    public class Utility
    {
        public Utility()
        {

        }

        public List<int> SystemOSLanguages
        {
            get
            {
                List<int> r = new List<int>();
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // OSLanguage is formatted to text and then parsed, so a null value becomes an
                    // empty string and int.Parse throws.
                    r.Add(int.Parse(string.Format("{0}", mo["OSLanguage"])));
                    mo.Dispose();
                }
                moc.Dispose();
                mc.Dispose();
                return r;
            }
        }
    }
}
