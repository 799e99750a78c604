/*
 * Listens for Win32_DeviceChangeEvent notifications through three WMI watchers, each started with
 * a query on one EventType value. Each arrival is printed to the console property by property and
 * then re-raised as a parameterless event. Each handler identifies its watcher by that watcher's
 * position in the shared list, so the order of the constructor's Add calls matters. Dispose stops
 * and releases every watcher.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

namespace MiroLix.Devices {
	public class USBWatcher : IDisposable {
		public event ThreadStart DeviceAttach;
		public event ThreadStart DeviceDetach;
		public event ThreadStart DeviceChanged;

		/// <summary>
		/// The handlers check for positions 0, 1 and 2, so the watchers must be added in that
		/// order.
		/// </summary>
		private List<ManagementEventWatcher> watcher = new List<ManagementEventWatcher>();

		public USBWatcher() {
			var w1 = new ManagementEventWatcher();
			w1.EventArrived += Attaching;
			w1.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
			w1.Start();			
			watcher.Add(w1);
			
			var w2 = new ManagementEventWatcher();
			w2.EventArrived += Detaching;
			w2.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
			w2.Start();			
			watcher.Add(w2);
			
			var w3 = new ManagementEventWatcher();
			w3.EventArrived += Changed;
			w3.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 1");
			w3.Start();			
			watcher.Add(w3);
		}
		
		public void Dispose() {
			foreach(var w in watcher) {
				w.Stop();
				w.Dispose();
			}
		}

		~USBWatcher() { Dispose(); }
		
		private void Attaching(object sender, EventArrivedEventArgs e) {
			// A sender missing from the list gives -1 and is ignored, as is a sender at another
			// position.
			if(watcher.IndexOf(sender as ManagementEventWatcher) != 0) return;
			
			// Each property's name and value are printed on a separate line before subscribers are
			// notified.
			foreach(var p in e.NewEvent.Properties) {
				Console.WriteLine(p.Name+" = "+p.Value);
			}
			if(DeviceAttach != null) DeviceAttach();
		}

		private void Detaching(object sender, EventArrivedEventArgs e) {
			if(watcher.IndexOf(sender as ManagementEventWatcher) != 1) return;
			
			foreach(var p in e.NewEvent.Properties) {
				Console.WriteLine(p.Name+" = "+p.Value);
			}
			if(DeviceDetach != null) DeviceDetach();
		}
		
		private void Changed(object sender, EventArrivedEventArgs e) {
			if(watcher.IndexOf(sender as ManagementEventWatcher) != 2) return;
			
			foreach(var p in e.NewEvent.Properties) {
				Console.WriteLine(p.Name+" = "+p.Value);
			}
			if(DeviceChanged != null) DeviceChanged();
		}
	}
}
