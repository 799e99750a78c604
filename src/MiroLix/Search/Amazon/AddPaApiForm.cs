/*
 * Credentials are checked against the API before they are accepted, and the result is reported
 * through GotValidId, not through a dialog result. After the dialog closes, the caller reads
 * AccountId, AccessKeyId and SecretAccessKey, all trimmed, and should use them only when
 * GotValidId is true. Showing the same instance again resets both the flag and the status line.
 */
using System;
using System.Windows.Forms;

namespace MiroLix.Search.Amazon
{
    /// <summary>
    /// Dialog for one Product Advertising API account (account id = associate tag, access key id,
    /// secret access key). OK asks the API (United States) whether the account is valid; a valid
    /// one closes the dialog with GotValidId set, a refused one keeps it open with a notice.
    /// </summary>
    public class AddPaApiForm : Form
    {
        private TextBox txtAccountId;
        private TextBox txtAccessKeyId;
        private TextBox txtSecretAccessKey;
        private Label lblAccountId;
        private Label lblAccessKeyId;
        private Label lblSecretAccessKey;
        private Label lblStatus;
        private Button btnOk;
        private Button btnCancel;
        private bool _gotValidId;

        public AddPaApiForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once OK found the account valid; cleared each time the dialog opens.
        /// </summary>
        public bool GotValidId
        {
            get { return _gotValidId; }
        }

        public string AccountId
        {
            get { return txtAccountId.Text.Trim(); }
        }

        public string AccessKeyId
        {
            get { return txtAccessKeyId.Text.Trim(); }
        }

        public string SecretAccessKey
        {
            get { return txtSecretAccessKey.Text.Trim(); }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // The caller keeps one instance and shows it again, so the last result is cleared.
            if (Visible)
            {
                _gotValidId = false;
                lblStatus.Text = string.Empty;
            }
            base.OnVisibleChanged(e);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The trimmed values are tested, so a field holding only spaces counts as empty, and
            // nothing is sent to the network until all three fields are filled.
            if (AccountId.Length == 0 || AccessKeyId.Length == 0 || SecretAccessKey.Length == 0)
            {
                lblStatus.Text = "Fill in all three fields.";
                return;
            }

            // The check runs synchronously on the UI thread, so the wait cursor is the only
            // feedback while the request is pending.
            Cursor = Cursors.WaitCursor;
            // The check always uses the United States endpoint. The constructor takes the access
            // key, then the secret, then the account id, which is a different order from the
            // fields.
            _gotValidId = new MiroLix.Search.AmazonPai.AmazonPai(Nation.UnitedStates, AccessKeyId, SecretAccessKey, AccountId).Isvalid();
            Cursor = Cursors.Default;

            if (_gotValidId)
            {
                // _gotValidId stays true after closing, so the caller can read it.
                Close();
            }
            else
            {
                // The dialog stays open, so the user can correct the fields and press OK again.
                lblStatus.Text = "The Product Advertising API refused this account.";
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _gotValidId = false;
            Close();
        }

        /// <summary>
        /// Because AcceptButton is btnOk, Enter runs btnOk_Click. Because CancelButton is
        /// btnCancel, Esc runs btnCancel_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblAccountId = new System.Windows.Forms.Label();
            this.lblAccessKeyId = new System.Windows.Forms.Label();
            this.lblSecretAccessKey = new System.Windows.Forms.Label();
            this.txtAccountId = new System.Windows.Forms.TextBox();
            this.txtAccessKeyId = new System.Windows.Forms.TextBox();
            this.txtSecretAccessKey = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labels
            // 
            this.lblAccountId.AutoSize = true;
            this.lblAccountId.Location = new System.Drawing.Point(12, 15);
            this.lblAccountId.Text = "Account ID";
            this.lblAccessKeyId.AutoSize = true;
            this.lblAccessKeyId.Location = new System.Drawing.Point(12, 42);
            this.lblAccessKeyId.Text = "Access Key ID";
            this.lblSecretAccessKey.AutoSize = true;
            this.lblSecretAccessKey.Location = new System.Drawing.Point(12, 69);
            this.lblSecretAccessKey.Text = "Secret Access Key";
            // 
            // text boxes
            // 
            this.txtAccountId.Location = new System.Drawing.Point(130, 12);
            this.txtAccountId.Name = "txtAccountId";
            this.txtAccountId.Size = new System.Drawing.Size(260, 19);
            this.txtAccountId.TabIndex = 0;
            this.txtAccessKeyId.Location = new System.Drawing.Point(130, 39);
            this.txtAccessKeyId.Name = "txtAccessKeyId";
            this.txtAccessKeyId.Size = new System.Drawing.Size(260, 19);
            this.txtAccessKeyId.TabIndex = 1;
            this.txtSecretAccessKey.Location = new System.Drawing.Point(130, 66);
            this.txtSecretAccessKey.Name = "txtSecretAccessKey";
            this.txtSecretAccessKey.Size = new System.Drawing.Size(260, 19);
            this.txtSecretAccessKey.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.ForeColor = System.Drawing.Color.Red;
            this.lblStatus.Location = new System.Drawing.Point(12, 96);
            this.lblStatus.Name = "lblStatus";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(234, 118);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(315, 118);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AddPaApiForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(402, 153);
            this.Controls.Add(this.lblAccountId);
            this.Controls.Add(this.lblAccessKeyId);
            this.Controls.Add(this.lblSecretAccessKey);
            this.Controls.Add(this.txtAccountId);
            this.Controls.Add(this.txtAccessKeyId);
            this.Controls.Add(this.txtSecretAccessKey);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddPaApiForm";
            this.ShowInTaskbar = false;
            this.Text = "Add Amazon Product Advertising Account";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
