/*
 * Drives a brand and category picker with an optional third list, and runs product searches
 * through the assigned ISearch. Assigning Data fills Brand. A brand change fills Category2 from
 * that brand's subcategories and Category1 from the matching Categories entry. The resulting
 * selection starts an asynchronous search whose progress callbacks collect unique records into
 * _list and end in OnFetchCompleted. FetchAll and FetchBranch instead walk every subcategory on a
 * BackgroundWorker, fetching pages in parallel and reporting through OnProgressChanged until
 * OnFetchAllCompleted. MySearch must be set before any selection or fetch, since every search goes
 * through _search.
 */
namespace MiroLix.Search
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System.Threading;
	using System.Threading.Tasks;
    using System.Diagnostics;

    public partial class BrandCategory3 : UserControl
	{
        /// <summary>
        /// Must be assigned through MySearch before a category is selected or a fetch starts,
        /// because those paths call it directly.
        /// </summary>
        private ISearch _search;

		/// <summary>
		/// Brand entries in the same order as the Brand list, so Brand.SelectedIndex indexes this
		/// list and each entry's SubCategory is indexed by Category2.SelectedIndex.
		/// </summary>
		private List<SiteCategory> data = new List<SiteCategory>();
        /// <summary>
        /// Separate tree behind Category1; its entries are matched to the selected brand by their
        /// "name" value, not by position.
        /// </summary>
        private List<SiteCategory> data1 = new List<SiteCategory>();

		#region "Event"

		// 取得完了日含むイベント定義
		public event EventHandler OnFetchCompleted
		{
			add { FetchCompletedEvent += value; }
			remove { FetchCompletedEvent -= value; }
		}

		// 取得完了を通知するイベントの定義
		protected void FetchCompleted(List<Record> data)
		{
			// Wraps the records in SearchEventArgs.DataSet and does nothing when no handler is
			// attached.
			if (FetchCompletedEvent != null)
			{
				SearchEventArgs ev = new SearchEventArgs { DataSet = data };
				FetchCompletedEvent(this, ev);
			}
		}
		private event EventHandler FetchCompletedEvent;

		// 取得完了日含むイベント定義
		public event EventHandler OnFetchAllCompleted
		{
			add { FetchAllCompletedEvent += value; }
			remove { FetchAllCompletedEvent -= value; }
		}

		// 取得完了を通知するイベントの定義
		protected void FetchAllCompleted(List<Record> data, string errMsg)
		{
			if (FetchAllCompletedEvent != null)
			{
				// Like FetchCompleted, but also passes ErrMsg, which is empty when the fetch
				// succeeded.
				SearchEventArgs ev = new SearchEventArgs { DataSet = data, ErrMsg = errMsg };
				FetchAllCompletedEvent(this, ev);
			}
		}
		private event EventHandler FetchAllCompletedEvent;

		// 選択項目変更を通知するイベント
		public delegate void SelectedChangedEventHandler(object sender, BrandCategoryChangedEventArg e);

		protected void SelectedChanged(BrandCategoryChangedEventArg e)
		{
			if (OnSelectedChanged != null)
			{
				OnSelectedChanged(this, e);
			}
		}
		public event SelectedChangedEventHandler OnSelectedChanged;

		// Progress通知
		public delegate void ProgressChangedEventHandler(object sender, int percentage);
		public event ProgressChangedEventHandler OnProgressChanged;

		protected void ProgressChanged(int percentage)
		{
			if (OnProgressChanged != null)
			{
				OnProgressChanged(this, percentage);
			}
		}

		#endregion

		public BrandCategory3()
		{
			InitializeComponent();
		}


        public ISearch MySearch
        {
            set
            {
                _search = value;
            }
        }

		/// <summary>
		/// 選択状態の判定
		/// </summary>
		public bool isFixed
		{
			get
			{
				// The checks run left to right, so data is never indexed with -1; only Category2
				// is checked, so an empty Category1 still counts as fixed.
				if (Brand.SelectedIndex != -1
					&& Category2.SelectedIndex != -1
					&& data[Brand.SelectedIndex] != null
					&& data[Brand.SelectedIndex].SubCategory[Category2.SelectedIndex] != null)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 選択中ブランド
		/// </summary>
		public string SelectedBrand
		{
			get { return (string)Brand.SelectedItem; }
		}

		/// <summary>
		/// 選択中カテゴリ
		/// </summary>
		public string SelectedCategory
		{
			get { return (string)Category2.SelectedItem; }
		}

		/// <summary>
		/// カテゴリ情報
		/// </summary>
		public SiteCategory[] Data
		{
			set
			{
				// Copies the array into a new list, then rebuilds Brand, which selects the first
				// brand and so refills both category lists.
				data = value.ToList();
				Reload();
			}
		}
		
		public SiteCategory[] Categories
		{
			set
			{
				data1 = value.ToList();
				Category1.Items.Clear();
				// Category1 is filled only when exactly one data1 entry has the selected brand's
				// name; none or several leave it empty.
				if ((data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).ToArray().Count() == 1)
				{
					foreach (SiteCategory item in (data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).ToArray()[0].SubCategory)
					{
						Category1.Items.Add(item["name"]);
					}
				}
				// Selecting the first item raises Category_SelectedIndexChanged, so assigning
				// Categories while Category2 has a selection starts a new search with the
				// Category1 path.
				if (Category1.Items.Count > 0) Category1.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// 再表示処理
		/// </summary>
		private void Reload()
		{
			this.Brand.Items.Clear();
			this.Category2.Items.Clear();
			if (data != null)
			{
				foreach (SiteCategory category in data)
				{
					this.Brand.Items.Add(category["name"]);
				}
			}
			// Setting index 0 raises Brand_SelectedIndexChanged, which fills the category lists;
			// with no brands they stay empty.
			if (Brand.Items.Count > 0) Brand.SelectedIndex = 0;
		}

		/// <summary>
		/// ブランド変更時の処理
		/// </summary>
		private void Brand_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Brand.SelectedIndex maps straight into data because Reload adds names in data's
			// order.
			SiteCategory branch = data[Brand.SelectedIndex];
			Category2.Items.Clear();
			if (branch != null && branch.SubCategory.Count > 0)
			{
				int max = 0;
				foreach (var pair in branch.SubCategory)
				{
					Category2.Items.Add(pair["name"]);
					// Keeps the widest name in pixels so the drop-down shows each name in full,
					// e.g. names measuring 150 and 210 on a 169-wide box give 210.
					max = Math.Max(max, TextRenderer.MeasureText(pair["name"], Category2.Font).Width);
				}
				Category2.DropDownWidth = Math.Max(max, Category2.Width);
			}

			if (data1 != null)
			{
				Category1.Items.Clear();
				if ((data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).ToArray().Count() == 1)
				{
					foreach (SiteCategory item in (data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).ToArray()[0].SubCategory)
					{
						Category1.Items.Add(item["name"]);
					}
				}
			}
			// Category1 is selected first: Category2 was just cleared, so
			// FetchSelectedBrandCategory returns false and no search starts; selecting Category2
			// next starts one search that already includes the Category1 path.
			if (Category1.Items.Count > 0) Category1.SelectedIndex = 0;
			if (Category2.Items.Count > 0) Category2.SelectedIndex = 0;
		}

		/// <summary>
		/// カテゴリ変更時の処理
		/// </summary>
		private void Category_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Handles both Category1 and Category2; listeners hear of the new URL only if a search
			// actually started.
			if (FetchSelectedBrandCategory())
			{
				// The URL is the Category2 entry's "url" followed by the Category1 path, the same
				// string given to the search.
				BrandCategoryChangedEventArg ev = new BrandCategoryChangedEventArg
				{
					BrandChanged = false,
					Url = data[Brand.SelectedIndex].SubCategory[Category2.SelectedIndex]["url"] + this.getCategory1Path()
				};
				SelectedChanged(ev);
			}
		}

		private string getCategory1Path()
		{
			string path = string.Empty;
			// Returns empty when the brand is missing or duplicated in data1, or when Category1's
			// selected name (none, for a brand without subcategories) is not among its
			// subcategories.
			if (data1 != null && (data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).ToArray().Count() == 1)
			{
				// Takes item[3] of the first subcategory whose name equals Category1's selection;
				// ?? turns no match into an empty string.
				path = (data1.Where(d1 => d1["name"].Equals((string)Brand.SelectedItem))).First().SubCategory.
				Where(item => item["name"].Equals((string)Category1.SelectedItem)).Select(item => item[3]).FirstOrDefault() ?? string.Empty;
			}
			return path;
		}

		/// <summary>
		/// 選択したブランドのカテゴリ取得、成功したらtrue
		/// </summary>
		public bool FetchSelectedBrandCategory()
		{
			SiteCategory branch = data[Brand.SelectedIndex];
			// Returns false without touching _search when Category2 has no selection.
			if (Category2.SelectedIndex < 0) return false;
			// Handlers are attached before DoAsync; they are detached again when DoAsync returns
			// false, or in search_OnProgressChanged once progress reaches 100.
			_search.OnProgressChanged += new EventHandler(search_OnProgressChanged);
			_search.Status.PropertyChanged += new PropertyChangedEventHandler(Status_PropertyChanged);
			bool ret = _search.DoAsync(
				new Condition
				{ Category = branch.SubCategory[Category2.SelectedIndex]["url"] + this.getCategory1Path() }
			);
			if (ret)
            {
                // Cleared only for a search that started; the list handed to an earlier
                // OnFetchCompleted is this same instance and is emptied too.
                _list.Clear();
                return ret;
            }
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            _search.OnProgressChanged -= new EventHandler(search_OnProgressChanged);
			_search.Status.PropertyChanged -= new PropertyChangedEventHandler(Status_PropertyChanged);
			return ret;
		}

        /// <summary>
        /// Records gathered for the current search, unique by Name.
        /// </summary>
        private List<Record> _list = new List<Record>();

		private void search_OnProgressChanged(object sender, EventArgs e)
		{
			ISearch search = (ISearch)sender;
			SearchEventArgs ev = (SearchEventArgs)e;
            // A product whose Name is already in _list is skipped, so repeated reports count once.
            if (ev.Product != null && _list.Where(rec => rec.Name.Equals(ev.Product.Name)).Count() == 0)
            {
                _list.Add(ev.Product);
            }
			// With a known total, progress is unique records over that total, e.g. 30 of 120 gives
			// 25; otherwise the search's own Progress is passed through.
			if (ev.Count != 0)
			{
				ProgressChanged((int)((100.0 * _list.Count) / ev.Count));
			}
			else
			{
				ProgressChanged((int)ev.Progress);
			}
            // At 100 the handlers detach before OnFetchCompleted is raised, so the next search
            // does not start with duplicate subscriptions.
            if ((int)ev.Progress == 100)
            {
                ProgressChanged(100);
                search.OnProgressChanged -= new EventHandler(search_OnProgressChanged);
                _search.Status.PropertyChanged -= new PropertyChangedEventHandler(Status_PropertyChanged);
                FetchCompleted(_list);
            }
		}

		private void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            object hoge = ((SearchStatus)sender).Value;
		}

        #region "FetchAll"

		public void FetchAll()
		{
			// BackgroundWorker throws if this or FetchBranch is called while a fetch is still
			// running.
			WorkerFetchAll.RunWorkerAsync(data);
		}

		public void FetchBranch()
		{
			List<SiteCategory> ary = new List<SiteCategory>();
			// Wraps the selected brand in a one-item list so DoWork handles it the same way as
			// FetchAll.
			ary.Add(data[Brand.SelectedIndex]);
            WorkerFetchAll.RunWorkerAsync(ary);
		}

        private void WorkerFetchAll_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            List<SiteCategory> branches = e.Argument as List<SiteCategory>;
            // max is the total subcategory count across all brands, e.g. brands with 3 and 5
            // subcategories give 8, so each finished subcategory adds 12.5%.
            int max = 0;
            for (int i = 0; i < branches.Count; i++)
            {
                max = max + branches[i].SubCategory.Count;
            }
            // ReportProgress works only because InitializeComponent sets WorkerReportsProgress.
            worker.ReportProgress(0);
            int j = 0; // どこまで行ったのか
            foreach (SiteCategory pair in branches)
            {
                // Up to 8 subcategories of one brand run at once; Math.Max(1, …) keeps the limit
                // valid for a brand with no subcategories, since ParallelOptions rejects 0.
                System.Threading.Tasks.Parallel.ForEach(
                    pair.SubCategory,
                    new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Math.Min(pair.SubCategory.Count, 8)) },
                    (category, loopState) =>
                    {
                        List<string> pages = new List<string>();
                        // A subcategory with children is fetched through each child's url; one
                        // without children uses its own url.
                        if (category.SubCategory.Count > 0)
                        {
                            pages.AddRange((category.SubCategory
                                .Select(item => item["url"]).ToArray()));
                        }
                        else
                        {
                            pages.Add(category["url"]);
                        }
                        System.Threading.Tasks.Parallel.ForEach(
                               pages,
                               new ParallelOptions { MaxDegreeOfParallelism = Math.Min(pair.SubCategory.Count, 8) },
                            (page_url) =>
                            {
                                // Do runs synchronously on a pool thread and can be called from
                                // several threads at once.
                                List<Record> recs = _search.Do(new Condition { Category = page_url });
                                System.Diagnostics.Trace.WriteLine(string.Format("{0}[{1}]:{2}個 URL:[{3}]", pair["name"], category["name"], recs.Count, page_url));

                                // The guard also keeps MaxDegreeOfParallelism from being 0, which
                                // ParallelOptions rejects.
                                if (recs.Count > 0)
                                {
                                    System.Threading.Tasks.Parallel.ForEach(
                                        recs,
                                        new ParallelOptions { MaxDegreeOfParallelism = recs.Count },
                                        (rec) =>
                                        {

                                            // Only records with neither a description nor image
                                            // links get a separate details request.
                                            if (rec.Description.Length == 0 && rec.ImageLinks.Count == 0)
                                            {
                                                _search.GetProductDetails(ref rec);
                                            }
                                        }
                                        );
                                }
                            }
                        );
                        // j is shared by concurrent subcategory bodies, hence Interlocked; e.g. 3
                        // of 8 finished gives 37.
                        Interlocked.Increment(ref j);
                        worker.ReportProgress((int)((100.0 * j) / max));
                    }
                );
            }
        }

        private void WorkerFetchAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Forwards the worker's percentage to OnProgressChanged listeners.
            this.ProgressChanged(e.ProgressPercentage);
        }

        private void WorkerFetchAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Bulk records are not collected, so completion always carries an empty list; a failed
            // fetch carries the error's message in ErrMsg.
            this.FetchAllCompleted(new List<Record>(), e.Error != null ? e.Error.Message : "");
        }

        #endregion

	}
}
