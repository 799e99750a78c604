/*
 * Reads an INI file once, in the constructor, into a case-insensitive map from section names to
 * case-insensitive key/value maps. After that, the indexer only looks values up in that map, so
 * changes made to the file later are not seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MiroLix.IO
{
    /// <summary>
    /// INI ファイルの読み込み（マネージドコード。Mono には kernel32 の INI 関数が無い）。
    /// ファイル、セクション、キーが無いときは "" を返す。
    /// </summary>
    public class Ini
    {
        private readonly Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <param name="path">INI ファイルのパス</param>
        /// <param name="writable">呼び出し元との互換のため（読み込みのみ）</param>
        public Ini(string path, bool writable = false)
        {
            // A missing file leaves the map empty, so every lookup through the indexer gives "".
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            // Holds the section being filled. It stays null until the first header, so key lines
            // that come before any header are dropped.
            Dictionary<string, string> section = null;
            foreach (string raw in System.IO.File.ReadAllLines(path, Encoding.Default))
            {
                string line = raw.Trim();
                // Lines are trimmed first, so indented comments and lines holding only spaces are
                // skipped too.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header, such as "[a]" after "[A]", reuses the existing map, so
                    // the two blocks merge into one section.
                    if (!_sections.TryGetValue(name, out section))
                    {
                        _sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                // The check eq > 0 drops lines with no '=' and lines with an empty name, such as
                // "=x". Only the first '=' splits the line, so "k=a=b" stores "a=b" under "k". A
                // repeated key keeps its last value.
                if (section != null && eq > 0)
                {
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>
        /// 値を返す。無いときは ""。
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                Dictionary<string, string> values;
                string value;
                // Both lookups ignore case, so a missing section and a missing key both end in "".
                if (_sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
                {
                    return value;
                }
                return string.Empty;
            }
        }
    }
}
