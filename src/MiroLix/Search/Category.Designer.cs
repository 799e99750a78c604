namespace MiroLix.Search
{
	partial class Category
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
			this.Body = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// Body
			// 
			this.Body.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Body.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Body.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Body.FormattingEnabled = true;
			this.Body.Location = new System.Drawing.Point(0, 0);
			this.Body.Name = "Body";
			this.Body.Size = new System.Drawing.Size(131, 21);
			this.Body.TabIndex = 13;
			this.Body.DropDown += new System.EventHandler(this.Body_DropDown);
			this.Body.SelectedIndexChanged += new System.EventHandler(this.Body_SelectedIndexChanged);
			// 
			// Category
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Body);
			this.Name = "Category";
			this.Size = new System.Drawing.Size(131, 29);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ComboBox Body;
	}
}
