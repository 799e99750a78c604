/*
 * Wraps a NetworkInterface together with its 6-byte MAC and its first DNS-eligible IPv4 address,
 * both captured once in the constructor. Name, Id, Description and OperationalStatus are read from
 * the wrapped interface on each access. Interfaces whose physical address is not 6 bytes throw
 * NicException: GetList catches it and skips them, while the indexer lets it propagate.
 */
using System;
using System.Collections.Generic;

namespace MiroLix.Net {
	using System.Net;
	using System.Net.Sockets;
	using System.Net.NetworkInformation;
	using System.Linq;

	/// <summary>
	/// Exception with Nic class
	/// </summary>
	public class NicException : Exception {
		public NicException() : base() { }
	}
	public class Nic {
		private IPAddress ip;

		/// <summary>Ip address</summary>
		public IPAddress Ip {
			get { return ip; }
			private set { ip = value; }
		}

		/// <summary>Mac address</summary>
		public byte[] Mac {
			get { return mac; }
			private set { mac = value; }
		}

		/// <summary>Net work interface name</summary>
		public string Name {
			get { return _interface.Name; }
		}

		public string Id {
			get { return _interface.Id; }
		}

		public string Description {
			get { return _interface.Description; }
		}

		/// <summary>Net work interface status</summary>
		public OperationalStatus OperationalStatus {
			get { return _interface.OperationalStatus; }
		}

		private byte[] mac = new byte[ 6 ];
		private NetworkInterface _interface;

		/// <param name="nic">NetworkInterface that maked .Net Framework</param>
		public Nic( NetworkInterface nic ) {
			byte[] st = nic.GetPhysicalAddress().GetAddressBytes();
			// Any other length fails here, an empty physical address included.
			if ( st.Length != 6 ) {
				NicException e = new NicException();
				// NicException takes no message, so the reason is stored in Source.
				e.Source = "Unsuppoted MAC address";
				throw e;
			}
			Mac = st;
			_interface = nic;

			foreach ( UnicastIPAddressInformation item in nic.GetIPProperties().UnicastAddresses ) {
				// Ip stays null when the interface has no such address, and HttpClientEx waits on
				// that case.
				if ( item.Address.AddressFamily == AddressFamily.InterNetwork && item.IsDnsEligible ) {
					this.Ip = item.Address;
					break;
				}
			}
		}

		/// <summary>
		/// Get Nic with NICname
		/// </summary>
		/// <param name="name">NIC name</param>
		/// <returns></returns>
		public Nic this[ string name ] {
			get {
				// Queries the system on every access and returns a new Nic, or null when no
				// interface has that name.
				var tmp = NetworkInterface.GetAllNetworkInterfaces()
					.Where( n => n.Name == name ).FirstOrDefault();
				if ( tmp == null ) {
					return null;
				}
				return new Nic( tmp );
			}
		}

		/// <summary>
		/// Get all Nic from Networkinterface Class
		/// </summary>
		/// <returns></returns>
		public static List<Nic> GetList() {
			List<Nic> result = new List<Nic>();
			foreach ( NetworkInterface _item in NetworkInterface.GetAllNetworkInterfaces() ) {
				try {
					result.Add( new Nic( _item ) );
				}
				catch ( NicException ) {
					continue;
				}
			}
			return result;
		}
	}
}
