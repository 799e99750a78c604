/*
 * Queues five 200 ms tasks that add 1 to 5 and checks that ThreadsPoolEx.Wait blocks until all of
 * them have run, giving a sum of 15.
 */
using System.Threading;
using MiroLix.Threading;
using Xunit;

namespace MiroLix.Tests
{
    public class ThreadsPoolExTests
    {
        [Fact]
        public void WaitReturnsAfterAllQueuedWorkHasRun()
        {
            int sum = 0;
            for (int i = 1; i <= 5; i++)
                ThreadsPoolEx.EnqueTask(o => { Thread.Sleep(200); Interlocked.Add(ref sum, (int)o); }, i);
            ThreadsPoolEx.Wait();
            Assert.Equal(15, sum);
        }
    }
}
