using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MiroLix.Net;
using MiroLix.Search.Amazon;
using Xunit;

namespace MiroLix.Tests
{
    public class ProductAdvTests
    {
        const string Key = "AKIDTEST", Secret = "test-secret", Tag = "tag-22";

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches child controls at every depth and takes the first match; a missing name
            // throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Posts to the form's own thread. Mono's WindowsFormsSynchronizationContext posts to the
        /// thread that first made one, which may be an earlier test's (the program has one UI thread).
        /// </summary>
        sealed class FormContext : SynchronizationContext
        {
            readonly Form _form;

            public FormContext(Form form)
            {
                _form = form;
                // Reading Handle creates the window handle, which BeginInvoke and Invoke need
                // before they can be used.
                IntPtr handle = _form.Handle;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post queues the callback on the form's thread without waiting; Send below blocks
                // until it has run.
                _form.BeginInvoke(d, state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _form.Invoke(d, state);
            }
        }

        [Fact]
        public void AddAnAccountThenExtractThreeAsinsToCsv()
        {
            // The screen works with files relative to the current directory, so a fresh directory
            // keeps accounts.bin and the CSVs apart from other runs. The finally block restores
            // the old directory and deletes this one.
            string dir = Path.Combine(Path.GetTempPath(), "ProductAdvTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            var items = Path.Combine(Sites.Folder("PaApi"), "items.txt");
            using (var server = Sites.Start(new Stubs.PaApiServer(items, Key, Secret)))
            using (var host = new Form())
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                System.IO.File.WriteAllLines("input.csv", new[] { "B000000001", "B000000002", "B000000003" });
                string output = Path.Combine(dir, "output.csv");
                var previous = SynchronizationContext.Current;
                try
                {
                    // The screen posts through the context it keeps (m_sync), and BackgroundWorker through
                    // the one current when it starts: both must reach this thread's message loop.
                    var context = new FormContext(host);
                    var adv = new ProductAdv { Dock = DockStyle.Fill, Enable2Export = true };
                    // Replaces the context the screen keeps, so its posts go to this host's loop.
                    typeof(ProductAdv).GetField("m_sync", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(adv, context);
                    host.Controls.Add(adv);
                    // The dialog is read from the screen so the timer can tell it apart from
                    // message boxes.
                    var dialog = (AddPaApiForm)typeof(ProductAdv).GetField("_addPaApiForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adv);
                    string refused = null, done = null, stopped = null;
                    var seen = new List<string>();
                    // Unhandled UI-thread exceptions are collected in seen and shown in the
                    // failure message of the Notice assertion.
                    ThreadExceptionEventHandler onError = (s, e) => seen.Add(e.Exception.ToString());
                    Application.ThreadException += onError;
                    // -1 marks that the count was never read.
                    int accounts = -1;
                    // The run takes a few seconds; this only bounds a broken one.
                    DateTime until = DateTime.Now.AddSeconds(120);

                    // Plays the user: fills the dialog (a wrong secret first, then the right one) and
                    // closes the message boxes; the "Notice" box after the extract ends the run.
                    timer.Tick += (s, e) =>
                    {
                        // Closing the host ends Application.Run. It closes either at the deadline
                        // or once Notice was seen and only the host is open.
                        if (DateTime.Now > until || (done != null && Application.OpenForms.Count == 1)) host.Close();
                        // A copy, because closing forms changes OpenForms while it is being
                        // enumerated.
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (f == dialog && f.Visible)
                            {
                                Find<TextBox>(dialog, "txtAccountId").Text = Tag;
                                Find<TextBox>(dialog, "txtAccessKeyId").Text = Key;
                                Find<TextBox>(dialog, "txtSecretAccessKey").Text = refused == null ? "wrong" : Secret;
                                Find<Button>(dialog, "btnOk").PerformClick();
                                // Recorded once, right after the refused OK: the dialog stays
                                // open, GotValidId is false and the status shows the refusal.
                                if (refused == null) refused = dialog.Visible + " " + dialog.GotValidId + " " + Find<Label>(dialog, "lblStatus").Text;
                            }
                            else if (f != host && f != dialog && f.Visible)
                            {
                                // Other windows are message boxes; their titles, such as "Warn",
                                // go into seen.
                                seen.Add(f.Text);
                                f.Close();
                                if (f.Text == "Notice") done = f.Text;
                            }
                        }
                    };
                    // BeginInvoke runs the script only after Shown returns, with the message loop
                    // already running.
                    host.Shown += (s, e) => host.BeginInvoke((Action)(() =>
                    {
                        timer.Start();
                        Find<Label>(adv, "lblInputFile").Text = Path.Combine(dir, "input.csv");
                        Find<Label>(adv, "lblOutputFile").Text = output;
                        typeof(ProductAdv).GetMethod("enableExtractButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adv, null);
                        // Set before clicking, so the BackgroundWorker the click starts captures
                        // this context.
                        SynchronizationContext.SetSynchronizationContext(context);
                        // Extract with no account yet: the run fails, is reported as stopped and
                        // gives the buttons back.
                        Find<Button>(adv, "btnExtract").PerformClick();
                        while (Find<Button>(adv, "btnExtract").Text != "Extract" && DateTime.Now < until) Application.DoEvents();
                        // Expected "Extract Warn": the restored button text followed by the one
                        // box title seen.
                        stopped = Find<Button>(adv, "btnExtract").Text + " " + string.Join(",", seen);
                        Find<Button>(adv, "btnAdd").PerformClick();
                        // Expected to be 1, so the click returns only after the timer has filled
                        // the dialog twice and the account was added.
                        accounts = Find<ListView>(adv, "listAmazonAccount").Items.Count;
                        Find<Button>(adv, "btnExtract").PerformClick();
                    }));
                    Application.Run(host);
                    Application.ThreadException -= onError;

                    Assert.Equal("Extract Warn", stopped);
                    Assert.Equal("True False The Product Advertising API refused this account.", refused);
                    Assert.Equal(1, accounts);
                    // More than 4 bytes shows the account was written to accounts.bin.
                    Assert.True(new FileInfo(Path.Combine(dir, "accounts.bin")).Length > 4);
                    Assert.True(done == "Notice", string.Join("; ", seen));
                    // The screen writes its output in Shift_JIS.
                    var rows = System.IO.File.ReadAllLines(output, Encoding.GetEncoding("Shift_JIS"));
                    Assert.StartsWith("Inputted Code,ASIN,Title,LowestNewPrice(Japan)", rows[0]);
                    // Rows are sorted, and only the first is compared whole. The others are cut at
                    // the first comma from index 22, where the title starts: for example,
                    // "B000000002,B000000002,Blue Shoe,..." becomes "B000000002,B000000002,Blue
                    // Shoe,".
                    Assert.Equal(new[]
                    {
                        "B000000001,B000000001,Red Shoe,1999.00(JPY),,12,1999.00(USD),,12,1999.00(GBP),,12,1999.00(EUR),,12," +
                        "http://www.amazon.co.jp/dp/B000000001,http://www.amazon.com/dp/B000000001,http://www.amazon.co.uk/dp/B000000001,http://www.amazon.de/dp/B000000001",
                        "B000000002,B000000002,Blue Shoe,",
                        "B000000003,B000000003,Green Hat,",
                    }, rows.Skip(1).OrderBy(r => r).Select((r, i) => i == 0 ? r : r.Substring(0, r.IndexOf(',', 22) + 1)));
                }
                finally
                {
                    // Runs even on failure, so later tests get back their context and working
                    // directory.
                    SynchronizationContext.SetSynchronizationContext(previous);
                    Directory.SetCurrentDirectory(cwd);
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
