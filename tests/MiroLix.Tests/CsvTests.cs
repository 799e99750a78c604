/*
 * Checks the CSV class two ways. Rows written to a temporary file and read back with candidate
 * separators and an encoding must come out unchanged, even with quotes, commas and a line break
 * inside a field. Split must spread the rows over its parts without losing or repeating any.
 */
using System.IO;
using System.Linq;
using MiroLix.IO;
using Xunit;

namespace MiroLix.Tests
{
    public class CsvTests
    {
        [Fact]
        public void RowsWrittenThroughReadBackTheSame()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The second and third rows hold a quoted comma and an embedded CR LF, so the
                // round trip holds only if the writer and reader keep field boundaries.
                var rows = new[] { new[] { "ASIN", "URL" }, new[] { "B01", "a,b \"c\"" }, new[] { "B02", "商品\r\n名" } };
                var csv = new CSV(2, 0, file, true);
                foreach (var row in rows)
                    csv.Add(row, null, false);

                var back = new CSV(file, new[] { "\t", "," }, "UTF-8");
                Assert.Equal(rows, back.ToArray());
                Assert.Equal(2, back.ColCount);
                Assert.Empty(new CSV(file + ".none", ",", "Shift_JIS"));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void SplitKeepsEveryRowOnce()
        {
            var csv = new CSV(1, 0, "", true);
            for (int i = 0; i < 5; i++)
                csv.Add(new[] { "A" + i });
            var parts = csv.Split(3);
            // Five rows in three parts give 2, 2 and 1, with the larger parts first.
            Assert.Equal(new[] { 2, 2, 1 }, parts.Select(p => p.RowCount));
            Assert.Equal(csv.Select(r => r[0]), parts.SelectMany(p => p).Select(r => r[0]));
        }
    }
}
