/*
 * A Windows Forms control pairs a brand combo box with a category combo box. Both are filled from
 * a SiteCategories tree set through Data, and the chosen category's URL is reported through
 * OnSelectedChanged. FetchSelectedBrandCategory runs one asynchronous search for the selected
 * category through the ISearch given in MySearch. It gathers products in _list from that search's
 * progress events and raises OnFetchCompleted when progress reaches 100. FetchAll and FetchBranch
 * instead hand brands to a BackgroundWorker that searches every subcategory in parallel and writes
 * one CSV file per brand, reporting through OnProgressChanged and ending with OnFetchAllCompleted.
 * MySearch must be set before any fetch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using MiroLix.IO;

namespace MiroLix.Search
{
	public class BrandCategory : UserControl
	{
		/// <summary>
		/// Row i of Brand matches data[i], and row j of Category matches data[i].SubCategory[j];
		/// every handler maps SelectedIndex back to a node through this.
		/// </summary>
		SiteCategories data = new SiteCategories();
		/// <summary>
		/// Products gathered by the single-category fetch; this same instance is handed to
		/// OnFetchCompleted and emptied by the next successful start.
		/// </summary>
		List<Record> _list = new List<Record>();
		ISearch _search;

		private IContainer components = null;
		private ComboBox Category;
		private ComboBox Brand;
		private BackgroundWorker WorkerFetchAll;

		#region プロパティ
		public ISearch MySearch
		{
			set { _search = value; }
		}

		/// <summary>
		/// True only when both boxes have a selection and both the brand node and its selected
		/// subcategory are non-null.
		/// </summary>
		public bool isFixed
		{
			get
			{
				if ((Brand.SelectedIndex != -1) &&
					(Category.SelectedIndex != -1) &&
					(data[Brand.SelectedIndex] != null) &&
					(data[Brand.SelectedIndex].SubCategory[Category.SelectedIndex] != null))
					return true;
				return false;
			}
		}

		public string SelectedBrand
		{
			get { return (string)Brand.SelectedItem; }
		}
		public string SelectedCategory
		{
			get { return (string)Category.SelectedItem; }
		}

		public SiteCategories Data
		{
			set
			{
				data = value;
				Reload();
			}
		}
		#endregion

		public BrandCategory()
		{
			InitializeComponent();
		}

		#region 再描画オペレーション
		/// <summary>
		/// Selecting index 0 fills Category through Brand_SelectedIndexChanged, which selects its
		/// first row in turn, so OnSelectedChanged fires for the first category; an empty tree
		/// leaves both lists empty.
		/// </summary>
		private void Reload()
		{
			Brand.Items.Clear();
			Category.Items.Clear();
			foreach (SiteCategory category in data)
			{
				Brand.Items.Add(category["name"]);
			}
			if (Brand.Items.Count > 0)
				Brand.SelectedIndex = 0;
		}
		#endregion

		#region UIイベント
		private void Brand_SelectedIndexChanged(object sender, EventArgs e)
		{
			SiteCategory brand = data[Brand.SelectedIndex];
			Category.Items.Clear();
			if ((brand != null) && (brand.SubCategory.Count > 0))
			{
				int n=0;
				foreach (SiteCategory category in brand.SubCategory)
				{
					Category.Items.Add(category["name"]);
					// For names measuring 90 and 210 pixels in a box 169 wide, DropDownWidth
					// becomes 210.
					n = Math.Max(n, TextRenderer.MeasureText(category["name"], Category.Font).Width);
				}
				Category.SelectedIndex = 0;
				Category.DropDownWidth = Math.Max(n, Category.Width);

			}
		}
		private void Category_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.SelectedChanged(new BrandCategoryChangedEventArg
				{
					BrandChanged = false,
					Url = data[Brand.SelectedIndex].SubCategory[Category.SelectedIndex]["url"]
				});
		}

		public delegate void ProgressChangedEventHandler(object sender, int percentage);
		public event ProgressChangedEventHandler OnProgressChanged;

		protected void ProgressChanged(int percentage)
		{
			if (OnProgressChanged != null)
				OnProgressChanged(this, percentage);
		}

		/// <summary>
		/// カテゴリーを再取得
		/// </summary>
		public void FetchSelectedBrandCategory()
		{
			SiteCategory brand = data[Brand.SelectedIndex];

			_search.OnProgressChanged += new EventHandler(search_OnProgressChanged);
			_search.Status.PropertyChanged += new PropertyChangedEventHandler(Status_PropertyChanged);
			// _list is emptied only when DoAsync reports a start; on false the earlier results
			// stay.
			if (_search.DoAsync(new Condition
			{
                Category = brand.SubCategory[Category.SelectedIndex]["url"],
			}))
				_list.Clear();
		}

		/// <summary>
		/// 進捗状況
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void search_OnProgressChanged(object sender, EventArgs e)
		{
			ISearch search = (ISearch)sender;
			SearchEventArgs productArgs = (SearchEventArgs)e;

            if (null != productArgs.Product)
            {
                // A product is kept only if no gathered record has the same Name, so repeated
                // reports of one product count once.
                if (_list.Where(rec => rec.Name.Equals(productArgs.Product.Name)).Count() == 0)
                    _list.Add(productArgs.Product);
            }
            // With a known total, 30 gathered of 120 gives 25; with Count 0 the search's own
            // Progress is passed on.
            if (productArgs.Count != 0)
                ProgressChanged((int)(100.0 * _list.Count / productArgs.Count));
            else
    			ProgressChanged((int)productArgs.Progress);

            // Progress is truncated first, so 99.9 does not end the fetch; at the end both
            // handlers are detached and _list itself is handed over.
            if ((int)productArgs.Progress == 100)
			{
				ProgressChanged(100);
				search.OnProgressChanged -= search_OnProgressChanged;
				_search.Status.PropertyChanged -= Status_PropertyChanged;
				FetchCompleted(_list);
			}
		}

		void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var value = ((SearchStatus)sender).Value;
		}

		/// <summary>
		/// すべてのブランドの、すべてのカテゴリのすべての商品情報を取得
		/// </summary>
		public void FetchAll()
		{
			// RunWorkerAsync throws while the worker is busy, so a second bulk fetch must wait for
			// OnFetchAllCompleted.
			WorkerFetchAll.RunWorkerAsync(data);
		}
		/// <summary>
		/// 現在選択されているブランドの、すべてのカテゴリのすべての商品情報を取得
		/// </summary>
		public void FetchBranch()
		{
			List<SiteCategory> list = new List<SiteCategory>()
			{
				data[Brand.SelectedIndex]
			};
			WorkerFetchAll.RunWorkerAsync(list);
		}

		private void WorkerFetchAll_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = sender as BackgroundWorker;
			List<SiteCategory> categories = e.Argument as List<SiteCategory>;
			// max counts subcategories across all brands; with 3 and 5 it is 8, so 2 finished
			// report 25.
			int max = 0;
			foreach (SiteCategory category in categories)
				max += category.SubCategory.Count;

			worker.ReportProgress(0);
			int index = 0;
			foreach (SiteCategory brand in categories)
			{
				CSV _csv = new CSV(
					10,//CSVカラムの数
					0,//初期状態で作成するカラムの数
					brand["name"] + ".csv",
					true);

				_csv.Add(new string[]
				{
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
				}, null, false);

				// Capped between 1 and 8; a degree of 0 would throw, so a brand with no
				// subcategories still gets valid options.
				ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Math.Min(brand.SubCategory.Count, 8)) };
				Parallel.ForEach(brand.SubCategory, parallelOptions, (category, loopState) =>
				{
					List<string> url_list = new List<string>();
					if (category.SubCategory.Count > 0)
						url_list.AddRange(category.SubCategory.Select(item => item["url"]).ToArray());
					else
						url_list.Add(category["url"]);

					Parallel.ForEach(url_list, parallelOptions, url =>
					{
						List<Record> list = _search.Do(new Condition { Category = url });

						Trace.WriteLine(string.Format("{0}[{1}]:{2}個 URL:[{3}]", brand["name"], category["name"], list.Count,url));

						// The check also keeps MaxDegreeOfParallelism below from being 0.
						if (list.Count > 0)
						{
							Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = list.Count }, rec =>
							{
								//基礎データに加えてイメージデータがない場合
								if (rec.Description.Length == 0 && rec.ImageLinks.Count == 0)
								{
									// rec is passed by ref, so the row written next reads whatever
									// GetProductDetails put into it.
									_search.GetProductDetails(ref rec);
								}
								// One row a product, in the header's order; the Japanese columns stay empty.
								_csv.Add(new string[]
								{
									rec.Uri, rec.Category, rec.Name, "",
									rec.ImageLinks.ElementAtOrDefault(0), rec.ImageLinks.ElementAtOrDefault(1), rec.ImageLinks.ElementAtOrDefault(2),
									rec.Description, "", rec.Price
								}, null, false);
							});
						}
					});

					// Subcategory bodies run concurrently, hence Interlocked; progress counts
					// finished subcategories, not products.
					Interlocked.Increment(ref index);
					worker.ReportProgress((int)((100.0 * index) / max));
				});
			}
		}
		///バックグランドワーカーを使った場合は以下のように扱う
		private void WorkerFetchAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.ProgressChanged(e.ProgressPercentage);
		}
		/// <summary>
		/// The DataSet is always empty; the fetched rows go only to the CSV files.
		/// </summary>
		private void WorkerFetchAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A failed fetch still ends, with the error's message in ErrMsg.
			this.FetchAllCompleted(new List<Record>(), e.Error != null ? e.Error.Message : "");
		}
		#endregion

		#region イベント
		/// <summary>
		/// マスターアイテムを変更したときに起きるイベント
		/// </summary>
		public event SelectedChangedEventHandler OnSelectedChanged;
		protected void SelectedChanged(BrandCategoryChangedEventArg e)
		{
			if (OnSelectedChanged != null)
				OnSelectedChanged(this, e);
		}

		public delegate void SelectedChangedEventHandler(object sender, BrandCategoryChangedEventArg e);

		private event EventHandler FetchCompletedEvent;
		public event EventHandler OnFetchCompleted
		{
			add { FetchCompletedEvent += value; }
			remove { FetchCompletedEvent -= value; }
		}
		protected void FetchCompleted(List<Record> data)
		{
			if (FetchCompletedEvent != null)
				FetchCompletedEvent(this, new SearchEventArgs { DataSet = data });
		}


		private event EventHandler FetchAllCompletedEvent;
		public event EventHandler OnFetchAllCompleted
		{
			add { FetchAllCompletedEvent += value; }
			remove { FetchAllCompletedEvent -= value; }
		}
		protected void FetchAllCompleted(List<Record> data, string errMsg)
		{
			if (FetchAllCompletedEvent != null)
				FetchAllCompletedEvent(this, new SearchEventArgs { DataSet = data, ErrMsg = errMsg });
		}
		#endregion

		private delegate void SetDelegate();

		#region コンポーネント デザイナーで生成されたコード
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.Category = new System.Windows.Forms.ComboBox();
			this.Brand = new System.Windows.Forms.ComboBox();
			this.WorkerFetchAll = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// Category
			// 
			this.Category.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.Category.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Category.Font = new System.Drawing.Font("Pericles", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Category.FormattingEnabled = true;
			this.Category.Location = new System.Drawing.Point(130, 2);
			this.Category.Name = "Category";
			this.Category.Size = new System.Drawing.Size(169, 24);
			this.Category.TabIndex = 12;
			this.Category.SelectedIndexChanged += new System.EventHandler(this.Category_SelectedIndexChanged);
			// 
			// Brand
			// 
			this.Brand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.Brand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Brand.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Brand.FormattingEnabled = true;
			this.Brand.Location = new System.Drawing.Point(4, 4);
			this.Brand.Name = "Brand";
			this.Brand.Size = new System.Drawing.Size(120, 21);
			this.Brand.TabIndex = 13;
			this.Brand.SelectedIndexChanged += new System.EventHandler(this.Brand_SelectedIndexChanged);
			// 
			// WorkerFetchAll
			// 
			this.WorkerFetchAll.WorkerReportsProgress = true;
			this.WorkerFetchAll.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WorkerFetchAll_DoWork);
			this.WorkerFetchAll.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.WorkerFetchAll_ProgressChanged);
			this.WorkerFetchAll.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WorkerFetchAll_RunWorkerCompleted);
			// 
			// BrandCategory
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Category);
			this.Controls.Add(this.Brand);
			this.Name = "BrandCategory";
			this.Size = new System.Drawing.Size(302, 29);
			this.ResumeLayout(false);

		}
		#endregion
	}

	/// <summary>
	/// Carries the newly selected category's URL; this control always sets BrandChanged to false.
	/// </summary>
	public class BrandCategoryChangedEventArg : EventArgs
	{
		/// <summary>
		/// URL
		/// </summary>
		string url;
		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		private bool brandChanged;
		/// <summary>
		/// マスターアイテムが変更されたかどうか
		/// </summary>
		public bool BrandChanged
		{
			get { return brandChanged; }
			set { brandChanged = value; }
		}
	}
}
