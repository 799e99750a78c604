using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MiroLix.IO
{
    /// <summary>
    /// CSV の書き出し。writeThrough が true でパスがあるときは、Add の度にその行をファイルへ追記する
    /// （ファイルは作成時に空にする）。複数スレッドから Add してよい。今の呼び出し元が使う分だけ。
    /// </summary>
    public class CSV
    {
        private readonly object _lock = new object();
        private readonly int _cols;
        private readonly string _path;
        private readonly bool _writeThrough;

        /// <param name="cols">列の数（短い行は空欄で埋める）</param>
        /// <param name="rows">初期状態で作成する空行の数</param>
        /// <param name="path">書き出すファイル（"" ならメモリ上のみ）</param>
        /// <param name="writeThrough">Add の度にファイルへ追記するか</param>
        public CSV(int cols, int rows, string path, bool writeThrough)
        {
            _cols = cols;
            _path = path;
            _writeThrough = writeThrough && !string.IsNullOrEmpty(path);
            if (_writeThrough)
            {
                System.IO.File.WriteAllText(path, string.Empty);
            }
            for (int i = 0; i < rows; i++)
            {
                Add(new string[0]);
            }
        }

        /// <summary>
        /// 行を加える。
        /// </summary>
        /// <param name="row">値（null は空欄）</param>
        /// <param name="encoding">追記するときの文字コード（null なら UTF-8、BOM なし）</param>
        /// <param name="quoteAll">すべての値を "" で囲むか（false なら必要な値だけ）</param>
        public void Add(string[] row, Encoding encoding = null, bool quoteAll = false)
        {
            string[] values = row.Concat(Enumerable.Repeat(string.Empty, Math.Max(0, _cols - row.Length))).ToArray();
            string line = string.Join(",", values.Select(v => Quote(v ?? string.Empty, quoteAll))) + "\r\n";
            lock (_lock)
            {
                if (_writeThrough)
                {
                    using (FileStream stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.Read))
                    {
                        byte[] bytes = (encoding ?? Encoding.UTF8).GetBytes(line);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        private static string Quote(string value, bool always)
        {
            if (always || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }
}
