namespace MiroLix.Net.Mail
{
    /// <summary>
    /// One mail address as written ("name@example.com" or "Name &lt;name@example.com&gt;").
    /// </summary>
    public class MailAddress
    {
        public MailAddress(string address)
        {
            this.Value = address;
        }

        /// <summary>
        /// The address as given.
        /// </summary>
        public string Value { get; private set; }
    }

    /// <summary>
    /// Transfer encoding of a mail body or header.
    /// </summary>
    public enum TransferEncoding
    {
        Base64,
    }
}
