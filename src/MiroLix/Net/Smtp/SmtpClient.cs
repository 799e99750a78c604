using System;
using System.Collections.Generic;
using System.Text;
using MailKit;
using MailKit.Security;
using MimeKit;
using MiroLix.Net.Mail;

namespace MiroLix.Net.Smtp
{
    /// <summary>
    /// How Authenticate signs in: Auto takes a mechanism the server offers.
    /// </summary>
    public enum SmtpAuthenticateMode
    {
        Auto,
    }

    /// <summary>
    /// What Open gives back.
    /// </summary>
    public enum SmtpConnectionState
    {
        Disconnected,
        Connected,
    }

    /// <summary>
    /// What SendMail gives back.
    /// </summary>
    public class SendMailResult
    {
        public SendMailResult(bool successful)
        {
            this.SendSuccessful = successful;
        }

        public bool SendSuccessful { get; private set; }
    }

    /// <summary>
    /// One mail to send: header fields, a plain text body and their encodings.
    /// </summary>
    public class SmtpMessage
    {
        private Dictionary<string, string> _headers = new Dictionary<string, string>();

        public Encoding ContentEncoding { get; set; } = Encoding.UTF8;
        public Encoding HeaderEncoding { get; set; } = Encoding.UTF8;
        public TransferEncoding ContentTransferEncoding { get; set; } = TransferEncoding.Base64;
        /// <summary>
        /// Encoded words in the header are chosen by MimeKit (B or Q, the shorter).
        /// </summary>
        public TransferEncoding HeaderTransferEncoding { get; set; } = TransferEncoding.Base64;
        public DateTime Date { get; set; } = DateTime.Now;
        public string From { get; set; }
        public string ReplyTo { get; set; }
        public List<MailAddress> To { get; } = new List<MailAddress>();
        public string Subject { get; set; }
        public string BodyText { get; set; }

        /// <summary>
        /// Any other header field, by name.
        /// </summary>
        public string this[string name]
        {
            set { _headers[name] = value; }
        }

        internal MimeMessage ToMimeMessage()
        {
            MimeMessage mime = new MimeMessage();
            mime.From.Add(MailboxAddress.Parse(this.From));
            if (!string.IsNullOrEmpty(this.ReplyTo))
            {
                mime.ReplyTo.Add(MailboxAddress.Parse(this.ReplyTo));
            }
            foreach (MailAddress to in this.To)
            {
                mime.To.Add(MailboxAddress.Parse(to.Value));
            }
            mime.Date = this.Date;
            mime.Headers.Replace(HeaderId.Subject, this.HeaderEncoding, this.Subject ?? string.Empty);
            foreach (KeyValuePair<string, string> header in _headers)
            {
                mime.Headers.Replace(header.Key, this.HeaderEncoding, header.Value);
            }
            TextPart body = new TextPart(MimeKit.Text.TextFormat.Plain);
            body.SetText(this.ContentEncoding, this.BodyText ?? string.Empty);
            body.ContentTransferEncoding = MimeKit.ContentEncoding.Base64;
            mime.Body = body;
            return mime;
        }
    }

    /// <summary>
    /// SMTP client over MailKit: Open connects, Authenticate signs in, SendMail sends.
    /// </summary>
    public class SmtpClient : IDisposable
    {
        private MailKit.Net.Smtp.SmtpClient _client = new MailKit.Net.Smtp.SmtpClient();

        public SmtpClient(string server, int port, string user, string pwd)
        {
            this.HostName = server;
            this.Port = port;
            this.UserName = user;
            this.Password = pwd;
        }

        public SmtpAuthenticateMode AuthenticateMode { get; set; } = SmtpAuthenticateMode.Auto;
        /// <summary>
        /// The server to connect to.
        /// </summary>
        public string HostName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// An encrypted connection is required: SSL from the start on port 465, STARTTLS on other ports.
        /// </summary>
        public bool Ssl { get; set; }
        /// <summary>
        /// STARTTLS is used when the server offers it.
        /// </summary>
        public bool Tls { get; set; }

        public SmtpConnectionState Open()
        {
            SecureSocketOptions options = SecureSocketOptions.None;
            if (this.Ssl)
            {
                options = this.Port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls;
            }
            else if (this.Tls)
            {
                options = SecureSocketOptions.StartTlsWhenAvailable;
            }
            try
            {
                _client.Connect(this.HostName, this.Port, options);
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
                return SmtpConnectionState.Disconnected;
            }
            return SmtpConnectionState.Connected;
        }

        /// <summary>
        /// Signs in with UserName and Password. A server that offers no sign-in takes mail
        /// without it, so that counts as done.
        /// </summary>
        public bool Authenticate()
        {
            if (!_client.IsConnected)
            {
                return false;
            }
            if (!_client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
            {
                return true;
            }
            try
            {
                _client.Authenticate(this.UserName, this.Password);
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the message; progress(message, bytes sent, total bytes) is called while it goes.
        /// </summary>
        public SendMailResult SendMail(SmtpMessage message, Action<SmtpMessage, long, long> progress)
        {
            try
            {
                _client.Send(message.ToMimeMessage(), default(System.Threading.CancellationToken),
                    new Progress(message, progress));
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
                return new SendMailResult(false);
            }
            return new SendMailResult(true);
        }

        public void Dispose()
        {
            try
            {
                if (_client.IsConnected)
                {
                    _client.Disconnect(true);
                }
            }
            catch (Exception e)
            {
                Diagnostics.Debug.WriteLine(e.Message);
            }
            _client.Dispose();
        }

        private class Progress : ITransferProgress
        {
            private SmtpMessage _message;
            private Action<SmtpMessage, long, long> _report;

            public Progress(SmtpMessage message, Action<SmtpMessage, long, long> report)
            {
                _message = message;
                _report = report;
            }

            public void Report(long bytesTransferred, long totalSize)
            {
                _report?.Invoke(_message, bytesTransferred, totalSize);
            }

            public void Report(long bytesTransferred)
            {
                _report?.Invoke(_message, bytesTransferred, -1);
            }
        }
    }
}
