/*
 * Shows a brand list and a category list built from the SiteCategories given to Data, and runs
 * searches through the ISearch given to MySearch. Picking a brand refills the categories, and
 * picking a category raises OnSelectedChanged with that category's URL. FetchSelectedBrandCategory
 * runs one asynchronous search for the chosen category, collecting products in _list and reporting
 * progress until the search reports 100. FetchAll and FetchBranch instead run a background worker
 * that searches every category of each brand in parallel and writes the products to one CSV file
 * per brand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Velnefen.Search
{
    public partial class BrandCategory : UserControl
    {
        /// <summary>
        /// Signature of OnProgressChanged, which passes a whole percentage from either the
        /// single-category search or the background fetch.
        /// </summary>
        public delegate void ProgressChangedEventHandler(object sender, int percentage);
        public delegate void SelectedChangedEventHandler(object sender, BrandCategoryChangedEventArg e);

        #region "プロパティ"
        ISearch _search;
        /// <summary>
        /// Must be set before any fetch method runs, since both the single-category search and the
        /// background fetch call through this instance.
        /// </summary>
        public ISearch MySearch
        {
            set
            {
                _search = value;
            }
        }
        /// <summary>
        /// Products gathered by the single-category search, with no two sharing the same Name.
        /// </summary>
        List<Record> _list = new List<Record>();
        #endregion "プロパティ"

        #region "デリゲート"
        private delegate void SetDelegate();
        #endregion "デリゲート"

        //カテゴリー検索完了イベントに対するイベントハンドラー
        public event EventHandler OnFetchCompleted;

        //カテゴリー検索完了イベントを呼び出すメソッド
        protected void FetchCompleted(List<Record> data)
        {
            if (OnFetchCompleted != null)
            {
                // Handlers are typed as EventHandler, so they must cast the EventArgs back to
                // SearchEventArgs to reach the records.
                OnFetchCompleted(this, new SearchEventArgs() { DataSet = data });
            }
        }

        //全カテゴリー検索完了イベントに対するイベントハンドラー
        public event EventHandler OnFetchAllCompleted;

        //全カテゴリー検索完了イベントを呼び出すメソッド
        protected void FetchAllCompleted(List<Record> data, string errMsg)
        {
            if (OnFetchAllCompleted != null)
            {
                OnFetchAllCompleted(this, new SearchEventArgs() { DataSet = data, ErrMsg = errMsg });
            }
        }

        //選択済ブランド・カテゴリー変更交完了イベントに対するイベントハンドラー
        public event SelectedChangedEventHandler OnSelectedChanged;

        //選択済ブランド・カテゴリー変更交完了イベントを呼び出すメソッド
        protected void SelectedChanged(BrandCategoryChangedEventArg e)
        {
            if (OnSelectedChanged != null)
            {
                OnSelectedChanged(this, e);
            }
        }

        //進捗率変更イベントに対するイベントハンドラー
        public event ProgressChangedEventHandler OnProgressChanged;

        //進捗率変更イベントを呼び出すメソッド
        protected void ProgressChanged(int percentage)
        {
            if (OnProgressChanged != null)
            {
                OnProgressChanged(this, percentage);
            }
        }

        #region "プロパティ"
        /// <summary>
        /// Brand entries shown in Brand: each brand's position in Brand matches its index here, and
        /// the selected brand's SubCategory lines up with the Category items in the same way.
        /// </summary>
        private SiteCategories data = new SiteCategories();
        #endregion "プロパティ"

        /* ***** コンストラクター、デストラクター ***** */
        public BrandCategory()
        {
            InitializeComponent();
        }
        /* *** プロパティ *** */
        public bool isFixed
        {
            get
            {
                // True only when both lists have a selection and both the brand entry and its
                // subcategory at those positions are non-null.
                if (Brand.SelectedIndex != -1 && Category.SelectedIndex != -1 && data[Brand.SelectedIndex] != null && data[Brand.SelectedIndex].SubCategory[Category.SelectedIndex] != null )
                {
                    return true;
                }
                return false;
            }
        }

        public string SelectedBrand
        {
            get
            {
                return (string)Brand.SelectedItem;
            }
        }

        public string SelectedCategory
        {
            get
            {
                return (string)Category.SelectedItem;
            }
        }

        public SiteCategories Data
        {
            set {
                data = value;
                // Replacing the data rebuilds both lists straight away.
                Reload();
            }
        }
        #region "メソッド"
        /// <summary>
        /// Adds each brand's "name" in order. Selecting the first brand raises
        /// Brand_SelectedIndexChanged, which fills the categories and, through
        /// Category_SelectedIndexChanged, raises OnSelectedChanged for the first category. With no
        /// brands, both lists stay empty.
        /// </summary>
        private void Reload()
        {
            Brand.Items.Clear();
            Category.Items.Clear();
            foreach (SiteCategory pair in data)
            {
                Brand.Items.Add( pair["name"]);
            }
            if( Brand.Items.Count > 0 )
            {
                Brand.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Refills Category with the names of the chosen brand's subcategories and selects the
        /// first one; a brand with no subcategories leaves Category empty. DropDownWidth gets the
        /// character count of the longest name, e.g. names of 3 and 7 characters give 7.
        /// </summary>
        private void Brand_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteCategory pair = data[Brand.SelectedIndex];
            Category.Items.Clear();
            if(pair != null && pair.SubCategory.Count > 0 )
            {
                int length = 0;
                foreach (SiteCategory category in pair.SubCategory)
                {
                    Category.Items.Add(category["name"]);
                    length = length > category["name"].Length ? length : category["name"].Length;
                }

                Category.SelectedIndex = 0;
                Category.DropDownWidth = length;

            }
        }

        /// <summary>
        /// Raised for every category selection, including the automatic first pick after a brand
        /// change, with BrandChanged set to false.
        /// </summary>
        private void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedChanged(new BrandCategoryChangedEventArg() { BrandChanged = false ,Url = data[Brand.SelectedIndex].SubCategory[Category.SelectedIndex]["url"]});
        }

        /// <summary>
        /// Subscribes to the search's progress and status before starting it; the progress handler
        /// removes itself once progress reaches 100. The product list is cleared only when DoAsync
        /// returns true, so a refused start keeps the previous results.
        /// </summary>
        public void FetchSelectedBrandCategory()
        {
            SiteCategory pair = data[Brand.SelectedIndex];
            _search.OnProgressChanged += new EventHandler(search_OnProgressChanged);
            _search.Status.PropertyChanged += new PropertyChangedEventHandler(Status_PropertyChanged);
            if( _search.DoAsync( new Condition(){Category=pair.SubCategory[Category.SelectedIndex]["url"]} ) )
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// A new product is kept only if no kept product has the same Name. When Count holds a
        /// total, progress is the share of kept products, e.g. 30 kept of 120 gives 25; when Count
        /// is 0, the search's own Progress is passed on. Progress of 100 detaches both handlers and
        /// hands the list to OnFetchCompleted.
        /// </summary>
        void search_OnProgressChanged(object sender, EventArgs e)
        {
            ISearch search = (ISearch)sender;
            SearchEventArgs ev = (SearchEventArgs)e;
            if (ev.Product != null) {
                if (_list.Where(rec => rec.Name.Equals(ev.Product.Name)).Count() == 0) {
                    _list.Add(ev.Product);
                }
            }
            if (ev.Count != 0)
            {
                ProgressChanged((int)(100.0 * (double)(_list.Count) / (double)ev.Count));
            }
            else
            {
                ProgressChanged((int)ev.Progress);
            }
            if ((int)ev.Progress == 100)
            {
                ProgressChanged((int)100);
                search.OnProgressChanged -= search_OnProgressChanged;
                this._search.Status.PropertyChanged -= Status_PropertyChanged;
                FetchCompleted(_list);
            }
        }

        void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SearchStatus target = (SearchStatus)sender;
            switch (target.Value)
            {
                case SearchStatus.State.Request:
                    break;
                case SearchStatus.State.Progress:
                    break;
                case SearchStatus.State.Error:
                    break;
                case SearchStatus.State.Complete:
                    break;

                  }
        }

        /// <summary>
        /// Runs the worker over every brand; RunWorkerAsync throws InvalidOperationException while
        /// the worker is busy, so only one fetch, this or FetchBranch, can run at a time.
        /// </summary>
        public void FetchAll()
        {
            WorkerFetchAll.RunWorkerAsync(data);
        }

        /// <summary>
        /// Runs the same worker over the selected brand alone, wrapped in a one-item list.
        /// </summary>
        public void FetchBranch()
        {
            List<SiteCategory> work = new List<SiteCategory>();
            work.Add(data[Brand.SelectedIndex]);
            WorkerFetchAll.RunWorkerAsync(work);

        }
        #region "イベントハンドラー"
        /// <summary>
        /// Runs on the worker thread, so it calls ISearch synchronously and reports progress
        /// through the worker instead of raising events directly.
        /// </summary>
        private void WorkerFetchAll_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            List<SiteCategory> stack = e.Argument as List<SiteCategory>;
            int max;
            max = 0;
            // max is the subcategory total across all brands in the argument, used as the
            // denominator for progress.
            foreach (SiteCategory pair in stack)
            {
                max += pair.SubCategory.Count;
            }
            worker.ReportProgress(0);
            
            foreach (SiteCategory pair in stack)
            {
                // One CSV per brand, named after its "name"; rows from all of that brand's
                // subcategories are added to it concurrently.
                Velnefen.IO.CSV _csv = new Velnefen.IO.CSV(10, 0, pair["name"] + ".csv", true);
                _csv.Add(new string[] { 
                        "商品ＵＲＬ",
					"商品カテゴリ",
					"商品名",
					"商品名　日本語",
					"商品イメージ画像１",
					"商品イメージ画像２",
					"商品イメージ画像３",
					"商品説明文",
					"商品説明文　日本語",
					"商品価格"
                        });
                int index = 0;
                // Up to eight subcategories of a brand are searched at once; Math.Max keeps the
                // limit at least 1 when the brand has none, since a limit of 0 is rejected.
                Parallel.ForEach(pair.SubCategory,
                    new ParallelOptions {MaxDegreeOfParallelism = Math.Max(1, Math.Min(pair.SubCategory.Count,8)) },
                     category =>
                { 
                    List<string> url = new List<string>();

                    // A subcategory with children is searched through each child's URL; otherwise
                    // its own URL is searched.
                    if (category.SubCategory.Count > 0)
                    {
                        url.AddRange(category.SubCategory.Select(item => item["url"]).ToArray());
                    }
                    else
                    {
                        url.Add(category["url"]);
                    }

                    Parallel.ForEach(url,
                        new ParallelOptions { MaxDegreeOfParallelism = Math.Min(pair.SubCategory.Count, 8) },
                        _url =>
                        {
                            List<Record> rec = _search.Do(new Condition() { Category = _url });
                            Trace.WriteLine(string.Format("{0}[{1}]:{2}個 URL:[{3}]", pair["name"], category["name"], rec.Count, _url));
                            if (rec.Count > 0)
                            {
                                Parallel.ForEach(rec, new ParallelOptions { MaxDegreeOfParallelism = rec.Count },
                                    _rec =>
                                    {
                                        // Records lacking both a description and images are filled
                                        // in by GetProductDetails before they are written.
                                        if (_rec.Description.Length == 0 && _rec.ImageLinks.Count == 0)
                                        {
                                            _search.GetProductDetails(ref _rec);
                                        }
                                        // One row a product, in the header's order; the Japanese
                                        // columns stay empty.
                                        _csv.Add(new string[] {
                                            _rec.Uri, _rec.Category, _rec.Name, "",
                                            _rec.ImageLinks.ElementAtOrDefault(0), _rec.ImageLinks.ElementAtOrDefault(1), _rec.ImageLinks.ElementAtOrDefault(2),
                                            _rec.Description, "", _rec.Price
                                        });
                                    } );
                            }
                            // Written out after each URL's records are added, using the shift_jis
                            // encoding.
                            _csv.flush("shift_jis");

                        });
                    // index counts finished subcategories of this brand and is updated atomically
                    // because they finish on different threads; e.g. with one brand of 4
                    // subcategories, the second to finish reports 50.
                    Interlocked.Increment(ref index);
                    worker.ReportProgress((int)(100.0 * (double)index / (double)max));
                });
                
                
            }
            
        }

        /// <summary>
        /// When the worker was started from the UI thread, BackgroundWorker raises this on that
        /// thread, so OnProgressChanged listeners can update controls.
        /// </summary>
        private void WorkerFetchAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged(e.ProgressPercentage);
        }

        private void WorkerFetchAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The all-categories event always passes an empty list; results go to the CSV files,
            // not to listeners. A failed fetch carries the error's message in ErrMsg.
            FetchAllCompleted(new List<Record>(), e.Error != null ? e.Error.Message : "");
        }
        #endregion "イベントハンドラー"

        #endregion "メソッド"
    }
}
