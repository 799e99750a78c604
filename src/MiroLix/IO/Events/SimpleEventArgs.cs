/*
 * Event data with one untyped attachment, Object, which starts null and must be set after
 * construction because the only constructor takes no arguments.
 */
using System;

namespace MiroLix.IO.Events
{
    /// <summary>
    /// 実際に使用される添付付きのイベントデータ
    /// </summary>
    public class SimpleEventArgs : EventArgs
    {
        private object _object;
        public object Object
        {
            get { return _object; }
            set { _object = value; }
        }

        public SimpleEventArgs()
            : base()
        {
        }
    }
}
