/*
 * Runs Tasks with a bounded number in flight. Enqueue prunes finished tasks, sleeps in 10-second
 * steps while the list is full, then adds and starts the task. Wait polls in 10-second steps until
 * none remain active. Both hold the instance lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MiroLix {
  namespace Threading {
    public class ThreadsPool {
      private List<Task> _tasks = new List<Task>();
      public ThreadsPool(int capacity = 10) {
        _tasks = new List<Task>(capacity);
      }

      public int Enqueue(Task task) {
        lock (this) {
          UpdateTasksStatus();

          // Capacity comes from the constructor and never grows, because Count is kept from
          // exceeding it.
          while (_tasks.Count == _tasks.Capacity) {
            Thread.Sleep(new TimeSpan(0, 0, 10));
            UpdateTasksStatus();
          }

          _tasks.Add(task);

          task.Start();
        }
        return 0;
      }

      public void Wait() {
        lock (this) {
          while (_tasks.Count > 0) {
            UpdateTasksStatus();
            Thread.Sleep(new TimeSpan(0, 0, 10));
          }
        }
      }
      private void UpdateTasksStatus() {
        int i = 0;

        while (i < _tasks.Count) {
          var task = _tasks[i];
          // Only Running and WaitingToRun count as active. The index advances only when nothing is
          // removed, since Remove shifts later items down.
          if (task.Status != TaskStatus.Running && task.Status != TaskStatus.WaitingToRun) {
            _tasks.Remove(task);
          } else {
            i++;
          }
        }

      }
    }
  }
}
