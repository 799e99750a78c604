namespace MiroLix.WinForm.Mail
{
    /// <summary>
    /// The older name of MailSmtpSettingForm, as AutoMailForm hosts it: the mails go to the
    /// account's own address.
    /// </summary>
    public class MailSmtpForm : MailSmtpSettingForm
    {
        /// <summary>
        /// Where the notices go: the saved address.
        /// </summary>
        public string To
        {
            get { return Me; }
        }

        /// <summary>
        /// Set by the host; the panel itself offers no manual sending.
        /// </summary>
        public bool CanManuallySend { get; set; }

        /// <summary>
        /// Set by the host; the panel has no subject field.
        /// </summary>
        public bool SubjectEditable { get; set; }
    }
}
