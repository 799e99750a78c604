/*
 * Queues callbacks on the .NET thread pool and counts outstanding work in JoinCount. Wait sleeps
 * in 100 ms steps until the count reaches zero, always sleeping at least once.
 */
using System.Threading;

namespace MiroLix {
  namespace Threading {
    internal class ThreadsPoolExObject {
      public ThreadsPoolEx.callback callback { get; set; }
      public object obj { get; set; }
    }
    public static class ThreadsPoolEx {
      public delegate void callback(object o);
      private static int JoinCount;

      public static void EnqueTask(callback callback, object user_object = null) {
        // The count is raised before queuing, so Wait cannot see zero before the worker starts.
        Interlocked.Increment(ref JoinCount);
        ThreadPool.QueueUserWorkItem(new WaitCallback(proc), new ThreadsPoolExObject() {
          callback = callback,
          obj = user_object
        });
      }

      private static void proc(object stateInfo) {
        ThreadsPoolExObject obj = stateInfo as ThreadsPoolExObject;

        obj.callback(obj.obj);

        // The count is lowered only after the callback returns.
        join();
      }
      private static void join() {
        Interlocked.Decrement(ref JoinCount);
      }

      public static void Wait() {
        do {
          Thread.Sleep(100);
        } while (JoinCount > 0);
      }
    }

  }
}
