/*
 * Encrypts and decrypts text with Rijndael in CBC mode, using a key derived from a password.
 * Encrypt turns UTF-8 text into cipher bytes, and Encrypt2Base64 wraps that result in Base64. The
 * two Decrypt overloads reverse this, and the string overload decodes Base64 first. A round trip
 * works only when both sides pass the same Salt, HashAlgorithm, PasswordIterations, InitialVector
 * and KeySize, since these fix the key and IV.
 */
using System;
using System.Linq;
using System.Text;

using System.Security;
using System.Security.Cryptography;
using System.IO;

namespace MiroLix {
  namespace Security {
    namespace Encryption {
      public static class AESEncryption {
        public static byte[] Encrypt(string PlainText, string Password, string Salt = "SALT_PLACEHOLDER", string HashAlgorithm = "SHA1", int PasswordIterations = 2, string InitialVector = "IV_PLACEHOLDER_17", int KeySize = 256) {
          if (string.IsNullOrEmpty(PlainText)) {
            // Null or empty text yields a one-byte array rather than ciphertext; a single byte
            // cannot be decrypted, so Decrypt returns an empty string for it.
            return new byte[1];
          }

          // The ASCII bytes of InitialVector become the IV and must match the block size, 16 bytes
          // by default, or CreateEncryptor throws.
          var initialVectorBytes = Encoding.ASCII.GetBytes(InitialVector);
          var saltValueBytes = Encoding.ASCII.GetBytes(Salt);
          var plainTextBytes = Encoding.UTF8.GetBytes(PlainText);
          var password = new PasswordDeriveBytes(Password, saltValueBytes, HashAlgorithm, PasswordIterations);
          // KeySize is in bits, so the default 256 asks the derivation for 32 key bytes.
          var keyBytes = password.GetBytes(KeySize / 8);
          var symmetricKey = new RijndaelManaged();

          symmetricKey.Mode = CipherMode.CBC;

          byte[] cipherTextBytes = null;

          using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initialVectorBytes)) {
            using (var memoryStream = new MemoryStream()) {
              var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

              cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
              // FlushFinalBlock pads and writes the last partial block; without it the output
              // would lack its final block.
              cryptoStream.FlushFinalBlock();

              cipherTextBytes = memoryStream.ToArray();
            }
          }

          symmetricKey.Clear();

          return cipherTextBytes;
        }

        public static string Encrypt2Base64(string PlainText, string Password, string Salt = "SALT_PLACEHOLDER", string HashAlgorithm = "SHA1", int PasswordIterations = 2, string InitialVector = "IV_PLACEHOLDER_17", int KeySize = 256) {
          return Convert.ToBase64String(Encrypt(PlainText, Password, Salt, HashAlgorithm, PasswordIterations, InitialVector, KeySize));
        }

        public static string Decrypt(string CipherText, string Password, string Salt = "SALT_PLACEHOLDER", string HashAlgorithm = "SHA1", int PasswordIterations = 2, string InitialVector = "IV_PLACEHOLDER_17", int KeySize = 256) {
          // Malformed Base64 throws here, outside the catch in the byte overload.
          return Decrypt(Convert.FromBase64String(CipherText), Password, Salt, HashAlgorithm, PasswordIterations, InitialVector, KeySize);
        }

        public static string Decrypt(byte[] CipherBytes, string Password, string Salt = "SALT_PLACEHOLDER", string HashAlgorithm = "SHA1", int PasswordIterations = 2, string InitialVector = "IV_PLACEHOLDER_17", int KeySize = 256) {
          var plainText = string.Empty;

          // A wrong password, salt or IV usually surfaces as a padding error, and the empty catch
          // turns any such failure, including a null array, into an empty result.
          try {
            if (CipherBytes.Length == 0) {
              return "";
            }
            var initialVectorBytes = Encoding.ASCII.GetBytes(InitialVector);
            var saltValueBytes = Encoding.ASCII.GetBytes(Salt);
            var password = new PasswordDeriveBytes(Password, saltValueBytes, HashAlgorithm, PasswordIterations);
            var keyBytes = password.GetBytes(KeySize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;

            // Padded ciphertext is never shorter than its plaintext, so a buffer of the cipher
            // length is enough, and byteCount trims it to what was read.
            var plainTextBytes = new byte[CipherBytes.Length];
            var byteCount = 0;

            using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initialVectorBytes)) {
              using (var memoryStream = new MemoryStream(CipherBytes)) {
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                byteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
              }
            }
            symmetricKey.Clear();
            plainText = Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);
          } catch {
          }
          return plainText;
        }
      }
    }
  }
}
