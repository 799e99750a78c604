using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Net;

namespace MiroLix.Security
{
    /// <summary>
    /// The physical (MAC) addresses of this machine's network interfaces, as hex text
    /// "001122AABBCC" (the form PhysicalAddress.ToString gives). An all-zero address (loopback)
    /// is no machine's own and is left out.
    /// </summary>
    public static class MacAddress
    {
        public static List<string> GetNics()
        {
            return Nic.GetList().Where(n => n.Mac.Any(b => b != 0))
                .Select(n => BitConverter.ToString(n.Mac).Replace("-", "")).ToList();
        }

        /// <summary>
        /// True when id is the address of one of this machine's interfaces. Case, '-' and ':'
        /// in id are ignored.
        /// </summary>
        public static bool ChkNetworkInterfaces(string id)
        {
            string wanted = id.Replace("-", "").Replace(":", "").ToUpperInvariant();
            return GetNics().Contains(wanted);
        }
    }
}
