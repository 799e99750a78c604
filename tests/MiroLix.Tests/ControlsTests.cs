using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Amazon;
using MiroLix.WinForm;
using Xunit;
using Record = MiroLix.Search.Record;

namespace MiroLix.Tests
{
    /// <summary>
    /// SearchBar, BrandCategory/2/3 and Category with an Amazon engine on the site stand-in
    /// (handmade pages in Data/Controls, urls.txt), under Xvfb.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so every test sees the one-second
        /// robot-check wait and the UserAgent.Interval of 10.
        /// </summary>
        static ControlsTests()
        {
            HtmlDoc.RobotcheckerWaitTimeInterval = TimeSpan.FromSeconds(1);
            UserAgent.Interval = 10;
        }

        /// <summary>
        /// Each test takes its own server and disposes it at the end of its using block, which
        /// stops the listener; tests read its Missing list to find requests the pages lack.
        /// </summary>
        static Stubs.SiteServer Site() => Sites.Start("Controls");

        /// <summary>Pumps the message loop (BackgroundWorker and Invoke deliver through it) until done or 60 s.</summary>
        internal static bool Pump(Func<bool> done)
        {
            // The 60-second limit stops a control that never raises its event from hanging the
            // test: Pump then returns false, and the caller's Assert.True fails.
            var end = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < end)
            {
                // DoEvents delivers pending Windows Forms messages; the next line runs whatever
                // was posted to a PumpedContext, if one is current on this thread.
                Application.DoEvents();
                (SynchronizationContext.Current as PumpedContext)?.Run();
                // The short sleep keeps the loop from spinning at full speed while background work
                // runs.
                Thread.Sleep(20);
            }
            // Checking done once more after the loop lets a completion that arrived during the
            // last sleep, or just at the deadline, still count.
            return done();
        }

        /// <summary>
        /// BackgroundWorker reports through the context current when it starts. Mono's
        /// WindowsFormsSynchronizationContext posts to the thread that first made one (an earlier
        /// test's, perhaps), so the tests take, while it lives, a context whose posts Pump runs on
        /// this thread.
        /// </summary>
        internal sealed class PumpedContext : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Posts can come from worker threads while Run drains the queue on the test thread, so
            /// the queue is a concurrent one.
            /// </summary>
            readonly System.Collections.Concurrent.ConcurrentQueue<Action> _posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            /// <summary>
            /// Field initializers run before the constructor body, so this captures the context
            /// that was current before the constructor replaces it.
            /// </summary>
            readonly SynchronizationContext _previous = Current;

            public PumpedContext()
            {
                SetSynchronizationContext(this);
            }

            public void Dispose()
            {
                // Restores the earlier context, so later code on this thread does not post into a
                // queue that nothing drains any more.
                SetSynchronizationContext(_previous);
            }

            /// <summary>
            /// Only Post is overridden: a posted callback is queued rather than run, and it runs
            /// only when Pump calls Run on the test thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                _posted.Enqueue(() => d(state));
            }

            public void Run()
            {
                // Drains until the queue is empty, which includes any actions posted by the
                // actions it runs.
                Action action;
                while (_posted.TryDequeue(out action)) action();
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree by name; Single fails the test when the name is
            // absent or repeated, and the cast fails when the control is of another type.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Books (no subcategories) and Office &gt; Pens, as SearchBar hands them on.</summary>
        static SiteCategories Departments()
        {
            // Builds a two-department tree: Books with no L1 child, and Office with a single L1
            // child, Pens.
            var doc = new XmlDocument();
            var books = new SiteCategory(doc, "L0") { ["name"] = "Books", ["url"] = "http://www.amazon.com/s?rh=n2" };
            var office = new SiteCategory(doc, "L0") { ["name"] = "Office", ["url"] = "http://www.amazon.com/s?rh=n1" };
            office.AppendChild(new SiteCategory(doc, "L1") { ["name"] = "Pens", ["url"] = "http://www.amazon.com/s?rh=n11" });
            return new SiteCategories { books, office };
        }

        static SiteCategories Search(SearchBar bar, string text)
        {
            SiteCategories result = null;
            bool done = false;
            // The handler keeps what SearchBar put in UserData and raises the flag Pump waits on;
            // UserData that is not a SiteCategories leaves result null.
            bar.OnSearchDidCompleted += (s, e) => { result = ((SearchEventArgs)e).UserData as SiteCategories; done = true; };
            using (var form = new Form())
            {
                form.Controls.Add(bar);
                // Showing the form creates window handles for the bar and its child controls
                // before the search starts.
                form.Show();
                // The context is installed before the click, so a BackgroundWorker started by the
                // search captures it and its completion goes to the queue Pump drains.
                using (new PumpedContext())
                {
                    // Setting the text and clicking the button goes through the bar's own
                    // handlers, as a user's input would.
                    Find<TextBox>(bar, "txtKeywords").Text = text;
                    Find<Button>(bar, "btnSearch").PerformClick();
                    Assert.True(Pump(() => done));
                }
            }
            // Null when the completion carried no SiteCategories, which the URL-mode test relies
            // on for a foreign host.
            return result;
        }

        [Fact]
        public void SearchBarSplitsAKeywordSearchIntoDepartments()
        {
            using (var site = Site())
            {
                var departments = Search(new SearchBar(new AmazonUS()), "office pens");

                // The keyword search is expected to yield Books and Office in that order, with
                // Pens under Office only.
                Assert.Equal(new[] { "Books", "Office" }, departments.Select(c => c["name"]));
                Assert.Empty(departments[0].SubCategory);
                Assert.Equal("Pens", Assert.Single(departments[1].SubCategory)["name"]);
                Assert.Equal("http://www.amazon.com/s?rh=n11", departments[1].SubCategory[0]["url"]);
                // Missing holds "METHOD URL" entries; entries starting with CONNECT are tolerated,
                // so only a missing non-CONNECT request fails the test.
                Assert.DoesNotContain(site.Missing, m => !m.StartsWith("CONNECT"));
            }
        }

        [Fact]
        public void SearchBarUrlModeTakesOnlyTheEnginesHost()
        {
            using (var site = Site())
            {
                var bar = new SearchBar(new AmazonUS());
                bar.AddMode(SearchMode.Url);
                // Index 1 is selected after SearchMode.Url is added, so the text below is searched
                // in URL mode.
                Find<ComboBox>(bar, "cmbOption").SelectedIndex = 1;
                var departments = Search(bar, "http://www.amazon.com/s/ref=nb_sb_noss?field-keywords=office+pens");
                Assert.Equal(new[] { "Books", "Office" }, departments.Select(c => c["name"]));

                // A fresh bar for the second search keeps the first search's handler and result
                // out of it.
                bar = new SearchBar(new AmazonUS());
                bar.AddMode(SearchMode.Url);
                Find<ComboBox>(bar, "cmbOption").SelectedIndex = 1;
                // A URL on a host other than the engine's is expected to yield no departments, so
                // Search returns null.
                Assert.Null(Search(bar, "http://www.example.org/s?rh=n1"));
            }
        }

        [Fact]
        public void BrandCategoryFetchesTheSelectedCategory()
        {
            using (var site = Site())
            {
                var control = new BrandCategory { MySearch = new AmazonUS(), Data = Departments() };
                var urls = new List<string>();
                control.OnSelectedChanged += (s, e) => urls.Add(e.Url);
                List<Record> records = null;
                control.OnFetchCompleted += (s, e) => records = ((SearchEventArgs)e).DataSet as List<Record>;

                // Setting Data selects Books first and leaves isFixed false; choosing Office then
                // selects its only subcategory, Pens, and isFixed turns true.
                Assert.Equal("Books", control.SelectedBrand);
                Assert.False(control.isFixed);
                Find<ComboBox>(control, "Brand").SelectedItem = "Office";
                Assert.Equal("Pens", control.SelectedCategory);
                Assert.True(control.isFixed);
                // The handler was attached only after Data was set, so the one URL recorded comes
                // from choosing Office, which selects Pens.
                Assert.Equal(new[] { "http://www.amazon.com/s?rh=n11" }, urls);

                // The fetch completes in the background; Pump waits for OnFetchCompleted, and the
                // names are sorted descending so the check does not depend on the order of the
                // results.
                control.FetchSelectedBrandCategory();
                Assert.True(Pump(() => records != null));
                Assert.Equal(new[] { "Red Pen", "Blue Pen" }, records.Select(r => r.Name).OrderByDescending(n => n));
            }
        }

        /// <summary>Runs body in a new folder as the current directory, then deletes the folder.</summary>
        static void InFolder(Action<string> body)
        {
            // A GUID-named folder under the temp path keeps test runs from sharing CSV output.
            string dir = Path.Combine(Path.GetTempPath(), "controls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir;
                body(dir);
            }
            finally
            {
                // The working directory is restored before the folder is deleted, so later tests
                // do not run in a removed directory.
                Environment.CurrentDirectory = cwd;
                // The recursive delete also removes the CSV files the body wrote.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BrandCategory2FetchAllWritesACsvPerBrandWithProgressOverAllBrands()
        {
            InFolder(dir =>
            {
                using (var site = Site())
                {
                    // A second brand with a category: progress counts the categories of all brands.
                    var data = Departments();
                    // The new brand and its child are created in the owner document of the other
                    // nodes.
                    var stationery = new SiteCategory(data[1].OwnerDocument, "L0") { ["name"] = "Stationery", ["url"] = "http://www.amazon.com/s?rh=n3" };
                    stationery.AppendChild(new SiteCategory(data[1].OwnerDocument, "L1") { ["name"] = "Pens", ["url"] = "http://www.amazon.com/s?rh=n11" });
                    data.Add(stationery);
                    var control = new BrandCategory2 { MySearch = new AmazonUS(), Data = data };
                    var progress = new List<int>();
                    control.OnProgressChanged += (s, p) => progress.Add(p);
                    string error = null;
                    control.OnFetchAllCompleted += (s, e) => error = ((SearchEventArgs)e).ErrMsg;
                    using (new PumpedContext())
                    {
                        control.FetchAll();
                        Assert.True(Pump(() => error != null));
                        // An empty ErrMsg marks a run that ended without an error; null is only
                        // the value Pump waits past.
                        Assert.Equal("", error);
                        // There are two categories in all, Pens under Office and Pens under
                        // Stationery, while Books has none, so the expected progress is 0 at the
                        // start, 50 after the first category and 100 after the second.
                        Assert.Equal(new[] { 0, 50, 100 }, progress);

                        // A brand whose name can't be a file name: the fetch ends with its error.
                        error = null;
                        stationery["name"] = "Pens/Ink";
                        // Data is assigned again after the rename, and the brand is then selected
                        // by its new name before FetchBranch runs.
                        control.Data = data;
                        Find<ComboBox>(control, "Brand").SelectedItem = "Pens/Ink";
                        control.FetchBranch();
                        Assert.True(Pump(() => error != null));
                        Assert.NotEqual("", error);
                    }
                }

                // Books has no subcategories: its file holds the header only.
                Assert.Equal(new[] { "Department,ASIN,URL" }, File.ReadAllLines(Path.Combine(dir, "Books.csv")));
                // Each product row is expected to end with its ASIN and URL after the department
                // column; the department value itself is not checked.
                string[] office = File.ReadAllLines(Path.Combine(dir, "Office.csv"));
                Assert.Equal("Department,ASIN,URL", office[0]);
                Assert.Contains(office, l => l.Contains(",B000000001,http://www.amazon.com/Red-Pen/dp/B000000001"));
                Assert.Contains(office, l => l.Contains(",B000000002,http://www.amazon.com/Blue-Pen/dp/B000000002"));
            });
        }

        [Fact]
        public void BrandCategoryFetchAllWritesARowPerProduct()
        {
            InFolder(dir =>
            {
                using (var site = Site())
                {
                    var control = new BrandCategory { MySearch = new AmazonUS(), Data = Departments() };
                    bool done = false;
                    control.OnFetchAllCompleted += (s, e) => done = true;
                    using (new PumpedContext())
                    {
                        control.FetchAll();
                        Assert.True(Pump(() => done));
                    }
                }
                // BrandCategory writes a different layout from BrandCategory2: the Office file is
                // expected to have exactly three lines, with a row that starts with Red Pen's URL
                // and holds its name as a column.
                string[] office = File.ReadAllLines(Path.Combine(dir, "Office.csv"));
                Assert.Equal(3, office.Length);
                Assert.Contains(office, l => l.StartsWith("http://www.amazon.com/Red-Pen/dp/B000000001") && l.Contains(",Red Pen,"));
            });
        }

        [Fact]
        public void BrandCategory3AppendsTheSecondTreesPathAndFetches()
        {
            using (var site = Site())
            {
                var doc = new XmlDocument();
                var office = new SiteCategory(doc, "L0") { ["name"] = "Office" };
                // The second tree gives Office a Cheap child whose path is appended to the URL
                // selected in the first tree; its url and count are empty.
                office.AppendChild(new SiteCategory(doc, "L1") { ["name"] = "Cheap", ["url"] = "", ["count"] = "", ["path"] = "&low-price=1" });

                // Categories is set before Data, so the second tree is in place when Data selects
                // a brand.
                var control = new BrandCategory3 { MySearch = new AmazonUS(), Categories = new[] { office } };
                var urls = new List<string>();
                control.OnSelectedChanged += (s, e) => urls.Add(e.Url);
                List<Record> records = null;
                control.OnFetchCompleted += (s, e) => records = ((SearchEventArgs)e).DataSet as List<Record>;

                // Data holds only the Office department, so Office and its single subcategory,
                // Pens, are selected at once.
                control.Data = Departments().Where(c => c["name"] == "Office").ToArray();

                Assert.Equal("Office", control.SelectedBrand);
                Assert.Equal("Pens", control.SelectedCategory);
                Assert.Equal(new[] { "Cheap" }, Find<ComboBox>(control, "Category1").Items.Cast<string>());
                Assert.Equal(new[] { "http://www.amazon.com/s?rh=n11&low-price=1" }, urls);
                // No fetch call is made: setting Data is expected to start the fetch, which yields
                // two records.
                Assert.True(Pump(() => records != null));
                Assert.Equal(2, records.Count);

                // The second tree's brand has no subcategories: the URL goes on without a path.
                var bare = new BrandCategory3 { MySearch = new AmazonUS(), Categories = new[] { new SiteCategory(doc, "L0") { ["name"] = "Office" } } };
                // The list is cleared so that only the bare control's selection is checked.
                urls.Clear();
                bare.OnSelectedChanged += (s, e) => urls.Add(e.Url);
                bool fetched = false;
                bare.OnFetchCompleted += (s, e) => fetched = true;
                bare.Data = Departments().Where(c => c["name"] == "Office").ToArray();
                Assert.Equal(new[] { "http://www.amazon.com/s?rh=n11" }, urls);
                // The fetch still runs for the URL that has no path appended.
                Assert.True(Pump(() => fetched));
            }
        }

        [Fact]
        public void CategoryListsTheBrands()
        {
            // Category is used without an engine or a site: it only lists the brands.
            var control = new Category();
            var changes = new List<BrandCategoryChangedEventArg>();
            control.OnSelectedChanged += (s, e) => changes.Add(e);

            control.Data = Departments();

            Assert.Equal(new[] { "Books", "Office" }, Find<ComboBox>(control, "Body").Items.Cast<string>());
            Assert.Equal("Books", control.SelectedBrand);
            Assert.True(control.isFixed);
            // Setting Data raises exactly one change, and that change is marked as a brand change.
            Assert.True(Assert.Single(changes).BrandChanged);
        }
    }
}
