using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AmazonScraper.MainForms;
using MiroLix.Net;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// The program's main form on the site stand-in (stubs/SitePages, the pages run.sh serves) and MariaDB.
    /// </summary>
    public class MainFormTests
    {
        static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void LoadsCategoriesFetchesExportsAndSaves()
        {
            using (var site = new Stubs.SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SitePages")).Start())
            {
                WebRequest.DefaultWebProxy = site.Proxy;
                HtmlDoc.RetryCntMax = 0;
                var form = new AmazonScraperMainForm();

                var load = form.LoadCategories();
                Pump(() => load.IsCompleted);
                Assert.True(load.IsCompleted);
                Assert.Equal("Office Products", form.brandCategory.SelectedBrand);
                Assert.Equal("Pens", form.brandCategory.SelectedCategory);

                form.Fetch();
                Pump(() => form.grid.DataSource != null);
                var grid = (System.Data.DataTable)form.grid.DataSource;
                Assert.Equal(new[] { "B000000001", "B000000002" }, grid.Rows.Cast<System.Data.DataRow>().Select(r => r["ASIN"]).OrderBy(a => a));

                string csv = Path.GetTempFileName();
                form.ExportCsv(csv);
                string[] lines = File.ReadAllLines(csv);
                Assert.Equal(string.Join(",", form.csvFormat.OutputColumns), lines[0]);
                Assert.Equal(3, lines.Length);
                Assert.Contains("B000000002", lines.Skip(1).Select(l => l.Split(',')[0]));

                DbTests.Sql("DROP TABLE IF EXISTS `amazon_products`");
                DbTests.Connect(form.database, DbTests.Port, DbTests.Database);
                form.SaveToDatabase();
                Assert.Equal(2, form.FetchDatabase(0).Rows.Count);
                Assert.DoesNotContain(site.Missing, u => !u.StartsWith("CONNECT"));
            }
        }
    }
}
