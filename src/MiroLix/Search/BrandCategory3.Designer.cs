namespace MiroLix.Search
{
	partial class BrandCategory3
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.Category2 = new System.Windows.Forms.ComboBox();
			this.Brand = new System.Windows.Forms.ComboBox();
			this.WorkerFetchAll = new System.ComponentModel.BackgroundWorker();
			this.Category1 = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// Category2
			// 
			this.Category2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.Category2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Category2.Font = new System.Drawing.Font("Pericles", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Category2.FormattingEnabled = true;
			this.Category2.Location = new System.Drawing.Point(257, 2);
			this.Category2.Name = "Category2";
			this.Category2.Size = new System.Drawing.Size(169, 24);
			this.Category2.TabIndex = 12;
			this.Category2.SelectedIndexChanged += new System.EventHandler(this.Category_SelectedIndexChanged);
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
			// Category1
			// 
			this.Category1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.Category1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Category1.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Category1.FormattingEnabled = true;
			this.Category1.Location = new System.Drawing.Point(130, 6);
			this.Category1.Name = "Category1";
			this.Category1.Size = new System.Drawing.Size(120, 19);
			this.Category1.TabIndex = 14;
			this.Category1.SelectedIndexChanged += new System.EventHandler(this.Category_SelectedIndexChanged);
			// 
			// BrandCategory3
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Category1);
			this.Controls.Add(this.Brand);
			this.Controls.Add(this.Category2);
			this.Name = "BrandCategory3";
			this.Size = new System.Drawing.Size(431, 29);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ComboBox Category2;
		private System.Windows.Forms.ComboBox Brand;
		private System.ComponentModel.BackgroundWorker WorkerFetchAll;
		private System.Windows.Forms.ComboBox Category1;
	}
}
