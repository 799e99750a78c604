/*
 * Manages CSV output column templates, each stored as one registry subkey. A Template is
 * immutable. An update builds a new instance with the same Key through With and writes it back
 * over its subkey with Write, the mirror of GetTemplate. TemplateList loads the subkeys sorted by
 * name and rebuilds a Template from the registry on every index. It names new subkeys from UTC
 * ticks and finds templates by their stored Key value, not by subkey name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using MiroLix.IO;

namespace MiroLix.AppExt.Base.Forms
{
    /// <summary>
    /// 列テンプレート
    /// </summary>
    public interface ITemplate
    {
        string Key { get; }
        string Name { get; }
        Color HexColor { get; }
        string[] AllColumns { get; }
        /// <summary>
        /// 出力する列の AllColumns での位置
        /// </summary>
        int[] OutputColumns { get; }
    }

    /// <summary>
    /// The public constructor gives each new template a fresh braced GUID string as its Key.
    /// </summary>
    public class Template : ITemplate
    {
        public string Key { get; private set; }
        public string Name { get; private set; }
        public Color HexColor { get; private set; }
        public string[] AllColumns { get; private set; }
        public int[] OutputColumns { get; private set; }

        /// <summary>
        /// 新しいキーでテンプレートを作ります
        /// </summary>
        public Template(string name, int argb, string[] all, int[] output)
            : this(Guid.NewGuid().ToString("B"), name, argb, all, output)
        {
        }

        private Template(string key, string name, int argb, string[] all, int[] output)
        {
            Key = key;
            Name = name;
            HexColor = Color.FromArgb(argb);
            AllColumns = all;
            OutputColumns = output;
        }

        /// <summary>
        /// テンプレートのキーの形式か（null は false）
        /// </summary>
        public static bool CheckTemplateKey(string key)
        {
            Guid guid;
            // The "B" format accepts only the braced 38-character form; a GUID with dashes but no
            // braces fails.
            return key != null && Guid.TryParseExact(key, "B", out guid);
        }

        /// <summary>
        /// レジストリのキーからテンプレートを読みます
        /// </summary>
        public static Template GetTemplate(RegKey key)
        {
            // Missing values fall back to empty strings, color 0, no columns and no output
            // positions. OutputColumns is stored as a comma list, and empty entries are dropped,
            // so "0,,2" reads as [0, 2].
            string output = key["OutputColumns", RegistryValueKind.String] as string ?? "";
            return new Template(
                key["Key", RegistryValueKind.ExpandString] as string ?? "",
                key["Name", RegistryValueKind.String] as string ?? "",
                (int)(key["Color", RegistryValueKind.DWord] ?? 0),
                key["AllColumns", RegistryValueKind.MultiString] as string[] ?? new string[0],
                output.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
        }

        internal void Write(RegKey key)
        {
            key["Key", RegistryValueKind.ExpandString] = Key;
            key["Name", RegistryValueKind.String] = Name;
            key["Color", RegistryValueKind.DWord] = HexColor.ToArgb();
            key["AllColumns", RegistryValueKind.MultiString] = AllColumns;
            // Written with the same value names and kinds that GetTemplate reads, and joined by
            // commas so it splits back into the same positions.
            key["OutputColumns", RegistryValueKind.String] = string.Join(",", OutputColumns);
        }

        internal Template With(string name, int argb, string[] all, int[] output)
        {
            // Keeping Key is what lets an updated template overwrite its own entry.
            return new Template(Key, name, argb, all, output);
        }
    }

    /// <summary>
    /// Root の下にサブキー 1 つずつ置いたテンプレートの一覧。リストとレジストリの順は揃えます。
    /// Root の "Value" に現在のテンプレートのキーを置きます（呼び出し側）。
    /// </summary>
    public class TemplateList : List<RegKey>
    {
        public RegKey Root { get; private set; }

        public TemplateList(RegKey root)
        {
            Root = root;
            // サブキー名は作成順の番号なので、並べ替えれば追加した順になります
            foreach (string sub in root.SubKeyNames.OrderBy(s => s, StringComparer.Ordinal))
            {
                Add(root.SubKey(sub));
            }
        }

        /// <summary>
        /// Hides the base indexer. Each read rebuilds a Template from the registry, so the result
        /// is a snapshot of the stored values.
        /// </summary>
        public new Template this[int index]
        {
            get { return Template.GetTemplate(base[index]); }
        }

        public void AddTemplate(Template template)
        {
            // The name is the tick count as 19 zero-padded digits, so an ordinal sort matches
            // numeric order; for example, 638000000000000000 becomes "0638000000000000000". If
            // that name is taken, the number is increased by one until it is free.
            long number = DateTime.UtcNow.Ticks;
            string[] names = Root.SubKeyNames;
            while (names.Contains(number.ToString("D19")))
            {
                number++;
            }
            RegKey key = Root.SubKey(number.ToString("D19"));
            template.Write(key);
            Add(key);
        }

        /// <returns>更新したテンプレート。キーが無ければ null</returns>
        public Template UpdateTemplate(string key, string name, int argb, string[] all, int[] output)
        {
            // Matches on the stored Key value; a null key matches nothing, and if keys repeat, the
            // first match wins.
            int index = FindIndex(t => key != null && key.Equals(t["Key", RegistryValueKind.ExpandString] as string));
            if (index < 0)
            {
                return null;
            }
            Template template = this[index].With(name, argb, all, output);
            template.Write(base[index]);
            return template;
        }

        public void DeleteTemplate(string key)
        {
            int index = FindIndex(t => key != null && key.Equals(t["Key", RegistryValueKind.ExpandString] as string));
            if (index >= 0)
            {
                // The subkey is removed first and then the list entry, so the list and the
                // registry keep the same entries.
                RegKey.Remove(base[index]);
                RemoveAt(index);
            }
        }
    }
}
