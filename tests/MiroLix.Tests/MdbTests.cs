/*
 * Checks that MDB.Create on a random temporary path reports success and leaves a file there. The
 * file is deleted afterwards, even when an assert fails.
 */
using System.IO;
using MiroLix.Search.Base;
using Xunit;

namespace MiroLix.Tests
{
    public class MdbTests
    {
        [Fact]
        public void CreateMakesTheDatabaseFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "mdb-test-" + Path.GetRandomFileName() + ".mdb");
            try
            {
                Assert.True(new MDB(path).Create());
                Assert.True(File.Exists(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
