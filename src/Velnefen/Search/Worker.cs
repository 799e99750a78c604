/*
 * Runs repeated batched searches through a timer and a background thread that work together. On
 * each timer tick with exactly one command set, a shared flag is raised. The thread polls that
 * flag and moves through a wait → ready → running cycle. In ready, the scheduled items are split
 * into batches sized by the engine's limit for the command. In running, each batch is sent to the
 * engine as a Condition and the results are appended to the result pool, after which the flag is
 * cleared. Start resets the state and the pool; Stop disables the timer and marks the state
 * aborted, which the thread loop tests after each step.
 */
#region USING
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using System.Timers;
#endregion

namespace MiroLix.Search
{
    public class Worker : IDisposable
    {
        #region PRIVATE FIELD
        /// <summary>
        /// Handoff flag shared by the timer thread, which sets it, and the search thread, which
        /// clears it after a pass.
        /// </summary>
        private bool _myThreadGo = false;
        private Thread _myThread = null;
        private State _myThreadStat = State.wait;

        private ISearch _engine = null;
        /// <summary>
        /// Period in milliseconds, 1000 by default and changed through Interval.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(1000);
        /// <summary>
        /// Collects results across passes and is emptied only by Start.
        /// </summary>
        private Records _resultPool = new Records();

        private CriticalList _itemList = new CriticalList(); // item THAT WILL BE SEARCHED.
        private CriticalList _cmdList = new CriticalList(); // condition; the cmd has name.

        /// <summary>
        /// Holds one HashSet per batch, built in the ready state and cleared once the running
        /// state has searched them.
        /// </summary>
        private CriticalList _temperoryWorkspace = new CriticalList(); // Temporary Workspace
        #endregion
        #region CONSTRUCTOR
        public Worker(ISearch engine)
        {
            // Subscribed once here; Start and Stop only toggle Enabled.
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _engine = engine;
            _itemList.Clear();
            _cmdList.Clear();
            // Created here but started only by Start; a Thread cannot be started twice, so Start
            // after Stop creates a new one.
            _myThread = new Thread(ThreadFunction);
        }
        #endregion
        #region INTERFACE IMPLEMENTATION: System.IDisposable
        public void Dispose()
        {
            _myThread.Abort();
            _itemList.Clear();
            _cmdList.Clear();
            _temperoryWorkspace.Clear();
        }
        #endregion
        #region _TIMER_ELAPSED_
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer t = sender as System.Timers.Timer;
            // Elapsed can still be raised on a pool thread after Enabled goes false, so such late
            // ticks are dropped here.
            if (!t.Enabled) { return; }

            // The search pass reads only _cmdList[0], so a tick with zero or several commands
            // starts no pass.
            if (_cmdList.Count != 1)
            {
                Console.WriteLine("[Debug: Not Supported CmdList]");
                return;
            }

            // The search thread clears this flag after each completed search pass.
            _myThreadGo = true;
        }
        #endregion
        #region FUNCTION DO SEARCH
        private void ThreadFunction()
        {
            do
            {
                // Busy-waits in 10 ms steps until a tick raises the flag.
                if (_myThreadGo == false)
                {
                    Thread.Sleep(10);
                    continue;
                }

                switch (_myThreadStat)
                {
                    // The initial state is wait; once the timer has released the thread it moves
                    // on to ready to build the batches.
                    case State.wait:
                        _myThreadStat = State.ready;
                        break;

                    case State.ready:
                        // The engine's limit for the command becomes the batch size; for example,
                        // 25 items with a limit of 10 give batches starting at index 0, 10 and 20,
                        // holding 10, 10 and 5 items.
                        int speed = (int)_engine.ConditionLimitedValue(_cmdList[0] as string);

                        {
                            if (speed > 0)
                            {
                                int index = 0;
                                while (index < _itemList.Count)
                                {
                                    // The HashSet collapses duplicate items within one batch.
                                    _temperoryWorkspace.Add(new HashSet<object>(_itemList.Skip(index).Take(speed)));

                                    index += speed;
                                }
                            }
                            else
                            {
                                // A limit of zero or less puts all items into one batch; with no
                                // items, this branch still adds one empty set, while the branch
                                // above adds none.
                                _temperoryWorkspace.Add(new HashSet<object>(_itemList.Cast<object>()));
                            }
                        }

                        _myThreadStat = State.running;
                        break;

                    case State.running:
                        // Every batch is searched once per pass; afterwards the thread waits for
                        // the next timer tick.
                        foreach (object obj in _temperoryWorkspace)
                        {
                            // Each batch becomes a Condition with the command as Category and the
                            // items as Keys; Cast<string> throws InvalidCastException if an item
                            // is not a string.
                            _resultPool.AddRange(_engine.Do(new Condition() { Category = _cmdList[0] as string, Keys = (obj as HashSet<object>).ToList().Cast<string>().ToList() }));
                        }
                        _temperoryWorkspace.Clear();
                        _myThreadGo = false;
                        // The guard keeps an aborted state set by Stop during the pass from being
                        // turned back into wait.
                        if (_myThreadStat == State.running) { _myThreadStat = State.wait; }
                        break;
                }
                
            } while (_myThreadStat != State.aborted);

            _myThread.Abort();
        }
        #endregion
        #region INTERFACE IMPLEMENTATION: IInsert
        public int Interval
        {
            set { _timer.Interval = value; }
        }

        public virtual bool Start()
        {
            bool result = false;

            if (_timer.Enabled) { return result; }

            // A thread that has already run is joined and replaced, because a Thread cannot be
            // restarted; the join returns only once the old loop has ended.
            if (_myThread.ThreadState != ThreadState.Unstarted)
            {
                _myThread.Join();
                _myThread = new Thread(ThreadFunction);
            }
            _myThreadGo = false;
            _myThreadStat = State.wait;
            _temperoryWorkspace.Clear();

            _timer.Enabled = result = true;
            _myThread.Start();
            // Results from the previous run are discarded on each start.
            _resultPool.Clear(); // clean

            return result;
        }

        public virtual void Stop()
        {
            if (_timer.Enabled == false) { return; }

            _timer.Enabled = false;
            _myThreadStat = State.aborted;
        }

        public Records ResultPool
        {
            get { return _resultPool; }
        }

        /// <summary>
        /// Returns false and adds nothing when the command is already present.
        /// </summary>
        public virtual bool SetCommand(string command)
        {
            bool result = !_cmdList.Contains(command);
            if (result)
            {
                _cmdList.Add(command);
            }
            return result;
        }

        public virtual bool RevokeCommand(string command)
        {
            bool result = _cmdList.Contains(command);
            if (result)
            {
                _cmdList.Remove(command);
            }
            return result;
        }

        /// <summary>
        /// No duplicate check is made here; duplicates collapse only within a batch.
        /// </summary>
        public virtual bool AddScheduledItem(object item)
        {
            _itemList.Add(item);
            return true;
        }

        public virtual bool AddScheduledItems(IEnumerable<object> item)
        {
            _itemList.AddRange(item);
            return true;
        }

        public virtual bool RemoveScheduledItem(object item)
        {
            _itemList.Remove(item);
            return true;
        }

        /// <summary>
        /// Immediate searches are not handled; the method always returns false.
        /// </summary>
        public virtual bool DoImmediateItem(object item)
        {
            return false;
        }
        #endregion
    }
}
