/*
 * Checks that RegistrationForm reports no licence when there is no licence file, and when the file
 * lists only device ids that match no network card. The constructor creates a new temporary
 * directory and makes it current, so a licence file written by name lands there. Dispose restores
 * the old directory and deletes the temporary one.
 */
using System;
using System.IO;
using MiroLix.Security;
using MiroLix.Security.Encryption;
using MiroLix.WinForm;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// The licence check's refusal paths only; no valid licence file is made.
    /// </summary>
    public class RegistrationTests : IDisposable
    {
        private const string Key = "registration-test-key";
        private readonly string _cwd = Environment.CurrentDirectory;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "reg-" + Guid.NewGuid().ToString("N"));

        public RegistrationTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.CurrentDirectory = _dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _cwd;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void NoLicenceFileGivesNoLicence()
        {
            using (var reg = new RegistrationForm(Key))
            {
                Assert.False(reg.HaveLicense);
            }
        }

        [Fact]
        public void DeviceIdsMatchingNoMacGiveNoLicence()
        {
            // All-zero (the loopback's) and broadcast addresses belong to no network card.
            Assert.DoesNotContain("FFFFFFFFFFFF", MacAddress.GetNics());
            // The file is encrypted with the same key the form receives, so it loads and both
            // Device nodes are counted, yet neither id matches a card.
            File.WriteAllBytes("registedLicense.lic", AESEncryption.Encrypt(
                "<License><Device id=\"00-00-00-00-00-00\"/><Device id=\"FF:FF:FF:FF:FF:FF\"/></License>", Key));
            using (var reg = new RegistrationForm(Key))
            {
                Assert.False(reg.HaveLicense);
                Assert.Equal(2, reg.LicenseFile.SelectNodes(".//Device[@id]").Count);
            }
        }
    }
}
