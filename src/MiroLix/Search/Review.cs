/*
 * Plain holders for review text with its source, and a list of them whose settable Count hides
 * List.Count, so it need not equal the number of items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MiroLix.Net;
using MiroLix.Diagnostics;

namespace MiroLix.Search {
	public class Review {
		private String from;
		private String comment;

		public String Comment {
			get { return comment; }
			set { comment = value; }
		}

		public String From {
			get { return from; }
			set { from = value; }
		}
	}

	public class Reviews : List<Review> {
		private int count;
		public int Count {
			get { return count; }
			set { count = value; }
		}
	}

}
