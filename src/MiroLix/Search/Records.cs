/*
 * Collects records as dictionary keys, each paired with a flag that turns true once listeners have
 * been told about it. One static timer ticks every second from type initialization and calls
 * TimerTask on each collection the constructor registered; each tick raises the new-record event
 * for a batch of unflagged records, flags them and disposes them. A collection built with useTimer
 * false is never registered, so Add raises the event at once and Dispose disposes the records
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MiroLix.Search.HtmlParser;
using System.Linq;
using System.Collections;
using MiroLix.Net;
using MiroLix.Diagnostics;
using System.Threading;
using IO = System.IO;

namespace MiroLix.Search {
	/// <summary>
    /// RecordのIEqualityComparer静的参照実装
    /// </summary>
    class RecordEqualityComparer : IEqualityComparer<Record> {
        private Code _compareItem;
        public Code CompareItem { get { return _compareItem; } set { _compareItem = value; } }
        /// <summary>
        /// Compares only the chosen code's value, so two records whose value for that code is empty
        /// count as equal.
        /// </summary>
        public bool Equals(Record b1, Record b2) { return b1.ID[CompareItem] == b2.ID[CompareItem]; }
        public int GetHashCode(Record bx) { return bx.ID[CompareItem].GetHashCode(); }
    }

	/// <summary>
    /// 送付元タイプ
    /// </summary>
	public class Records : Dictionary<Record, Boolean>, IRecords, IDisposable {

		private static List<Records> _staticList = new List<Records>();
		/// <summary>
		/// Due time 0 and period 1000 ms; callbacks run on thread-pool threads, and the lock on
		/// _staticList keeps ticks from overlapping.
		/// </summary>
		private static Timer _staticTimer = new Timer(new TimerCallback(sTimerTask), null, 0, 1000);

		private static void sTimerTask(object StateObj) {
			lock (_staticList) {
				foreach (Records r in _staticList.ToList()) r.TimerTask(r);
			}
		}

		private String _url;
		/// <summary>
		/// 検索結果の元URL文字
		/// </summary>
		public String Url {
			get { return _url; }
			protected set { _url = value; }
		}

		private ISearch _engine;
		public ISearch Engine {
			get { return _engine; }
			protected set { _engine = value; }
		}

		private event EventHandler NewRecordIsGotEvent;

		public event EventHandler OnNewRecordIsGotEvent {
			add { NewRecordIsGotEvent += value; }
			remove { NewRecordIsGotEvent -= value; }
		}

		/// <summary>
		/// trueとして返した場合には、新しい情報を退避しません
		/// </summary>
		/// <param name="rec"></param>
		/// <returns></returns>
		protected bool NewRecordIsGot(Record rec = null) {
			if (NewRecordIsGotEvent != null) NewRecordIsGotEvent(this, new SearchEventArgs() { Product = rec });
			// Always returns true, which TimerTask stores as the record's flag.
			return true;
		}

		public virtual List<Record> Retrieve(string url, string category, ISearch engine, int stopAtNum = -1, HtmlDoc custmizedHtml = null, bool details = false) {
            System.Console.Write("NotImplementedException");
			throw new NotImplementedException();
		}

        protected HtmlDoc htmldoc = new HtmlDoc(-1);

		public Records(bool useTimer = true) {
			if (useTimer) lock (_staticList) { _staticList.Add(this); }
		}

		/// <summary>
		/// 新情報受領事象
		/// </summary>
		public void TimerTask(Object StateObj) {
			// Add may run on other threads (engines add in parallel): both take this lock.
			lock (this) if (this.Count() > 0) {
				int count = 0;
				List<Record> keys = Keys.ToList();
				for (int i = 0; i < keys.Count; i++) {
					Record key = keys[i];
					// Keys were copied into a list, so an entry may be gone by now; ContainsKey
					// guards that. The loop breaks once count reaches 11, so one tick delivers at
					// most 11 records per collection and leaves the rest for later ticks.
					if (ContainsKey(key) && base[key] == false) {
						base[key] = NewRecordIsGot(key);
						key.Dispose();
						count++;
					}
					if (count > 10) break;
				}
			}
		}


		private bool Contains(Record record, Code code = Code.ASIN) {
            return Keys.Contains(record, new RecordEqualityComparer() { CompareItem = code });
		}

		/// <summary>
		/// メモリ開放
		/// </summary>
		public void Dispose() {
			// A registered collection polls every second until the timer has delivered, and so
			// disposed, every record. Called from an event handler, which already holds the
			// lock, it does not wait.
			if (!_staticList.Contains(this)) foreach (var r in Keys) r.Dispose();
			else while (!Monitor.IsEntered(_staticList)) {
				try {
					var t = Values.Where(t0 => t0 == false);
					if (t != null && t.Count() > 0) Thread.Sleep(1000);
					else break;
				}
				catch { }
			}
			Clear();
			if (_staticList.Contains(this)) lock (_staticList) { _staticList.Remove(this); }
		}

		/// <summary>
		/// Idで指定したオブジェクトを返す
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool Contains(string id) {
			// An empty id never matches; otherwise any code of any record may equal it, ASIN or
			// not.
			return Keys.ToList().Exists(r => id.Length > 0 && r.ID.Any((pair => pair.Value.Equals(id))));
		}

		/// <summary>
		/// Idで指定したオブジェクトのインデックスを検索する
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Record this[string id] {
			get {
				if (!Contains(id)) return null;
				return Keys.ToList().Find(r => id.Length > 0 && r.ID.Any((pair => pair.Value.Equals(id))));
			}
		}

		public int IndexOf(Record rec) {
			if (!Contains(rec)) return -1;
			else return Keys.ToList().IndexOf(rec);
		}


		public void Add(Record rec) {
			lock (this) {
			// If any key has the same ASIN, rec itself is removed as a key first, which keeps
			// base.Add from throwing when rec is added again; adding it again resets its flag to
			// false.
			if (Contains(rec, Code.ASIN))
				Remove(rec);
			base.Add(rec, false);
			// Unregistered collections get no timer ticks, so they announce the record here, and
			// its flag stays false.
			if (!_staticList.Contains(this)) NewRecordIsGot(rec);
			}
		}

		public void AddRange(IEnumerable<Record> list) {
			foreach (Record r in list) { Add(r); }
		}

	}

}
