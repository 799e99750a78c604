/*
 * Reads OSLanguage from every Win32_OperatingSystem instance over WMI, parses each value through
 * its text form into an int, and disposes the WMI objects afterwards.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace MiroLix.Net
{
	public class Utility
	{
		public List<int> SystemOSLanguages
		{
			get {
				List<int> langs = new List<int>();
				ManagementClass MC = new ManagementClass( "Win32_OperatingSystem" );
				ManagementObjectCollection MOC = MC.GetInstances();
				foreach ( ManagementObject MO in MOC )
				{
					langs.Add( Int32.Parse( String.Format( "{0}", MO[ "OSLanguage" ] ) ) );
					MO.Dispose();
				}
				MOC.Dispose();
				MC.Dispose();
				return langs;
			}
		}
	}
}
