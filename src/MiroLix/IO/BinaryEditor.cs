using System;
using System.IO;

namespace MiroLix.IO
{
    /// <summary>
    /// Binary data helpers, and reading/writing bytes at given positions of a file.
    /// </summary>
    public class BinaryEditor : IDisposable
    {
        private readonly string _path;
        private FileStream _stream;
        private long _position;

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

        /// <summary>
        /// A file that does not exist yet reads as empty and is created by the first Write.
        /// </summary>
        public BinaryEditor(string path)
        {
            _path = path;
            if (System.IO.File.Exists(path))
            {
                _stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
        }

        /// <summary>
        /// Where the last Read or Write ended.
        /// </summary>
        public long Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// The file's length in bytes (0 while it does not exist).
        /// </summary>
        public long Length
        {
            get { return _stream == null ? 0 : _stream.Length; }
        }

        /// <summary>
        /// Up to length bytes from pos; fewer at the end of the file.
        /// </summary>
        public byte[] Read(long pos, int length)
        {
            if (_stream == null || pos >= _stream.Length)
            {
                _position = pos;
                return new byte[0];
            }
            byte[] buffer = new byte[Math.Min(length, _stream.Length - pos)];
            _stream.Position = pos;
            int read = 0;
            while (read < buffer.Length)
            {
                int n = _stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) break;
                read += n;
            }
            _position = pos + read;
            return read == buffer.Length ? buffer : SubArray(buffer, read);
        }

        /// <summary>
        /// Writes data at pos (the file grows as needed).
        /// </summary>
        public void Write(long pos, byte[] data)
        {
            if (_stream == null)
            {
                _stream = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }
            _stream.Position = pos;
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
            _position = pos + data.Length;
        }

        private static byte[] SubArray(byte[] buffer, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(buffer, result, length);
            return result;
        }

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
