/*
 * Holds CSV rows in memory as string arrays. It can parse a file with a quote-aware character
 * scanner or write rows out. In write-through mode the constructor truncates the file, and each
 * Add appends one line under the lock that guards the row list, so lines appear in Add order.
 * flush instead rewrites the file from every held row. Line and Quote format the output;
 * enumeration and Split work on snapshots taken under the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MiroLix.IO
{
    /// <summary>
    /// CSV ファイルの書き込みに失敗したときの例外
    /// </summary>
    public class CsvException : Exception
    {
        public CsvException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// CSV の行（string[]）を保持する。
    /// 読み込み：new CSV(path, 区切り, エンコード)。ファイルが無いときは行なし（例外なし）。
    /// 書き出し：new CSV(列数, 行数, path, true) は Add のたびに 1 行をファイルへ追記する（既定 UTF-8、BOM なし）。
    /// 複数スレッドから Add してよい。
    /// flush(エンコード) は保持している全行でファイルを書き直す。
    /// </summary>
    public class CSV : IEnumerable<string[]>
    {
        private readonly List<string[]> _rows = new List<string[]>();
        private readonly object _lock = new object();
        private readonly string _file = string.Empty;
        /// <summary>
        /// Only the first non-empty separator is kept here, and it is used for writing; parsing
        /// accepts any of them.
        /// </summary>
        private readonly string _separator = ",";
        /// <summary>
        /// True only when writeThrough was asked for and a file path was given.
        /// </summary>
        private readonly bool _writeThrough;
        /// <summary>
        /// Add pads shorter rows to this width, and reading raises it to the widest row.
        /// </summary>
        private int _cols;
        /// <summary>
        /// UTF-8 without a BOM unless an encoding name is given.
        /// </summary>
        private Encoding _encoding = new UTF8Encoding(false);

        /// <summary>
        /// ファイルを読み込む
        /// </summary>
        /// <param name="file">CSV ファイル</param>
        /// <param name="separator">区切り文字</param>
        /// <param name="encoding">エンコード名（例 "Shift_JIS"）</param>
        public CSV(string file, string separator, string encoding)
            : this(file, new string[] { separator }, encoding)
        {
        }

        /// <summary>
        /// ファイルを読み込む。区切りはいずれか一つに合えばよい（例 タブとカンマ）。
        /// 「"」で囲んだ値の中の区切り・改行はそのまま値になり、「""」は「"」になる。空行は読み飛ばす。
        /// </summary>
        public CSV(string file, string[] separators, string encoding)
        {
            _file = file ?? string.Empty;
            _encoding = Encoding.GetEncoding(encoding);
            // Null and empty separators are dropped. If none remain, writing uses "," and parsing
            // splits only on line breaks, so each line becomes one field.
            string[] seps = separators.Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (seps.Length > 0)
            {
                _separator = seps[0];
            }
            // The encoding is resolved before this check, so an unknown encoding name throws even
            // when the file is missing.
            if (_file.Length == 0 || !System.IO.File.Exists(_file))
            {
                return;
            }

            string text = System.IO.File.ReadAllText(_file, _encoding);
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false, rowHasData = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes, a doubled quote adds one quote, a single quote closes the
                    // quoting, and separators and line breaks are kept; for example, "a""b" reads
                    // as a"b.
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                    continue;
                }
                // A quote opens quoting only at the start of a field; for example, ab"c is kept as
                // written.
                if (c == '"' && field.Length == 0)
                {
                    quoted = true;
                    // Marking the row as having data lets a line holding only "" become a row with
                    // one empty value.
                    rowHasData = true;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    // CRLF counts as one break, and a lone CR or LF also ends the row.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    EndRow(row, field, ref rowHasData);
                    continue;
                }
                // Separators are tried in the given order and the first match wins; a longer
                // separator is skipped whole. For example, with tab and comma, a<tab>b,c gives [a,
                // b, c].
                string sep = seps.FirstOrDefault(s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0);
                if (sep != null)
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rowHasData = true;
                    i += sep.Length - 1;
                    continue;
                }
                field.Append(c);
                rowHasData = true;
            }
            // A last line without a trailing newline is still kept.
            EndRow(row, field, ref rowHasData);
        }

        /// <summary>
        /// 空の CSV を作る
        /// </summary>
        /// <param name="cols">列の数</param>
        /// <param name="rows">初めに作る空行の数</param>
        /// <param name="file">書き出し先（"" ならメモリ上だけ）</param>
        /// <param name="writeThrough">true なら作成時にファイルを空にし、Add のたびに追記する</param>
        public CSV(int cols, int rows, string file, bool writeThrough)
        {
            _cols = cols;
            _file = file ?? string.Empty;
            _writeThrough = writeThrough && _file.Length > 0;
            if (_writeThrough)
            {
                // Writing empty text in overwrite mode truncates the file.
                Write(string.Empty, false);
            }
            for (int i = 0; i < rows; i++)
            {
                // Each initial row is padded to cols and, in write-through mode, written out; for
                // example, with 3 columns the line is ",,".
                Add(new string[0]);
            }
        }

        private void EndRow(List<string> row, StringBuilder field, ref bool rowHasData)
        {
            // A blank line has no data, so it adds no row.
            if (rowHasData)
            {
                row.Add(field.ToString());
                _rows.Add(row.ToArray());
                _cols = Math.Max(_cols, row.Count);
            }
            row.Clear();
            field.Clear();
            rowHasData = false;
        }

        /// <summary>
        /// 行数
        /// </summary>
        public int RowCount
        {
            get { lock (_lock) return _rows.Count; }
        }

        /// <summary>
        /// 列数（読み込んだときは一番多い行の列数）
        /// </summary>
        public int ColCount
        {
            get { return _cols; }
        }

        /// <summary>
        /// i 行目（0 から）
        /// </summary>
        public string[] Row(int i)
        {
            lock (_lock) return _rows[i];
        }

        /// <summary>
        /// 行を足す。書き出し先があり writeThrough なら、その行をファイルへ追記する。
        /// </summary>
        /// <param name="row">行（列数より短い行は空欄で埋める。null の値は空欄）</param>
        /// <param name="encoding">追記のエンコード（null なら CSV のエンコード）</param>
        /// <param name="quoteAll">true ならすべての値を「"」で囲んで書く</param>
        public void Add(string[] row, Encoding encoding = null, bool quoteAll = false)
        {
            // Shorter rows are padded, for example ["a"] with 3 columns becomes ["a", "", ""];
            // longer rows are kept as they are.
            if (row.Length < _cols)
            {
                row = row.Concat(Enumerable.Repeat(string.Empty, _cols - row.Length)).ToArray();
            }
            lock (_lock)
            {
                _rows.Add(row);
                if (_writeThrough)
                {
                    // A per-call encoding applies only to this appended line.
                    Write(Line(row, quoteAll), true, encoding);
                }
            }
        }

        /// <summary>
        /// 別の CSV の全行を足す（null は何もしない）
        /// </summary>
        public void AddRange(CSV csv)
        {
            // Adding a CSV to itself is ignored.
            if (csv == null || csv == this)
            {
                return;
            }
            foreach (string[] row in csv)
            {
                Add(row);
            }
        }

        /// <summary>
        /// 行を n 個の CSV に分ける（前から順に、行数の差は 1 以内）。n が 0 以下なら空の配列。
        /// </summary>
        public CSV[] Split(int n)
        {
            if (n <= 0)
            {
                return new CSV[0];
            }
            string[][] rows;
            lock (_lock) rows = _rows.ToArray();
            CSV[] result = new CSV[n];
            int pos = 0;
            for (int i = 0; i < n; i++)
            {
                // The first rows.Length % n parts get one extra row; for example, 10 rows into 3
                // gives 4, 3 and 3. Each part stays in memory and has no file.
                int count = rows.Length / n + (i < rows.Length % n ? 1 : 0);
                result[i] = new CSV(_cols, 0, string.Empty, false);
                result[i]._rows.AddRange(rows.Skip(pos).Take(count));
                pos += count;
            }
            return result;
        }

        /// <summary>
        /// 全行でファイルを書き直す（書き出し先が無いときは何もしない）
        /// </summary>
        /// <param name="encoding">エンコード名（例 "shift_jis"）</param>
        public void flush(string encoding)
        {
            if (_file.Length == 0)
            {
                return;
            }
            lock (_lock)
            {
                // The new encoding replaces the stored one, so later appends use it too.
                _encoding = Encoding.GetEncoding(encoding);
                StringBuilder text = new StringBuilder();
                foreach (string[] row in _rows)
                {
                    text.Append(Line(row, false));
                }
                // Overwrite mode replaces the whole file, and every line ends with CRLF.
                Write(text.ToString(), false);
            }
        }

        private string Line(string[] row, bool quoteAll)
        {
            return string.Join(_separator, row.Select(v => Quote(v ?? string.Empty, quoteAll))) + "\r\n";
        }

        private string Quote(string value, bool quoteAll)
        {
            // For example, with ",", a,b is written as "a,b" and say "hi" as "say ""hi""".
            if (quoteAll || value.Contains(_separator) || value.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        private void Write(string text, bool append, Encoding encoding = null)
        {
            try
            {
                // IO, permission, path and unsupported-format errors are wrapped in a CsvException
                // that names the file; other exceptions pass through.
                using (StreamWriter writer = new StreamWriter(_file, append, encoding ?? _encoding))
                {
                    writer.Write(text);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new CsvException(String.Format("CSV ファイルに書き込めません: {0}", _file), ex);
            }
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            string[][] rows;
            // Enumerating a snapshot means a concurrent Add does not disturb a running foreach.
            lock (_lock) rows = _rows.ToArray();
            return ((IEnumerable<string[]>)rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
