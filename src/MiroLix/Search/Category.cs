/*
 * Shows the entries of a SiteCategories collection in one drop-down list and tells listeners when
 * the selection changes. Assigning Data refills the list and selects the first entry. Each
 * selection change raises OnSelectedChanged with BrandChanged set and an empty Url. The list
 * widens its drop-down to the longest entry when opened, and the fetch and progress events only
 * forward to attached handlers.
 */
namespace MiroLix.Search
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;

	public partial class Category : UserControl
	{
		/// <summary>
		/// Entries in list order; Body.SelectedIndex indexes this collection directly.
		/// </summary>
		private SiteCategories data = new SiteCategories();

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
		protected void FetchAllCompleted(List<Record> data)
		{
			if (FetchAllCompletedEvent != null)
			{
				SearchEventArgs ev = new SearchEventArgs { DataSet = data };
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

		public Category()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 選択状態の判定
		/// </summary>
		public bool isFixed
		{
			get
			{
				// The index is checked first, so data is never read at -1.
				if (Body.SelectedIndex != -1
					&& data[Body.SelectedIndex] != null)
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
			get { return (string)Body.SelectedItem; }
		}

		/// <summary>
		/// カテゴリ情報
		/// </summary>
		public SiteCategories Data
		{
			set
			{
				data = value;
				Reload();
			}
		}

		/// <summary>
		/// 再表示処理
		/// </summary>
		private void Reload()
		{
			this.Body.Items.Clear();
			foreach (SiteCategory category in data)
			{
				this.Body.Items.Add(category["name"]);
			}
			// Setting index 0 raises Body_SelectedIndexChanged, so assigning a non-empty Data
			// notifies listeners at once.
			if (Body.Items.Count > 0) Body.SelectedIndex = 0;
		}

		/// <summary>
		/// ブランド変更時の処理
		/// </summary>
		private void Body_SelectedIndexChanged(object sender, EventArgs e)
		{
			SiteCategory branch = data[Body.SelectedIndex];

			// No URL is built here; listeners learn only that the selection changed.
			BrandCategoryChangedEventArg ev = new BrandCategoryChangedEventArg() { BrandChanged = true, Url = string.Empty };
			SelectedChanged(ev);
		}

		private void Body_DropDown(object sender, EventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			// Starts from the current drop-down width, so across openings the width only grows.
			int maxWidth = comboBox.DropDownWidth;
			Graphics g = comboBox.CreateGraphics();
			Font font = comboBox.Font;
			// Scroll bar width is added only when there are more items than the list shows at
			// once, e.g. 12 items with MaxDropDownItems 8.
			int vertScrollBarWidth =
				(comboBox.Items.Count > comboBox.MaxDropDownItems)
				? SystemInformation.VerticalScrollBarWidth : 0;

			foreach (string s in ((ComboBox)sender).Items)
			{
				// Measures each item in this font; the widest item plus any scroll bar width
				// becomes the new drop-down width.
				SizeF newWidth = g.MeasureString(s, font);
				int newWidthTemp = (int)newWidth.Width + vertScrollBarWidth;
				if (maxWidth < newWidthTemp)
				{
					maxWidth = newWidthTemp;
				}
			}
			comboBox.DropDownWidth = maxWidth;
		}

	}
}
