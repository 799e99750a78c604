/*
 * Exercises the SMTP client and the mail setting forms against a local aiosmtpd server run through
 * python3. The server's printed output is parsed to count and inspect the messages it receives.
 * LocalSmtpServer picks a free loopback port, starts the process and polls the port until it
 * accepts a connection. One test sends a UTF-8 mail and decodes its subject and base64 body from
 * that output. Another checks the settings form's connection test on the right port and on a wrong
 * one. The last checks that automatic notices send nothing without a licence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiroLix.Net.Mail;
using MiroLix.Net.Smtp;
using MiroLix.WinForm.Mail;
using System.Windows.Forms;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on a free port of 127.0.0.1; what it receives is printed (Debugging handler).
    /// </summary>
    internal sealed class LocalSmtpServer : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public LocalSmtpServer()
        {
            Port = FreePort();
            _process = new Process { StartInfo = new ProcessStartInfo("/usr/bin/python3",
                "-u -m aiosmtpd -n -l 127.0.0.1:" + Port)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // Output lines arrive on another thread, hence the lock. The null Data at end of
            // stream only appends an empty line.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
            // Up to 100 tries, 100 ms apart, give the server about 10 seconds to start listening,
            // and the first successful connect returns at once.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("aiosmtpd did not start");
        }

        public int Port { get; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        /// <summary>Waits until n messages have arrived (or 5 s) and gives the output.</summary>
        public string WaitForMessages(int n)
        {
            // Polls every 100 ms for at most 50 rounds, then returns whatever has arrived, even if
            // fewer than n messages did.
            for (int i = 0; i < 50 && CountMessages() < n; i++) Thread.Sleep(100);
            return Output;
        }

        /// <summary>
        /// One message is counted for each output line that contains END MESSAGE.
        /// </summary>
        public int CountMessages() => Output.Split('\n').Count(l => l.Contains("END MESSAGE"));

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is released again before
            // it is returned.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the process has already exited, and the
            // exception is ignored so that the process is still disposed.
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }

    public class MailTests
    {
        [Fact]
        public void SmtpClientSendsAMailThatArrives()
        {
            using (var server = new LocalSmtpServer())
            using (var sc = new SmtpClient("127.0.0.1", server.Port, "", ""))
            {
                sc.UserName = "user";
                sc.Password = "pwd";
                sc.Tls = true;
                Assert.Equal(SmtpConnectionState.Connected, sc.Open());
                Assert.True(sc.Authenticate());
                var msg = new SmtpMessage { From = "me@example.test", Subject = "進捗 report", BodyText = "3 件 exported" };
                msg.ContentEncoding = msg.HeaderEncoding = Encoding.UTF8;
                msg.To.Add(new MailAddress("you@example.test"));
                long reported = 0;
                Assert.True(sc.SendMail(msg, (m, sent, total) => reported = sent).SendSuccessful);
                Assert.True(reported > 0);

                string got = server.WaitForMessages(1);
                Assert.Contains("To: you@example.test", got);
                // The non-ASCII subject word must be sent as a UTF-8 base64 encoded word, while
                // the ASCII word stays plain.
                Assert.Contains("Subject: =?utf-8?b?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("進捗")) + "?= report", got);
                string body = got.Substring(got.IndexOf("Content-Transfer-Encoding: base64"));
                // The body is the first non-blank line after the blank line that follows the
                // base64 transfer-encoding header, skipping any X- lines the server adds.
                body = body.Split('\n').SkipWhile(l => l.Trim().Length > 0).Skip(1).First(l => l.Trim().Length > 0 && !l.StartsWith("X-"));
                Assert.Equal("3 件 exported", Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim())));
            }
        }

        private static MailSmtpSettingForm AccountOn(int port)
        {
            var form = new MailSmtpSettingForm();
            T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true)[0];
            Find<TextBox>("txtFrom").Text = "me@example.test";
            Find<TextBox>("txtSmtpServer").Text = "127.0.0.1";
            Find<TextBox>("txtUser").Text = "user";
            Find<TextBox>("txtPwd").Text = "pwd";
            Find<NumericUpDown>("numPort").Value = port;
            return form;
        }

        [Fact]
        public void TestConnectionPassesOnTheServerAndIsRefusedOnAWrongPort()
        {
            using (var server = new LocalSmtpServer())
            using (var form = AccountOn(server.Port))
            {
                Assert.True(form.Confirm(true));
                ((NumericUpDown)form.Controls.Find("numPort", true)[0]).Value = LocalSmtpServer.FreePort();
                Assert.False(form.Confirm(true));
            }
        }

        [Fact]
        public void AutoMailNoticeIsRefusedWithoutALicence()
        {
            // The test depends on no licence being present and fails at once if one is.
            Assert.False(MailSmtpSettingForm.HaveLicense);
            using (var server = new LocalSmtpServer())
            using (var account = AccountOn(server.Port))
            {
                account.SaveSetting();
                var saidBefore = Console.Out;
                var said = new StringWriter();
                Console.SetOut(said);
                try
                {
                    using (var auto = new AutoMailForm())
                    {
                        ((CheckBox)auto.Controls.Find("chkAgreement", true)[0]).Checked = true;
                        ((ComboBox)auto.Controls.Find("cmbInterval", true)[0]).SelectedIndex = 2;
                        Assert.True(auto.Confirm());
                        auto.StartNotify("3 items exported");
                        auto.StopNotify("done");
                        ((CheckBox)auto.Controls.Find("chkAgreement", true)[0]).Checked = false;
                        auto.SaveSetting();
                    }
                }
                finally
                {
                    Console.SetOut(saidBefore);
                    // ClearSetting runs in finally, so the saved account is removed even if the
                    // notice steps throw.
                    account.ClearSetting();
                }
                // Combo index 2 appears as an interval of 120 minutes in the printed notice.
                Assert.Contains("a mail will be sent to me@example.test every 120 minutes", said.ToString());
                // The short wait gives any mail that was sent time to arrive before the count must
                // be zero.
                Thread.Sleep(300);
                Assert.Equal(0, server.CountMessages());
            }
        }
    }
}
