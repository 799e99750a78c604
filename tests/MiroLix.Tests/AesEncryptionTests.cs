/*
 * Checks that AESEncryption turns mixed Japanese and ASCII text back into itself under the same
 * key, and into something else under another key.
 */
using MiroLix.Security.Encryption;
using Xunit;

namespace MiroLix.Tests
{
    public class AesEncryptionTests
    {
        [Fact]
        public void EncryptThenDecryptGivesThePlainTextBack()
        {
            var cipher = AESEncryption.Encrypt("商品リスト ABC", "key-1");
            Assert.Equal("商品リスト ABC", AESEncryption.Decrypt(cipher, "key-1"));
            Assert.NotEqual("商品リスト ABC", AESEncryption.Decrypt(cipher, "key-2"));
        }
    }
}
