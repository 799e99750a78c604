/*
 * Checks the encrypted notice path. A local notice server serves an AES-encrypted XML notice, and
 * ServerContact decrypts it with the key and asks ShouldShowMsgFunc whether to show it. The
 * returned message ends up as the text of btnMsg. SecureXml is also checked on its own: the right
 * key gives the document, and a wrong key throws XmlException.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using MiroLix.IO;
using MiroLix.Security.Encryption;
using MiroLix.WinForm;
using Xunit;

namespace MiroLix.Tests
{
    public class NoticeTests
    {
        [Fact]
        public void ServerContactShowsTheFlaggedNotice()
        {
            const string key = "notice-test-key";
            byte[] notice = AESEncryption.Encrypt("<Notice show=\"true\"><Message>Trial copy: please register</Message></Notice>", key);
            using (var server = new Stubs.NoticeServer(notice))
            using (var form = new Form())
            {
                var contact = new ServerContact { Dock = DockStyle.Fill };
                contact.ShouldShowMsgFunc = (SecureXml xml, out string message) =>
                {
                    message = xml.SelectSingleNode("/Notice/Message").InnerText;
                    return xml.DocumentElement.GetAttribute("show") == "true";
                };
                form.Controls.Add(contact);
                form.Show();
                contact.Start(server.Uri, key);
                var btnMsg = contact.Controls.Find("btnMsg", true)[0];
                var clock = Stopwatch.StartNew();
                // Messages are pumped every 20 ms for up to 15 seconds, since the button text
                // changes only after the fetch and only while the UI loop runs.
                while (btnMsg.Text != "Trial copy: please register" && clock.ElapsedMilliseconds < 15000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal("Trial copy: please register", btnMsg.Text);
                contact.Stop();
            }
        }

        [Fact]
        public void SecureXmlThrowsOnAWrongKey()
        {
            byte[] data = AESEncryption.Encrypt("<Notice show=\"true\"/>", "right-key");
            Assert.Equal("Notice", new SecureXml(data, "right-key").DocumentElement.Name);
            Assert.Throws<XmlException>(() => new SecureXml(data, "wrong-key"));
        }
    }
}
