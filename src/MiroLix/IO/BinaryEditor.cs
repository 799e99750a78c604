using System.IO;

namespace MiroLix.IO
{
    /// <summary>
    /// Binary data helpers.
    /// </summary>
    public class BinaryEditor
    {
        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        public static byte[] ReadBinaryData(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
