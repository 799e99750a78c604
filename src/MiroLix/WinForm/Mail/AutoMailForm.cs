/*
 * Lets the user turn on periodic progress e-mails, pick a 30, 60 or 120 minute interval, and fill
 * in SMTP details in an embedded MailSmtpForm. The enable flag and interval index are read from
 * the current user's registry when the control is built, and SaveSetting writes them back; Confirm
 * calls SaveSetting before it checks the mail settings. StartNotify sends one mail at once and
 * starts a timer whose ticks resend NotifyBody. StopNotify sends a last mail and stops the timer.
 * DoNotify sends nothing while the check box is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MiroLix.WinForm.Forms;

namespace MiroLix.WinForm.Mail
{
    public class AutoMailForm : BaseUserControl, ISettingForm
    {
        /// <summary>
        /// Index into _intervalMinutes as of the last load or save, not the live combo selection;
        /// StartNotify and Confirm read it.
        /// </summary>
        private int _notifyInterval;
        // Minutes for the interval list's items.
        private static readonly int[] _intervalMinutes = { 30, 60, 120 };
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox chkAgreement;
        private System.Windows.Forms.ComboBox cmbInterval;
        private MailSmtpForm mailSmtpForm1;
        private System.Windows.Forms.Timer notify;

        /// <summary>
        /// Holds the "enable" and "interval" values, both stored as QWord.
        /// </summary>
        private MiroLix.IO.RegKey _myRegNotify = new MiroLix.IO.RegKey(MiroLix.IO.RegType.CurrentUser, true, @"setting\notify", "");

        public AutoMailForm()
        {
            InitializeComponent();
            loadRegKey();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            mailSmtpForm1.CanManuallySend = false;
            chkAgreement.Enabled = MailSmtpSettingForm.HaveLicense;
            // The interval list and SMTP form are usable only when notifications are checked and a
            // license exists.
            cmbInterval.Enabled = mailSmtpForm1.Enabled = chkAgreement.Checked && MailSmtpSettingForm.HaveLicense;
        }
        private void loadRegKey()
        {
            // Missing values are first written as defaults (off, index 0), so the casts to long
            // below always have a value to read.
            if (_myRegNotify["enable", Microsoft.Win32.RegistryValueKind.QWord] == null)
                _myRegNotify["enable", Microsoft.Win32.RegistryValueKind.QWord] = false;
            chkAgreement.CheckState = (long)_myRegNotify["enable", Microsoft.Win32.RegistryValueKind.QWord] > 0 ? CheckState.Checked : CheckState.Unchecked;
            if (_myRegNotify["interval", Microsoft.Win32.RegistryValueKind.QWord] == null)
                _myRegNotify["interval", Microsoft.Win32.RegistryValueKind.QWord] = 0;

            long lngInterval = (long)(_myRegNotify["interval", Microsoft.Win32.RegistryValueKind.QWord]);
            // Out-of-range indexes fall back to 0; a stored 5 selects "30 minutes".
            cmbInterval.SelectedIndex = _notifyInterval = lngInterval >=0 && lngInterval < cmbInterval.Items.Count ? (int)lngInterval : 0;
        }

        public void SaveSetting()
        {
            _myRegNotify["enable", Microsoft.Win32.RegistryValueKind.QWord] = chkAgreement.Checked;
            _myRegNotify["interval", Microsoft.Win32.RegistryValueKind.QWord] = _notifyInterval = cmbInterval.SelectedIndex;
        }

        private void chkAgreement_CheckedChanged(object sender, EventArgs e)
        {
            // Setting CheckState in loadRegKey also runs this handler during construction.
            notify.Enabled = cmbInterval.Enabled = mailSmtpForm1.Enabled = chkAgreement.Checked && MailSmtpSettingForm.HaveLicense;
            // Stops the timer right after enabling it, so toggling the box never starts mails;
            // only StartNotify does.
            notify.Stop();
        }
        public bool isActive
        {
            get
            {
                return chkAgreement.Checked;
            }
        }

        private const string Your_mail_setting_is_not_completed = "Your mail setting is not completed.";
        private const string Your_mail_setting_is_completed = "Your mail setting is completed, a mail will be sent to {0} every {1} minutes.";

        public void StartNotify(string msg="")
        {
            if (chkAgreement.Checked)
            {
                DoNotify(msg);
                notify.Start();
                // Index 0, 1 or 2 maps to 30, 60 or 120 minutes.
                notify.Interval = _intervalMinutes[_notifyInterval] * 1000 * 60;
            }
        }
        public void StopNotify(string msg = "")
        {
            if (chkAgreement.Checked)
            {
                DoNotify(msg);
                notify.Stop();
            }
        }

        #region Notification
        public void DoNotify(string body)
        {
            if (chkAgreement.Checked)
            {
                mailSmtpForm1.DoNotify(body);
            }
        }
        #endregion Notification



        public bool Confirm()
        {
            // Saves first, so the chosen interval is stored and used in the message even if the
            // SMTP check fails.
            SaveSetting();
            bool result = true;
            if (chkAgreement.Enabled && chkAgreement.Checked)
            {
                if (!mailSmtpForm1.Confirm())
                {
                    ShowMessageBox(Your_mail_setting_is_not_completed, "", MessageBoxButtons.OK);
                    result = false;
                }
                else
                    ShowMessageBox(string.Format(Your_mail_setting_is_completed, mailSmtpForm1.To, _intervalMinutes[_notifyInterval]), "", MessageBoxButtons.OK);
            }
            return result;
        }
        /// <summary>
        /// Nothing to revert, since settings are written only by SaveSetting.
        /// </summary>
        public bool Cancel()
        {
            return true;
        }

        private void notify_Tick(object sender, EventArgs e)
        {
            // Not gated on the check box; the timer runs only after StartNotify, and unchecking
            // the box stops it.
            mailSmtpForm1.DoNotify(_NotifyBody);
        }

        /// <summary>
        /// Body resent on every tick; empty until a caller sets NotifyBody.
        /// </summary>
        private string _NotifyBody = string.Empty;
        public string NotifyBody
        {
            set
            {
                _NotifyBody = value;
            }
            get
            {
                return _NotifyBody;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The container owns the notify timer, so this disposes it too.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo's item order must match _intervalMinutes. The 5000 ms timer interval is
        /// replaced in StartNotify.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.cmbInterval = new System.Windows.Forms.ComboBox();
            this.chkAgreement = new System.Windows.Forms.CheckBox();
            this.mailSmtpForm1 = new MailSmtpForm();
            this.notify = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.cmbInterval);
            this.splitContainer1.Panel1.Controls.Add(this.chkAgreement);
            this.splitContainer1.Panel2.Controls.Add(this.mailSmtpForm1);
            this.splitContainer1.Size = new System.Drawing.Size(561, 307);
            this.splitContainer1.SplitterDistance = 28;
            this.splitContainer1.TabIndex = 1;
            // 
            // cmbInterval
            // 
            this.cmbInterval.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbInterval.FormattingEnabled = true;
            this.cmbInterval.Items.AddRange(new object[] {
            "30 minutes",
            "60 minutes",
            "120 minutes"});
            this.cmbInterval.Location = new System.Drawing.Point(272, 4);
            this.cmbInterval.Name = "cmbInterval";
            this.cmbInterval.Size = new System.Drawing.Size(87, 20);
            this.cmbInterval.TabIndex = 1;
            // 
            // chkAgreement
            // 
            this.chkAgreement.AutoSize = true;
            this.chkAgreement.Location = new System.Drawing.Point(29, 7);
            this.chkAgreement.Name = "chkAgreement";
            this.chkAgreement.Size = new System.Drawing.Size(247, 16);
            this.chkAgreement.TabIndex = 0;
            this.chkAgreement.Text = "Update exporting progress via e-mail every";
            this.chkAgreement.UseVisualStyleBackColor = true;
            this.chkAgreement.CheckedChanged += new System.EventHandler(this.chkAgreement_CheckedChanged);
            // 
            // mailSmtpForm1
            // 
            this.mailSmtpForm1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mailSmtpForm1.Location = new System.Drawing.Point(0, 0);
            this.mailSmtpForm1.MinimumSize = new System.Drawing.Size(561, 307);
            this.mailSmtpForm1.Name = "mailSmtpForm1";
            this.mailSmtpForm1.Size = new System.Drawing.Size(561, 307);
            this.mailSmtpForm1.SubjectEditable = false;
            this.mailSmtpForm1.TabIndex = 0;
            // 
            // notify
            // 
            this.notify.Interval = 5000;
            this.notify.Tick += new System.EventHandler(this.notify_Tick);
            // 
            // AutoMailForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "AutoMailForm";
            this.Size = new System.Drawing.Size(561, 307);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
