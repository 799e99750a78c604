using System;
namespace Velnefen.Search
{
    partial class BrandCategory
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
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

        private System.Windows.Forms.ComboBox Category;
        private System.Windows.Forms.ComboBox Brand;
        private System.ComponentModel.BackgroundWorker WorkerFetchAll;
    }
}
