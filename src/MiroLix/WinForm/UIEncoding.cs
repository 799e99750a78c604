/*
 * Offers a drop-down of the system's encoding names, with a default entry first, and exposes the
 * choice as an encoding name string.
 */
namespace MiroLix.WinForm
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Forms;

    public class UIEncoding : UserControl
    {
        private IContainer components;
        private ComboBox cmbEncoding;
        /// <summary>
        /// Evaluated once, at type initialization, from the process default encoding.
        /// </summary>
        public static string Default = Encoding.Default.WebName;

        public UIEncoding()
        {
            this.InitializeComponent();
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
            this.cmbEncoding = new ComboBox();
            base.SuspendLayout();
            this.cmbEncoding.Dock = DockStyle.Fill;
            this.cmbEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbEncoding.Font = new System.Drawing.Font("MS UI Gothic", 10f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0x80);
            this.cmbEncoding.FormattingEnabled = true;
            this.cmbEncoding.Location = new System.Drawing.Point(0, 0);
            this.cmbEncoding.Name = "cmbEncoding";
            this.cmbEncoding.Size = new System.Drawing.Size(200, 0x15);
            this.cmbEncoding.TabIndex = 4;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.cmbEncoding);
            this.MinimumSize = new System.Drawing.Size(180, 0x16);
            base.Name = "UIEncoding";
            base.Size = new System.Drawing.Size(200, 0x16);
            base.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Index 0 is the default placeholder, which SelectedEncoding maps to Default.
            this.cmbEncoding.Items.Add("Default encoding");
            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                // A name already in the list is added only once.
                if (!this.cmbEncoding.Items.Contains(info.Name))
                {
                    this.cmbEncoding.Items.Add(info.Name);
                }
            }
            this.cmbEncoding.SelectedIndex = 0;
        }

        /// <summary>
        /// Index -1 covers reads made before OnLoad has filled the list.
        /// </summary>
        public string SelectedEncoding =>
            ((((this.cmbEncoding.SelectedIndex == 0) || (this.cmbEncoding.SelectedIndex == -1)) ? Default : (this.cmbEncoding.SelectedItem as string)));
    }
}
