/*
 * Carries the event data for search progress reports: a percentage or a running count, the record
 * just produced, and optional request details (result URL, POST bytes, user data), error text and
 * a record list. Each value is a plain settable property, and Error is derived from ErrMsg.
 */
using System;
using System.Collections.Generic;

namespace Velnefen.Search
{
    public class SearchEventArgs : EventArgs
    {
        private double _progress;
        private int _count;
        private string _url;
        /// <summary>
        /// Null unless the sender sets it.
        /// </summary>
        private byte[] _postData = null;
        private Record _record;
        private List<Record> _recordList;
        private object _userData;
        private string _error = string.Empty;

        public byte[] postData
        {
            get { return _postData; }
            set { _postData = value; }
        }

        public object UserData
        {
            get { return _userData; }
            set { _userData = value; }
        }

        /// <summary>
        /// Derived rather than stored: it becomes true as soon as ErrMsg holds any text, and ErrMsg
        /// starts empty.
        /// </summary>
        public bool Error
        {
            get { return _error.Length > 0; }
        }

        public string ErrMsg
        {
            get { return _error; }
            set { _error = value; }
        }

        public string ResultUrl
        {
            get { return _url; }
            set { _url = value; }
        }

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        public Record Product
        {
            get { return _record; }
            set { _record = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public List<Record> DataSet
        {
            get { return _recordList; }
            set { _recordList = value; }
        }
    }
}
