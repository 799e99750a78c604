/*
 * Shows this PC's network-interface entries and checks license files against them. A license
 * matches when the id attribute of any Device element passes MacAddress.ChkNetworkInterfaces.
 * CheckLicense reads the stored copy at ./registedLicense.lic, and the HaveLicense getter runs it
 * on every read. The register button instead reads a file the user picks and, on a match, copies
 * it to that path so later checks find it.
 */
namespace MiroLix.WinForm
{
    using MiroLix.IO;
    using MiroLix.Security;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;

    public class RegistrationForm : Form
    {
        private IContainer components;
        private const string _LicenseFile = "./registedLicense.lic";
        private bool _HaveLicense;
        private SecureXml _License;
        /// <summary>
        /// Passed to every SecureXml opened here; it stays empty when the parameterless constructor
        /// is used.
        /// </summary>
        private string _GivenKey = string.Empty;
        private SplitContainer splitContainer1;
        private TextBox txtNoticeBox;
        private Button btnRegist;
        private Button btnCancel;

        public RegistrationForm()
        {
            this.InitializeComponent();
            string str = string.Empty;
            // Numbers each entry from 1, so two entries A and B give "1.  A" and "2.  B" on
            // separate lines.
            for (int i = 0; i < MacAddress.GetNics().Count; i++)
            {
                str = str + (i + 1).ToString() + ".  " + MacAddress.GetNics()[i] + Environment.NewLine;
            }
            this.txtNoticeBox.Text = "To activate the full version on this PC, ";
            this.txtNoticeBox.Text = this.txtNoticeBox.Text + "please contact the author with one of the physical address(s) below." + Environment.NewLine;
            this.txtNoticeBox.Text = this.txtNoticeBox.Text + "======================" + Environment.NewLine + str;
            this.txtNoticeBox.Text = this.txtNoticeBox.Text + Environment.NewLine;
            this.txtNoticeBox.Text = this.txtNoticeBox.Text + "======================" + Environment.NewLine;
            this.txtNoticeBox.Text = this.txtNoticeBox.Text + "Or press the button below to activate this program.";
            this.txtNoticeBox.SelectionStart = 0;
            this.btnCancel.Focus();
        }

        public RegistrationForm(string givenKey) : this()
        {
            this._GivenKey = givenKey;
            // Any exception from reading or matching the stored file is swallowed, which leaves
            // _HaveLicense false.
            try
            {
                this.CheckLicense();
            }
            catch
            {
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnRegist_Click(object sender, EventArgs e)
        {
            // Once licensed, the button only closes the form.
            if (this._HaveLicense)
            {
                this.Close();
                return;
            }
            // A path that doesn't exist ends the click with no message, and any exception is
            // swallowed.
            try
            {
                string str = MiroLix.IO.File.SetOpen("license.lic", "License File(*.lic)|*.lic");
                if (System.IO.File.Exists(str))
                {
                    this._License = new SecureXml(str, this._GivenKey);
                    foreach (System.Xml.XmlNode node in this._License.SelectNodes(".//Device[@id]"))
                    {
                        // The flag is assigned for each node and the loop stops at the first
                        // match, so it ends true only when some Device id matches. With no Device
                        // nodes it keeps its prior value.
                        this.HaveLicense = MacAddress.ChkNetworkInterfaces(node.Attributes["id"].InnerText.Trim());
                        if (this._HaveLicense)
                        {
                            break;
                        }
                    }
                    // Copies only when the match succeeded and the picked file is not already the
                    // stored one. Otherwise, including a failed match, the user is asked for a
                    // correct file. The copy overwrites any existing stored license.
                    if (this._HaveLicense && !Path.GetFullPath("./registedLicense.lic").Equals(str))
                    {
                        System.IO.File.Copy(str, "./registedLicense.lic", true);
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Please input the corrected license file.", "Attention!");
                    }
                }
            }
            catch
            {
            }
        }

        private void CheckLicense()
        {
            // When the stored file is missing, _HaveLicense keeps whatever value it had.
            if (System.IO.File.Exists("./registedLicense.lic"))
            {
                this._License = new SecureXml("./registedLicense.lic", this._GivenKey);
                foreach (System.Xml.XmlNode node in this._License.SelectNodes(".//Device[@id]"))
                {
                    this.HaveLicense = MacAddress.ChkNetworkInterfaces(node.Attributes["id"].InnerText.Trim());
                    if (this._HaveLicense)
                    {
                        return;
                    }
                }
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
            this.splitContainer1 = new SplitContainer();
            this.txtNoticeBox = new TextBox();
            this.btnCancel = new Button();
            this.btnRegist = new Button();
            this.splitContainer1.BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            base.SuspendLayout();
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.txtNoticeBox);
            this.splitContainer1.Panel2.Controls.Add(this.btnCancel);
            this.splitContainer1.Panel2.Controls.Add(this.btnRegist);
            this.splitContainer1.Size = new System.Drawing.Size(0x252, 0x18a);
            this.splitContainer1.SplitterDistance = 0x149;
            this.splitContainer1.TabIndex = 1;
            this.txtNoticeBox.Dock = DockStyle.Fill;
            this.txtNoticeBox.Font = new System.Drawing.Font("Segoe UI Emoji", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.txtNoticeBox.Location = new System.Drawing.Point(0, 0);
            this.txtNoticeBox.Multiline = true;
            this.txtNoticeBox.Name = "txtNoticeBox";
            this.txtNoticeBox.ReadOnly = true;
            this.txtNoticeBox.ScrollBars = ScrollBars.Vertical;
            this.txtNoticeBox.Size = new System.Drawing.Size(0x252, 0x149);
            this.txtNoticeBox.TabIndex = 1;
            this.btnCancel.Location = new System.Drawing.Point(0x15b, 0x11);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(0x99, 0x17);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Run as trail version.";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnRegist.Location = new System.Drawing.Point(0x43, 0x11);
            this.btnRegist.Name = "btnRegist";
            this.btnRegist.Size = new System.Drawing.Size(0x99, 0x17);
            this.btnRegist.TabIndex = 0;
            this.btnRegist.Text = "I have license file.";
            this.btnRegist.UseVisualStyleBackColor = true;
            this.btnRegist.Click += new EventHandler(this.btnRegist_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x252, 0x18a);
            base.ControlBox = false;
            base.Controls.Add(this.splitContainer1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "RegistrationForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.EndInit();
            this.splitContainer1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Delete failures are ignored.
        /// </summary>
        public void RemoveInvalidLicFile()
        {
            try
            {
                if (System.IO.File.Exists("./registedLicense.lic"))
                {
                    System.IO.File.Delete("./registedLicense.lic");
                }
            }
            catch
            {
            }
        }

        public bool HaveLicense
        {
            get
            {
                // Each read re-opens and re-checks the stored file, so the result follows changes
                // to that file, at the cost of file access on every call.
                this.CheckLicense();
                return this._HaveLicense;
            }
            private set => 
                this._HaveLicense = value;
        }

        public SecureXml LicenseFile =>
            this._License;
    }
}
