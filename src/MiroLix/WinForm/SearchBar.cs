/*
 * Runs a search on a background worker against an ISearch engine and reports start, progress and
 * completion through three events. The combo box lists search modes in the same order as _options,
 * so the selected index carried in the Job picks the mode on the worker thread. Progress callbacks
 * from the engine add deltas to a running total. The completion handler passes the result to
 * subscribers as SiteCategories. The control is disabled from start to completion, and Engine must
 * be set before a search, either through the constructor or the property.
 */
namespace MiroLix.WinForm
{
    using MiroLix.Jobs;
    using MiroLix.Search;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class SearchBar : UserControl
    {
        /// <summary>
        /// Kept index-aligned with cmbOption's items. Keywords stays at index 0 and is selected by
        /// default, because AddMode only appends.
        /// </summary>
        private List<SearchMode> _options = new List<SearchMode> { SearchMode.Keywords };
        private IContainer components;
        private GroupBox grpSearch;
        private ComboBox cmbOption;
        private Button btnSearch;
        private TextBox txtKeywords;
        private BackgroundWorker myWorker;
        private ISearch _engine;
        /// <summary>
        /// Running total written on the worker thread and read on the UI thread in ProgressChanged.
        /// It is reset to 0 at the start of each search.
        /// </summary>
        private double percentage;

        /// <summary>
        /// Private backing events; the public On... accessors below add and remove handlers on
        /// them.
        /// </summary>
        private event EventHandler SearchDidCompletedEvent;

        private event EventHandler SearchProgressChangedEvent;

        private event EventHandler SearchWillStartEvent;

        public SearchBar()
        {
            this.InitializeComponent();
            foreach (SearchMode mode in this._options)
            {
                this.cmbOption.Items.Add(mode.ToString());
            }
            this.cmbOption.SelectedIndex = 0;
        }

        public SearchBar(ISearch search)
        {
            this.InitializeComponent();
            this.Engine = search;
            foreach (SearchMode mode in this._options)
            {
                this.cmbOption.Items.Add(mode.ToString());
            }
            this.cmbOption.SelectedIndex = 0;
        }

        /// <summary>
        /// Appends to both lists in one step so their indices stay paired. Adding the same mode
        /// twice lists it twice.
        /// </summary>
        public void AddMode(SearchMode mode)
        {
            this._options.Add(mode);
            this.cmbOption.Items.Add(mode.ToString());
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Whitespace-only input does nothing. Disabling the control keeps the button from
            // starting a second run while the worker is busy, which RunWorkerAsync would reject.
            if (this.txtKeywords.Text.Trim().Length != 0)
            {
                this.SearchWillStart();
                base.Enabled = false;
                this.myWorker.RunWorkerAsync(new MiroLix.Jobs.Job { 
                    Type = this.cmbOption.SelectedIndex,
                    Argument = this.txtKeywords.Text.Trim()
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpSearch = new GroupBox();
            this.cmbOption = new ComboBox();
            this.btnSearch = new Button();
            this.txtKeywords = new TextBox();
            this.myWorker = new BackgroundWorker();
            this.grpSearch.SuspendLayout();
            base.SuspendLayout();
            this.grpSearch.Controls.Add(this.cmbOption);
            this.grpSearch.Controls.Add(this.btnSearch);
            this.grpSearch.Controls.Add(this.txtKeywords);
            this.grpSearch.Dock = DockStyle.Fill;
            this.grpSearch.Location = new System.Drawing.Point(0, 0);
            this.grpSearch.Name = "grpSearch";
            this.grpSearch.Size = new System.Drawing.Size(0x1db, 0x3f);
            this.grpSearch.TabIndex = 5;
            this.grpSearch.TabStop = false;
            this.grpSearch.Text = "Search";
            this.cmbOption.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
            this.cmbOption.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbOption.FormattingEnabled = true;
            this.cmbOption.Location = new System.Drawing.Point(4, 0x15);
            this.cmbOption.Name = "cmbOption";
            this.cmbOption.Size = new System.Drawing.Size(0x79, 20);
            this.cmbOption.TabIndex = 2;
            this.btnSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSearch.Location = new System.Drawing.Point(0x18a, 20);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnSearch.TabIndex = 1;
            this.btnSearch.Text = "Search";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            this.txtKeywords.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
            this.txtKeywords.Location = new System.Drawing.Point(0x83, 0x16);
            this.txtKeywords.Name = "txtKeywords";
            this.txtKeywords.Size = new System.Drawing.Size(0x101, 0x13);
            this.txtKeywords.TabIndex = 0;
            this.myWorker.WorkerReportsProgress = true;
            this.myWorker.DoWork += new DoWorkEventHandler(this.myWorker_DoWork);
            this.myWorker.ProgressChanged += new ProgressChangedEventHandler(this.myWorker_ProgressChanged);
            this.myWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.myWorker_RunWorkerCompleted);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.grpSearch);
            base.Name = "SearchBar";
            base.Size = new System.Drawing.Size(0x1db, 0x3f);
            this.grpSearch.ResumeLayout(false);
            this.grpSearch.PerformLayout();
            base.ResumeLayout(false);
        }

        private void myWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.percentage = 0.0;
            MiroLix.Jobs.Job argument = e.Argument as MiroLix.Jobs.Job;
            // Type holds the combo index from click time and is mapped back to a mode through
            // _options.
            switch (this._options[argument.Type])
            {
                case SearchMode.MerchantId:
                    // Each progress callback adds its delta and clamps at 100. For example, deltas
                    // 40, 40 and 30 give 40, 80 and then 100 instead of 110.
                    e.Result = this._engine.Division(new Provider { Name = argument.Argument as string }, delegate (double delta) {
                        this.percentage += delta;
                        if (this.percentage > 100.0)
                        {
                            this.percentage = 100.0;
                        }
                        this.myWorker.ReportProgress((int) this.percentage);
                    });
                    break;

                case SearchMode.Url:
                    // A URL whose host differs from the engine's Host leaves Result null, so
                    // completion reports null. An unparsable string throws, and the exception
                    // reaches the completion handler as e.Error.
                    if (new Uri(argument.Argument as string).Host.Equals(this._engine.Host))
                    {
                        e.Result = this._engine.Division(argument.Argument as string, delegate (double delta) {
                            this.percentage += delta;
                            if (this.percentage > 100.0)
                            {
                                this.percentage = 100.0;
                            }
                            this.myWorker.ReportProgress((int) this.percentage);
                        });
                    }
                    break;

                // No search runs, so the completion handler gets a null result.
                case SearchMode.Seller:
                    break;

                case SearchMode.Keywords:
                default:
                    // Keywords, and any mode not matched above, search through the engine's URL
                    // for the typed text.
                    e.Result = this._engine.Division(this._engine.GetSearchingUrl(argument.Argument as string), delegate (double delta) {
                        this.percentage += delta;
                        if (this.percentage > 100.0)
                        {
                            this.percentage = 100.0;
                        }
                        this.myWorker.ReportProgress((int) this.percentage);
                    });
                    break;
            }
        }

        private void myWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reads the field rather than e.ProgressPercentage, so subscribers get the clamped
            // double value.
            this.SearchProgressChanged(this.percentage);
        }

        private void myWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            base.Enabled = true;
            // On error, or when the result isn't a SiteCategories, subscribers receive null in
            // UserData.
            this.SearchDidCompleted((e.Error == null) ? (e.Result as MiroLix.Search.SiteCategories) : null);
        }

        protected void SearchDidCompleted(IEnumerable<SiteCategory> division)
        {
            if (this.SearchDidCompletedEvent != null)
            {
                SearchEventArgs e = new SearchEventArgs {
                    UserData = division
                };
                this.SearchDidCompletedEvent(this, e);
            }
        }

        protected void SearchProgressChanged(double percentage)
        {
            if (this.SearchProgressChangedEvent != null)
            {
                SearchEventArgs e = new SearchEventArgs {
                    Progress = percentage
                };
                this.SearchProgressChangedEvent(this, e);
            }
        }

        protected void SearchWillStart()
        {
            if (this.SearchWillStartEvent != null)
            {
                this.SearchWillStartEvent(this, new SearchEventArgs());
            }
        }

        public ISearch Engine
        {
            set
            {
                this._engine = value;
            }
        }

        public event EventHandler OnSearchDidCompleted
        {
            add
            {
                this.SearchDidCompletedEvent += value;
            }
            remove
            {
                this.SearchDidCompletedEvent -= value;
            }
        }

        public event EventHandler OnSearchProgressChanged
        {
            add
            {
                this.SearchProgressChangedEvent += value;
            }
            remove
            {
                this.SearchProgressChangedEvent -= value;
            }
        }

        public event EventHandler OnSearchWillStart
        {
            add
            {
                this.SearchWillStartEvent += value;
            }
            remove
            {
                this.SearchWillStartEvent -= value;
            }
        }
    }
}
