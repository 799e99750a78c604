using System.Xml;
using MiroLix.Security.Encryption;

namespace MiroLix.IO
{
    /// <summary>
    /// An XML document kept encrypted with AESEncryption; it is read with the key it was
    /// encrypted with. A wrong key gives no XML, so the constructor throws an XmlException.
    /// </summary>
    public class SecureXml : XmlDocument
    {
        public SecureXml(string path, string key)
            : this(System.IO.File.ReadAllBytes(path), key)
        {
        }

        public SecureXml(byte[] data, string key)
        {
            this.LoadXml(AESEncryption.Decrypt(data, key));
        }
    }
}
