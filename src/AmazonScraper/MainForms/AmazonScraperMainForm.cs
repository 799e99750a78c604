/*
 * Builds the main window: a search bar and a brand/category picker share one engine, fetched
 * products land in records and in a grid table, and buttons export those products to CSV, save
 * them to a database, or fill a Rank column. At load time, the licence check result is stored on
 * MailSmtpSettingForm.HaveLicense, and a notice URL from setting.ini, if set, starts
 * serverContact. LoadCategories fills the picker. Fetch asks the picker to fetch, and its
 * OnFetchCompleted event calls ShowRecords, which replaces records and rebuilds the grid.
 * ExportCsv and SaveToDatabase read records, so they see only the latest fetch. When auto-mail is
 * active, it is notified at the start and end of a fetch.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ext.calvovio;

using MiroLix.IO;
using MiroLix.Search;
using MiroLix.Search.Amazon;
using MiroLix.WinForm;
using MiroLix.WinForm.Mail;

#endregion

namespace AmazonScraper.MainForms
{
    /// <summary>
    /// メインフォーム
    /// </summary>
    public class AmazonScraperMainForm : Form
    {
        /// <summary>
        /// ライセンスファイルの鍵（配布時に作者が差し替える）
        /// </summary>
        internal const string LicenceKey = "LICENCE_KEY_PLACEHOLDER";

        /// <summary>
        /// 検索エンジン
        /// </summary>
        internal readonly Amazon engine = new Amazon(Nation.Japan);

        /// <summary>
        /// 売れ筋順位（初めて使うときに作る：pa.csv のキーを確かめるため）
        /// </summary>
        private ProductAdvertising _pa;

        /// <summary>
        /// 取得した商品
        /// </summary>
        internal readonly List<Record> records = new List<Record>();

        internal readonly SearchBar searchBar = new SearchBar { Dock = DockStyle.Top };
        internal readonly BrandCategory brandCategory = new BrandCategory { Dock = DockStyle.Top };
        internal readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        internal readonly SettingCsvFormat csvFormat = new SettingCsvFormat { Dock = DockStyle.Fill };
        internal readonly SettingDatabase database = new SettingDatabase { Dock = DockStyle.Fill };
        internal readonly AutoMailForm autoMail = new AutoMailForm { Dock = DockStyle.Fill };
        private readonly ServerContact serverContact = new ServerContact { Dock = DockStyle.Bottom };
        private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };

        public AmazonScraperMainForm()
        {
            Text = "AmazonScraper";
            Width = 900;
            Height = 780;

            // The search bar and the picker are given the same engine instance, so categories it
            // loads are the ones the picker fetches from.
            searchBar.Engine = engine;
            searchBar.AddMode(MiroLix.WinForm.SearchMode.Url);
            searchBar.OnSearchDidCompleted += (s, e) =>
            {
                // A completed search passes its categories in UserData; a null leaves the picker's
                // current data as it was.
                if (((SearchEventArgs)e).UserData != null) brandCategory.Data = (SiteCategories)((SearchEventArgs)e).UserData;
            };
            brandCategory.MySearch = engine;
            // ProgressBar.Value throws outside Minimum..Maximum (0 and 100 by default), so the
            // value is clamped first; for example, 120 shows as 100 and -5 as 0.
            brandCategory.OnProgressChanged += (s, p) => progress.Value = Math.Max(0, Math.Min(100, p));
            // Fetched products arrive through this event rather than from Fetch, and ShowRecords
            // moves to the UI thread if the event is raised elsewhere.
            brandCategory.OnFetchCompleted += (s, e) => ShowRecords(((SearchEventArgs)e).DataSet);

            AddButton("Load categories", (s, e) => LoadCategories());
            AddButton("Fetch", (s, e) => Fetch());
            AddButton("Sales rank", (s, e) => FillSalesRank());
            AddButton("Export CSV", (s, e) =>
            {
                using (var dialog = new SaveFileDialog { Filter = "CSV(*.csv)|*.csv", FileName = "amazon.csv" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) ExportCsv(dialog.FileName);
                }
            });
            AddButton("Save to DB", (s, e) => SaveToDatabase());
            // Shows the first 100 stored rows; a failed read gives null, which unbinds the grid.
            AddButton("Show DB", (s, e) => grid.DataSource = FetchDatabase(0));
            AddButton("Register", (s, e) =>
            {
                new RegistrationForm(LicenceKey).ShowDialog(this);
                // The check runs again without an owner, so no second registration dialog opens
                // after this one closes.
                MailSmtpSettingForm.HaveLicense = CheckLicence(null);
            });

            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Results", grid));
            tabs.TabPages.Add(Page("CSV", csvFormat));
            tabs.TabPages.Add(Page("Database", database));
            tabs.TabPages.Add(Page("Mail", autoMail));
            tabs.Deselected += (s, e) =>
            {
                // autoMail.Parent is the TabPage that Page built for it, so Confirm runs only when
                // the Mail tab loses focus.
                if (e.TabPage == autoMail.Parent) autoMail.Confirm();
            };

            // Docking lays out controls from the last added to the first, so serverContact takes
            // the very bottom, progress sits above it, searchBar is topmost, then brandCategory,
            // then buttons, and the Fill tabs, added first, get the space left over.
            Controls.Add(tabs);
            Controls.Add(buttons);
            Controls.Add(brandCategory);
            Controls.Add(searchBar);
            Controls.Add(progress);
            Controls.Add(serverContact);
        }

        /// <summary>
        /// 起動時にライセンスを確かめる（無ければ登録画面。閉じれば試用版で続ける）
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With this form as owner, the registration dialog can open at startup when no licence
            // is found.
            MailSmtpSettingForm.HaveLicense = CheckLicence(this);

            // Server contact starts only when the ServerContact/Url value in setting.ini is
            // non-empty.
            string notice = new Ini("./setting.ini")["ServerContact", "Url"];
            if (notice.Length > 0)
            {
                // A notice is shown only when its XML has a Message element with non-empty text,
                // and that text is the message shown.
                serverContact.ShouldShowMsgFunc = (SecureXml xml, out string message) =>
                {
                    var node = xml.SelectSingleNode("//Message");
                    message = node == null ? string.Empty : node.InnerText;
                    return message.Length > 0;
                };
                serverContact.Start(new Uri(notice), LicenceKey);
            }
        }

        /// <summary>
        /// ライセンスの有無（無ければ登録画面を開き、もう一度確かめる）
        /// </summary>
        internal static bool CheckLicence(IWin32Window owner)
        {
            var registration = new RegistrationForm(LicenceKey);
            try
            {
                // An exception from HaveLicense counts as no licence and falls through to the
                // dialog.
                if (registration.HaveLicense) return true;
            }
            catch
            {
            }
            // With a null owner no dialog is shown, so the second read only repeats the check.
            if (owner != null) registration.ShowDialog(owner);
            try
            {
                return registration.HaveLicense;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// カテゴリの一覧を読み込む
        /// </summary>
        internal Task LoadCategories()
        {
            // LoadCategory runs on a pool thread. The continuation runs on the caller's
            // synchronization context, so the picker is set on the UI thread; this needs a current
            // context, which the UI thread has. The continuation runs whether or not the load
            // succeeded.
            return Task.Run(() => engine.LoadCategory())
                .ContinueWith(t => brandCategory.Data = engine.MainCategories, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// 選択中のカテゴリの商品を取得する（カテゴリが無ければ何もしない。自動メールが有効なら開始と終了を知らせる）
        /// </summary>
        internal void Fetch()
        {
            // Without a fixed brand and category, nothing is fetched and no start mail is sent.
            if (!brandCategory.isFixed) return;
            if (autoMail.isActive)
            {
                autoMail.StartNotify("Fetch started: " + brandCategory.SelectedBrand + " / " + brandCategory.SelectedCategory);
            }
            // Results come back through OnFetchCompleted, which is wired in the constructor.
            brandCategory.FetchSelectedBrandCategory();
        }

        /// <summary>
        /// 取得した商品を一覧に出す
        /// </summary>
        internal void ShowRecords(List<Record> fetched)
        {
            // Invoke runs the same call on the UI thread and waits for it to finish before
            // returning.
            if (InvokeRequired)
            {
                Invoke(new Action(() => ShowRecords(fetched)));
                return;
            }
            records.Clear();
            records.AddRange(fetched);
            var table = new DataTable();
            // The columns are the engine's record columns plus a trailing Rank, which starts empty
            // and is filled by FillSalesRank; for example, columns [ASIN, Title] give a row of
            // [asin, title, ""].
            foreach (string column in engine.RecordColumn.Concat(new[] { "Rank" }))
            {
                table.Columns.Add(column);
            }
            foreach (Record record in records)
            {
                table.Rows.Add(Values(record, engine.RecordColumn).Concat(new[] { string.Empty }).ToArray<object>());
            }
            grid.DataSource = table;
            if (autoMail.isActive)
            {
                // The stop mail is sent for every completed fetch while auto-mail is active.
                autoMail.StopNotify("Fetch completed: " + records.Count + " products");
            }
        }

        /// <summary>
        /// 一覧の ASIN ごとに売れ筋順位を取得する（Program.MaxDegreeOfParallelism 並列）
        /// </summary>
        internal void FillSalesRank()
        {
            var table = grid.DataSource as DataTable;
            // Needs a DataTable with both ASIN and Rank columns, like the one ShowRecords builds;
            // otherwise nothing happens.
            if (table == null || !table.Columns.Contains("ASIN") || !table.Columns.Contains("Rank")) return;
            // Created on first use and kept for later calls.
            if (_pa == null) _pa = new ProductAdvertising();
            // The rows are copied into a list before the loop. Lookups then run concurrently, up
            // to Program.MaxDegreeOfParallelism at a time, with row writes serialized by locking
            // the table. The method returns only after all lookups finish.
            Parallel.ForEach(table.Rows.Cast<DataRow>().ToList(), new ParallelOptions { MaxDegreeOfParallelism = Program.MaxDegreeOfParallelism },
                row =>
                {
                    string rank = _pa.SalesRank(row["ASIN"] as string);
                    lock (table) row["Rank"] = rank;
                });
            // The grid is redrawn once, after every row has been written.
            grid.Refresh();
        }

        /// <summary>
        /// CSV 設定のテンプレートの列で書き出す
        /// </summary>
        internal void ExportCsv(string path)
        {
            // The header row is the current template's column names, followed by one row per
            // record, with missing values left blank.
            string[] columns = csvFormat.OutputColumns;
            // In write-through mode the file is truncated here and each Add appends its line at
            // once, so no flush is needed.
            var csv = new CSV(columns.Length, 0, path, true);
            csv.Add(columns);
            foreach (Record record in records)
            {
                csv.Add(Values(record, columns));
            }
        }

        /// <summary>
        /// amazon_products に保存する（無ければ作る）
        /// </summary>
        internal void SaveToDatabase()
        {
            // Each record is written as a row of every column in SettingCsvFormat.allColumns
            // order.
            if (!database.haveCorrectedsetting)
            {
                database.CreateDefaultTable();
            }
            foreach (Record record in records)
            {
                database.updateTableRecord(Values(record, SettingCsvFormat.allColumns));
            }
        }

        /// <summary>
        /// 商品の情報を列の順に並べる（無い列は空）
        /// </summary>
        private static string[] Values(Record record, IEnumerable<string> columns)
        {
            IDictionary<string, string> info;
            record.GetExtendedInfo(out info);
            // For example, info {ASIN: "X"} with columns [ASIN, Price] gives ["X", ""].
            return columns.Select(c => info.ContainsKey(c) ? info[c] : string.Empty).ToArray();
        }

        /// <summary>
        /// amazon_products を 100 行ずつ読む
        /// </summary>
        internal DataTable FetchDatabase(int offset)
        {
            DataTable table;
            // Reads up to 100 rows starting at offset, and returns null if the read fails.
            return database.fetchTableRecord(out table, null, offset, 100) ? table : null;
        }

        private void AddButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            // Buttons flow in the order AddButton is called.
            buttons.Controls.Add(button);
        }

        private static TabPage Page(string text, Control content)
        {
            var page = new TabPage(text);
            page.Controls.Add(content);
            return page;
        }
    }
}
