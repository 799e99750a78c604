/*
 * A List<Object> whose Add, AddRange and Remove hide the base methods and wrap the change in one
 * Mutex per instance; Add appends an item only when it is not already present.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace MiroLix.Search
{
	internal class CriticalList : List<Object>
	{
		/// <summary>
		/// These members hide rather than override, so a caller holding the object as a plain
		/// List&lt;Object&gt; reaches the base methods and skips this mutex.
		/// </summary>
		private Mutex _mutex = new Mutex();
		public CriticalList(List<Object> list) : base(list) {}

		public CriticalList() { }

		public new void AddRange(IEnumerable<Object> item)
		{
			if (base.Contains(item)) { return; }
			_mutex.WaitOne();
			base.AddRange(item);
			_mutex.ReleaseMutex();
		}

		public new void Add(Object item)
		{
			_mutex.WaitOne();
			if (!base.Contains(item)) { base.Add(item); }
			_mutex.ReleaseMutex();
		}

		public new void Remove(Object item)
		{
			if (!base.Contains(item)) { return; }
			_mutex.WaitOne();
			base.Remove(item);
			_mutex.ReleaseMutex();
		}
	}
}
