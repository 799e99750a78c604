/*
 * A Windows Forms control works like BrandCategory. It has a brand combo box and a category combo
 * box filled from a SiteCategories tree. A single-category fetch through the ISearch in MySearch
 * gathers products and raises OnFetchCompleted. A BackgroundWorker bulk fetch writes one CSV file
 * per brand. Here the bulk fetch takes its columns from the search's RecordColumn and writes rows
 * from the search's own progress events rather than from returned records, so a row appears only
 * for products the search reports while a brand is being processed.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroLix.IO;

namespace MiroLix.Search
{
	public class BrandCategory2 : UserControl
	{
		/// <summary>
		/// Row i of Brand matches data[i], and row j of Category matches data[i].SubCategory[j];
		/// every handler maps SelectedIndex back to a node through this.
		/// </summary>
		SiteCategories data = new SiteCategories();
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

		public BrandCategory2()
		{
			InitializeComponent();
		}

		#region 再描画オペレーション
		/// <summary>
		/// Selecting the first brand fills Category through Brand_SelectedIndexChanged; an empty
		/// tree leaves both lists empty.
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
		/// <summary>
		/// No category is selected after filling, so OnSelectedChanged waits for the user's choice
		/// and isFixed stays false until then.
		/// </summary>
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

            // Every product report is appended with no duplicate check, and any exception in this
            // block is caught and dropped.
            try
            {
                if (null != productArgs.Product)
                    _list.Add(productArgs.Product);

                // With a known total, 30 gathered of 120 gives 25; with Count 0 the search's own
                // Progress is passed on.
                if (productArgs.Count != 0)
                    ProgressChanged((int)(100.0 * _list.Count / productArgs.Count));
                else
                    ProgressChanged((int)productArgs.Progress);

                // Only a truncated Progress of 100 ends the fetch: both handlers are detached,
                // then _list itself is handed to OnFetchCompleted.
                if ((int)productArgs.Progress == 100)
                {
                    ProgressChanged(100);
                    search.OnProgressChanged -= search_OnProgressChanged;
                    _search.Status.PropertyChanged -= Status_PropertyChanged;
                    FetchCompleted(_list);
                }
            }
            catch (Exception)
            {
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
			///カテゴリごとにCSVファイルを作成して、そこにデータを吐き出す
			foreach (SiteCategory brand in categories)
			{
				// The column count and the header row both come from RecordColumn, so the file
				// follows the search's column layout.
				CSV _csv = new CSV(
					_search.RecordColumn.Count,//CSVカラムの数
					0,//初期状態で作成するカラムの数
					brand["name"] + ".csv",
					true);

				_csv.Add(_search.RecordColumn.ToArray(), null, false);

                // Writes one row per product the search reports, from the values of
                // GetExtendedInfo in the dictionary's enumeration order; reports without a Product
                // are ignored.
                EventHandler myEvent = (object o, EventArgs e1) =>
                {
                    SearchEventArgs productArgs = e1 as SearchEventArgs;
                    if (null != productArgs.Product)
                    {
                        IDictionary<string, string> value_pair;
                        productArgs.Product.GetExtendedInfo(out value_pair);
                        _csv.Add(value_pair.Values.ToArray<string>(), null, false);
                    }
                };

                // Attached per brand and removed once that brand's loops end, so reports go to the
                // file of the brand being processed.
                _search.OnProgressChanged += myEvent;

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
							// Details are fetched only for records with no description and no
							// images; rows are written by the event handler, not from these
							// records.
							Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = list.Count }, rec =>
							{
								//基礎データに加えてイメージデータがない場合
								if (rec.Description.Length == 0 && rec.ImageLinks.Count == 0)
								{
									_search.GetProductDetails(ref rec);
								}
							});
						}
					});

					// Subcategory bodies run concurrently, hence Interlocked; progress counts
					// finished subcategories, not products.
					Interlocked.Increment(ref index);
					worker.ReportProgress((int)((100.0 * index) / max));
				});

                _search.OnProgressChanged -= myEvent;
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

		/// <summary>
		/// WorkerReportsProgress must stay true, since ReportProgress throws otherwise.
		/// </summary>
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
			// BrandCategory2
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

}
