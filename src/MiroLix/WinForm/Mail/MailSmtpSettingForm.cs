/*
 * Edits, tests and stores one SMTP account in the current user's registry, and sends notification
 * mail with it. The constructor loads the stored values into the controls, writing defaults for
 * any that are missing, and the lock toggle keeps the fields disabled until the user unlocks them.
 * The Test button and Confirm check the values in the controls by opening and authenticating an
 * SMTP connection, and cache the result; after a successful test the user may save, which writes
 * the controls back to the registry. The read-only properties and DoNotify read only the saved
 * registry values, so unsaved edits do not affect notifications.
 */
using System;
using System.Text;
using System.Windows.Forms;

using LibFun = MiroLix.Net.Smtp;
using MiroLix.IO;
using MiroLix.Net.Smtp;
using MiroLix.Net.Mail;

using System.Diagnostics;
using MiroLix;

namespace MiroLix.WinForm.Mail
{
    /// <summary>
    /// Setting control for the SMTP mail account.
    /// </summary>
    public partial class MailSmtpSettingForm : MiroLix.WinForm.Forms.BaseUserControl, ISettingForm
    {
        private const string This_function_is_only_available_to_licensed_users = "This function is only available to licensed users";
        private const string Multi_address_is_not_supported_in_current_version = "Multi address is not supported in current version!";
        private const string Your_mail_setting_is_failed = "E-mail transmission failure occurred!";
        /// <summary>
        /// Shown with Yes/No buttons after a successful test; Yes saves the setting.
        /// </summary>
        private const string Your_mail_setting_is_completed = "Your mail setting is completed, successfully!\nDo you want to save your setting?";
        /// <summary>
        /// Subject of every mail sent by DoNotify.
        /// </summary>
        private const string Notify_subject = "Exporting progress";

        /// <summary>
        /// Last result stored by ConfirmConnection; Confirm() returns true from it without
        /// reconnecting.
        /// </summary>
        private bool _ConfirmConnectionResult;

        /// <summary>
        /// Registry store for the account, read and written through its indexer by value name and
        /// registry value kind.
        /// </summary>
        private RegKey _myRegMail = new RegKey(RegType.CurrentUser, true, "setting\\mail", "MailSmtpForm:/*20130330");

        /// <summary>
        /// True if dialog control have license.
        /// </summary>
        public static bool HaveLicense = false;
        /// <summary>
        /// Url of [Learn more]-link.
        /// </summary>
        public static string LearnMoreLink = string.Empty;

        /// <summary>
        /// Loads the registry values here rather than in OnLoad, so the controls hold the saved
        /// setting as soon as the control is created.
        /// </summary>
        public MailSmtpSettingForm()
        {
            InitializeComponent();
            // Fixes the designer size as the smallest size the control may shrink to.
            this.MinimumSize = this.Size;
            loadRegKey();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Without a license the user is only warned; loading continues and the fields can
            // still be edited and tested.
            if (false == HaveLicense)
            {
                ShowMessageBox(This_function_is_only_available_to_licensed_users, "", MessageBoxButtons.OK);
            }
            // The "Learn more:" caption appears only when a link text is set; with an empty
            // LearnMoreLink both the caption and the link stay blank.
            label1.Visible = 0 < LearnMoreLink.Length;
            linkLabel1.Text = LearnMoreLink;

            // Starts locked, which raises chkLock_CheckedChanged and disables the field group
            // until the user unchecks the toggle.
            chkLock.Checked = true;
        }

        /// <summary>
        /// For each value, a missing entry is first written with its default (empty text, port 25,
        /// encryption 0), so the read that follows and the properties always find an entry.
        /// </summary>
        private void loadRegKey()
        {
            if (null == _myRegMail["address", Microsoft.Win32.RegistryValueKind.String])
            {
                _myRegMail["address", Microsoft.Win32.RegistryValueKind.String] = string.Empty;
            }
            txtFrom.Text = _myRegMail["address", Microsoft.Win32.RegistryValueKind.String] as string;
            
            if (null == _myRegMail["server", Microsoft.Win32.RegistryValueKind.String])
            {
                _myRegMail["server", Microsoft.Win32.RegistryValueKind.String] = string.Empty;
            }
            txtSmtpServer.Text = _myRegMail["server", Microsoft.Win32.RegistryValueKind.String] as string;

            if (null == _myRegMail["user", Microsoft.Win32.RegistryValueKind.String])
            {
                _myRegMail["user", Microsoft.Win32.RegistryValueKind.String] = string.Empty;
            }
            txtUser.Text = _myRegMail["user", Microsoft.Win32.RegistryValueKind.String] as string;

            if (null == _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString])
            {
                _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] = string.Empty;
            }
            txtPwd.Text = _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] as string;

            if (null == _myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord])
            {
                _myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord] = 25;
            }
            numPort.Text = ((Int64)_myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord]).ToString();

            if (null == _myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord])
            {
                _myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord] = 0;
            }
            long encrypt = (Int64)_myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord];
            // Only 0 and 1 match the two combo items "None" and "TSL/SSL"; any other stored
            // number, for example 5, falls back to index 0.
            switch ((int)encrypt)
            {
                case 0:
                case 1:
                    cmbEncryption.SelectedIndex = (int)encrypt;
                    break;
                default:
                    cmbEncryption.SelectedIndex = 0;
                    break;
            }
        }
        /// <summary>
        /// Saves setting items.
        /// </summary>
        public void SaveSetting()
        {
            _myRegMail["address", Microsoft.Win32.RegistryValueKind.String]
                = txtFrom.Text.Trim();
            _myRegMail["server", Microsoft.Win32.RegistryValueKind.String]
                = txtSmtpServer.Text.Trim();
            _myRegMail["user", Microsoft.Win32.RegistryValueKind.String]
                = txtUser.Text.Trim();
            _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString]
                = txtPwd.Text.Trim();

            _myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord]
                = numPort.Text.Trim();
            // Stores the combo index, so 0 means no encryption and 1 means SSL, matching the
            // Encrypt property.
            _myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord]
                = cmbEncryption.SelectedIndex;
        }

        public string Me
        {
            get { return _myRegMail["address", Microsoft.Win32.RegistryValueKind.String] as string; }
        }

        public string UserAccount
        {
            get { return _myRegMail["user", Microsoft.Win32.RegistryValueKind.String] as string; }
        }

        public string Password
        {
            get { return _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString] as string; }
        }

        public int Port
        {
            // Converts the stored 64-bit value through text to int; a stored 587 comes back as
            // 587.
            get { return int.Parse(((Int64)_myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord]).ToString()); }
        }

        public string Server
        {
            get { return _myRegMail["server", Microsoft.Win32.RegistryValueKind.String] as string; }
        }

        public bool Encrypt
        {
            // True only when the stored index is above zero, i.e. when "TSL/SSL" was saved.
            get { return (Int64)_myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord] > 0; }
        }

        /// <summary>
        /// Sends body to the saved address with the saved account; licensed users only.
        /// </summary>
        public void DoNotify(string body = "")
        {
            // The license flag is checked on every call; without it the method returns without any
            // feedback.
            if (false == HaveLicense)
            {
                return;
            }
            try
            {
                using (SmtpClient sc = new SmtpClient(Server, Port, UserAccount, Password))
                {
                    sc.AuthenticateMode = SmtpAuthenticateMode.Auto;
                    sc.Ssl = Encrypt;
                    sc.Tls = true;
                    // The checks short-circuit: authentication runs only after a Connected state,
                    // and the mail is sent only after authentication succeeds; the saved address
                    // is both sender and recipient.
                    if (sc.Open() != SmtpConnectionState.Connected || false == sc.Authenticate()
                        || false == sendMail(sc, Me, Me, Notify_subject, body))
                    {
                        // Failures and exceptions are only written to debug output and never reach
                        // the caller.
                        Diagnostics.Debug.WriteLine(Your_mail_setting_is_failed);
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        ///// Event Handler /////
        #region
        private void btnTest_Click(object sender, EventArgs e)
        {
            // Tests the values currently in the controls, not the saved ones; the e-mail field is
            // used as both sender and recipient, and any encryption index other than 0 turns SSL
            // on.
            if (false == ConfirmConnection(txtSmtpServer.Text.Trim(), int.Parse(numPort.Text.Trim()),
                    txtFrom.Text.Trim(), txtFrom.Text.Trim(), txtUser.Text.Trim(), txtPwd.Text.Trim(),
                    cmbEncryption.SelectedIndex != 0))
            {
                ShowMessageBox(Your_mail_setting_is_failed, "", MessageBoxButtons.OK);
                return;
            }
            if (DialogResult.Yes
                == ShowMessageBox(Your_mail_setting_is_completed, "", MessageBoxButtons.YesNo))
            {
                SaveSetting();
                // Relocking disables the fields again once the tested values are saved; choosing
                // No leaves them editable and unsaved.
                chkLock.Checked = true;
            }
        }

        /// <summary>
        /// Check the validity of the argument.
        /// </summary>
        private bool ConfirmConnection(string server, int port, string from, string to,
                                                string user, string pwd, bool ssl)
        {
            bool ret = false;
            // An empty server, address, user or password fails at once, before any connection and
            // without updating the cached result.
            if (0 == server.Length || 0 == from.Length || 0 == user.Length || 0 == pwd.Length)
            {
                return ret;
            }
            // 1.init
            try
            {
                using (MiroLix.Net.Smtp.SmtpClient sc = new MiroLix.Net.Smtp.SmtpClient(server, port, "", ""))
                {
                    // 1.init
                    sc.AuthenticateMode = SmtpAuthenticateMode.Auto;
                    sc.UserName = user;
                    sc.Password = pwd;
                    sc.HostName = server;
                    sc.Ssl = ssl;
                    sc.Tls = true;
                    // 2.act smtp client
                    LibFun.SmtpConnectionState csState = sc.Open();
                    // Leaving here returns false and keeps the previous value of
                    // _ConfirmConnectionResult, because the assignment below is skipped.
                    if (csState != SmtpConnectionState.Connected)
                    {
                        return ret;
                    }
                    // Success needs both a Connected state and a successful authentication; no
                    // mail is sent during the check.
                    ret = sc.Authenticate();
                }
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
            }
            // Reached after a finished authentication attempt or a caught exception, so the cache
            // is also set to false when the attempt throws.
            _ConfirmConnectionResult = ret;
            return ret;
        }

        private bool sendMail(SmtpClient cl,
                                string from, string to,
                                string subject = @"It is a sample mail", string body = "It is the body of the sample mail")
        {
            // Builds a single-recipient message whose header and body are both Base64-encoded in
            // the UIEncoding.Default encoding.
            SmtpMessage msg = new SmtpMessage();
            // 1.init smtp content
            msg.ContentEncoding = Encoding.GetEncoding(UIEncoding.Default);
            msg.ContentTransferEncoding = TransferEncoding.Base64;
            msg.HeaderEncoding = Encoding.GetEncoding(UIEncoding.Default);
            msg.HeaderTransferEncoding = TransferEncoding.Base64;

            // 2.set date and version
            msg.Date = DateTime.Now.ToUniversalTime();
            msg["Mime-Version"] = "1.0";

            // 3.set from, replyto and to
            msg.From = from;
            // Replies go back to the sender address.
            msg.ReplyTo = from;
            msg.To.Add(new MailAddress(to));

            // 4.set subject
            msg.Subject = subject;
            // 5.set body
            msg.BodyText = body;
            // 6.sendmail : I don't use the  SendMessage() method
            LibFun.SendMailResult result = cl.SendMail(msg,
                (x, y, z) =>
                {
                    // Each progress callback from SendMail pauses the sending thread for 10 ms.
                    System.Threading.Thread.Sleep(10);
                });
            // 7.return: check result state
            return result.SendSuccessful;
        }

        /// <summary>
        /// Checked means locked: the encrypt image is shown and the field group is disabled;
        /// unchecked shows the decrypt image and enables editing.
        /// </summary>
        private void chkLock_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            chk.Image = chk.Checked ? global::MiroLix.IO.Properties.Resources.encrypt.ToBitmap()
                                : global::MiroLix.IO.Properties.Resources.decrypt.ToBitmap();
            grpStmpInfo.Enabled = !chk.Checked;
        }

        #endregion

        /// <summary>
        /// Once a test has succeeded, this returns true without reconnecting, even if the fields
        /// were edited afterwards; otherwise it tests the current control values and caches the
        /// outcome.
        /// </summary>
        public bool Confirm()
        {
            return _ConfirmConnectionResult 
                || ConfirmConnection(txtSmtpServer.Text.Trim(), int.Parse(numPort.Text.Trim()),
                    txtFrom.Text.Trim(), txtFrom.Text.Trim(), txtUser.Text.Trim(), txtPwd.Text.Trim(),
                    cmbEncryption.SelectedIndex != 0);
        }

        /// <summary>
        /// With recheck set, the cache is ignored and a fresh test runs, whose result then replaces
        /// the cached value unless it stops before connecting.
        /// </summary>
        public bool Confirm(bool recheck)
        {
            if (false == recheck)
            {
                return Confirm();
            }
            return ConfirmConnection(txtSmtpServer.Text.Trim(), int.Parse(numPort.Text.Trim()),
                    txtFrom.Text.Trim(), txtFrom.Text.Trim(), txtUser.Text.Trim(), txtPwd.Text.Trim(),
                    cmbEncryption.SelectedIndex != 0);
        }

        /// <summary>
        /// Cancelling is never refused and changes nothing; unsaved edits stay in the controls.
        /// </summary>
        public bool Cancel()
        {
            return true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the link text, which OnLoad sets to LearnMoreLink; a failure is only
                // written to debug output.
                System.Diagnostics.Process.Start((sender as LinkLabel).Text);
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Resets the controls to their defaults and writes them to the registry at once, so
        /// clearing takes effect without a test or save; the cached confirmation result is left as
        /// it is.
        /// </summary>
        public void ClearSetting()
        {
            txtFrom.Text = string.Empty;
            txtSmtpServer.Text = string.Empty;
            txtUser.Text = string.Empty;
            // Port 25 matches the default written by loadRegKey for a missing port.
            numPort.Text = "25";
            txtPwd.Text = string.Empty;
            cmbEncryption.SelectedIndex = 0;
            _myRegMail["address", Microsoft.Win32.RegistryValueKind.String]
                = txtFrom.Text.Trim();
            _myRegMail["server", Microsoft.Win32.RegistryValueKind.String]
                = txtSmtpServer.Text.Trim();
            _myRegMail["user", Microsoft.Win32.RegistryValueKind.String]
                = txtUser.Text.Trim();
            _myRegMail["pwd", Microsoft.Win32.RegistryValueKind.ExpandString]
                = txtPwd.Text.Trim();
            _myRegMail["port", Microsoft.Win32.RegistryValueKind.QWord]
                = numPort.Text.Trim();
            _myRegMail["encrypt", Microsoft.Win32.RegistryValueKind.QWord]
                = cmbEncryption.SelectedIndex;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearSetting();
        }
    }
}
