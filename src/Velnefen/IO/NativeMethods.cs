/*
 * Declares kernel32 imports that read and write INI-style profile files with Unicode strings;
 * unmappable characters throw rather than being best-fit mapped.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace MiroLix.IO
{    
    internal static class NativeMethods
    {
        /// <summary>
        /// The value is copied into the StringBuilder, up to nSize characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedstring, int nSize, string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpstring, string lpFileName);

    }
}
