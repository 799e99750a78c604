using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AmazonScraper.MainForms;
using MiroLix.Net;
using MiroLix.WinForm.Mail;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// The program's main form on the site and PA-API stand-ins as run.sh starts them (stubs/SitePages), and MariaDB.
    /// </summary>
    public class MainFormTests
    {
        static Stubs.SiteServer Start()
        {
            string pages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SitePages");
            return Sites.Start(new Stubs.PaApiServer(Path.Combine(pages, "paapi.txt"), PaApiTests.Key, PaApiTests.Secret, 0, pages));
        }

        /// <summary>
        /// Shows the form as Program does and, until disposed, closes each dialog that opens over it: the
        /// licence dialog (so the trial goes on) and the notices for unlicensed users.
        /// </summary>
        static IDisposable Show(Form form)
        {
            // A Windows Forms timer ticks on the UI thread, so its handler can close forms owned
            // by that thread.
            var timer = new Timer { Interval = 200 };
            // ToList copies OpenForms first, since closing a form changes the collection while it
            // is being enumerated.
            timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
            timer.Start();
            form.Show();
            // Returning the timer lets the using block dispose it, which stops the ticks when the
            // test ends.
            return timer;
        }

        static void Search(AmazonScraperMainForm form, int mode, string text)
        {
            bool done = false;
            // The handler is attached before the click, so a search that completes at once still
            // sets done.
            form.searchBar.OnSearchDidCompleted += (s, e) => done = true;
            // In these tests mode 0 is used with a keyword and mode 1 with a URL.
            ControlsTests.Find<ComboBox>(form.searchBar, "cmbOption").SelectedIndex = mode;
            ControlsTests.Find<TextBox>(form.searchBar, "txtKeywords").Text = text;
            ControlsTests.Find<Button>(form.searchBar, "btnSearch").PerformClick();
            // Pump returns whether the condition became true, so a search that never completes
            // fails the test.
            Assert.True(ControlsTests.Pump(() => done));
        }

        [Fact]
        public void LoadsCategoriesFetchesExportsAndSaves()
        {
            using (var site = Start())
            using (new ControlsTests.PumpedContext())
            using (var form = new AmazonScraperMainForm())
            using (Show(form))
            {
                // At the start size the CSV tab shows the template list.
                ((TabControl)form.csvFormat.Parent.Parent).SelectedIndex = 1;
                // Lets layout run after the tab switch before the list height is measured.
                Application.DoEvents();
                Assert.True(ControlsTests.Find<ListView>(form.csvFormat, "templateListView").Height >= 60);
                ((TabControl)form.csvFormat.Parent.Parent).SelectedIndex = 0;

                var load = form.LoadCategories();
                // Pump's result is not asserted here; IsCompleted is checked on the next line
                // instead.
                ControlsTests.Pump(() => load.IsCompleted);
                Assert.True(load.IsCompleted);
                Assert.Equal("Office Products", form.brandCategory.SelectedBrand);
                Assert.Equal("Pens", form.brandCategory.SelectedCategory);

                form.Fetch();
                // The grid gets its DataSource only when the background fetch finishes.
                ControlsTests.Pump(() => form.grid.DataSource != null);
                var grid = (DataTable)form.grid.DataSource;
                Assert.Equal(new[] { "B000000001", "B000000002" }, grid.Rows.Cast<DataRow>().Select(r => r["ASIN"]).OrderBy(a => a));

                string csv = Path.GetTempFileName();
                form.ExportCsv(csv);
                string[] lines = File.ReadAllLines(csv);
                Assert.Equal(string.Join(",", form.csvFormat.OutputColumns), lines[0]);
                // Three lines are the header plus one row per product.
                Assert.Equal(3, lines.Length);
                Assert.Contains("B000000002", lines.Skip(1).Select(l => l.Split(',')[0]));

                // Dropping the table first makes the saved row count exactly 2, whatever earlier
                // runs left.
                DbTests.Sql("DROP TABLE IF EXISTS `amazon_products`");
                DbTests.Connect(form.database, DbTests.Port, DbTests.Database);
                form.SaveToDatabase();
                // FetchDatabase(0) reloads the rows just saved, replacing the fetched table in the
                // grid.
                form.grid.DataSource = form.FetchDatabase(0);
                Assert.Equal(2, ((DataTable)form.grid.DataSource).Rows.Count);
                // "Sales rank" on the database's rows (no Rank column) does nothing.
                form.FillSalesRank();
                Assert.DoesNotContain(site.Missing, u => !u.StartsWith("CONNECT"));
            }
        }

        [Fact]
        public void SearchesAKeywordFetchesAndFillsSalesRanks()
        {
            File.WriteAllLines("pa.csv", new[] { PaApiTests.Tag + "," + PaApiTests.Key + "," + PaApiTests.Secret });
            try
            {
                using (var site = Start())
                using (new ControlsTests.PumpedContext())
                using (var form = new AmazonScraperMainForm())
                using (Show(form))
                {
                    var departments = ControlsTests.Find<ComboBox>(form.brandCategory, "Brand");
                    Search(form, 0, "pen");
                    // The combo named "Brand" holds the departments the keyword search found.
                    Assert.Equal(new[] { "Books", "Office Products" }, departments.Items.Cast<string>());

                    // Books has no categories: Fetch starts nothing.
                    Assert.Equal("Books", form.brandCategory.SelectedBrand);
                    form.Fetch();
                    // Nothing was fetched, so the grid keeps no DataSource.
                    Assert.Null(form.grid.DataSource);

                    // A URL on another host finds nothing and leaves the departments as they are.
                    Search(form, 1, "http://www.example.net/s?k=tea");
                    Assert.Equal(new[] { "Books", "Office Products" }, departments.Items.Cast<string>());

                    departments.SelectedItem = "Office Products";
                    form.Fetch();
                    ControlsTests.Pump(() => form.grid.DataSource != null);
                    form.FillSalesRank();
                    Assert.Equal(new[] { "B000000001 1234", "B000000002 5678" },
                        ((DataTable)form.grid.DataSource).Rows.Cast<DataRow>().Select(r => r["ASIN"] + " " + r["Rank"]).OrderBy(r => r));
                    Assert.DoesNotContain(site.Missing, u => !u.StartsWith("CONNECT"));
                }
            }
            finally
            {
                File.Delete("pa.csv");
            }
        }

        [Fact]
        public void LeavingTheMailTabKeepsItsChoices()
        {
            using (var form = new AmazonScraperMainForm())
            using (Show(form))
            {
                var tabs = (TabControl)form.csvFormat.Parent.Parent;
                // Index 3 is the mail tab. Leaving it for tab 0 is what stores its choices, which
                // a new AutoMailForm then reads back.
                tabs.SelectedIndex = 3;
                ControlsTests.Find<ComboBox>(form.autoMail, "cmbInterval").SelectedIndex = 2;
                tabs.SelectedIndex = 0;
                try
                {
                    using (var next = new AutoMailForm())
                    {
                        Assert.Equal(2, ControlsTests.Find<ComboBox>(next, "cmbInterval").SelectedIndex);
                    }
                }
                finally
                {
                    // Switching to the tab and back again stores index 0, so the choice does not
                    // carry into later runs.
                    tabs.SelectedIndex = 3;
                    ControlsTests.Find<ComboBox>(form.autoMail, "cmbInterval").SelectedIndex = 0;
                    tabs.SelectedIndex = 0;
                }
            }
        }
    }
}
