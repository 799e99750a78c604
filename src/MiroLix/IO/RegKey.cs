/*
 * Reads and writes values in a key under Software\MiroLix in the current user's hive. Every access
 * opens the key afresh through Open and closes it again, so no registry handle is held between
 * calls. The indexer converts values to and from the requested RegistryValueKind. When a secret is
 * set, ExpandString values go through AESEncryption: Encrypt2Base64 on write and Decrypt on read.
 * SubKey and Remove use the same hive, path and secret.
 */
using System;
using Microsoft.Win32;
using MiroLix.Security.Encryption;

namespace MiroLix.IO
{
    /// <summary>
    /// レジストリの場所
    /// </summary>
    public enum RegType
    {
        CurrentUser,
    }

    /// <summary>
    /// Software\MiroLix\(path) のレジストリキー（無ければ作成）を扱います。
    /// secret が空でなければ ExpandString の値はそれを鍵に AES で暗号化して保存します。
    /// </summary>
    public class RegKey
    {
        private const string Root = @"Software\MiroLix";
        private readonly RegType _type;
        private readonly bool _writable;
        private readonly string _path;
        /// <summary>
        /// An empty secret stores ExpandString values as plain text; a null secret is kept as "".
        /// </summary>
        private readonly string _secret;

        /// <param name="type">レジストリの場所</param>
        /// <param name="writable">書き込み可</param>
        /// <param name="path">Software\MiroLix からの相対パス（AbsultPath も可）</param>
        /// <param name="secret">ExpandString の値を暗号化する鍵（空なら平文）</param>
        public RegKey(RegType type, bool writable, string path, string secret = "")
        {
            _type = type;
            _writable = writable;
            // The prefix check ignores case. A path that already starts with the root is kept, so
            // one key's AbsultPath can be passed back without doubling the prefix, while "App"
            // becomes Software\MiroLix\App.
            _path = path.StartsWith(Root + @"\", StringComparison.OrdinalIgnoreCase) ? path : Root + @"\" + path;
            _secret = secret ?? "";
            if (writable)
            {
                // A writable key is opened once here so that it is created at once, before any
                // value is written.
                using (Open()) { }
            }
        }

        /// <summary>
        /// ハイブからのパス。そのままコンストラクタに渡せます。
        /// </summary>
        public string AbsultPath
        {
            get { return _path; }
        }

        public string[] SubKeyNames
        {
            get
            {
                using (RegistryKey key = Open())
                {
                    // When the key doesn't exist, read-only Open returns null, and this gives an
                    // empty array instead of throwing.
                    return key == null ? new string[0] : key.GetSubKeyNames();
                }
            }
        }

        /// <summary>
        /// 無い値は null、QWord は long で返します。値は kind に合わせて変換して保存します。
        /// </summary>
        public object this[string name, RegistryValueKind kind]
        {
            get
            {
                using (RegistryKey key = Open())
                {
                    // DoNotExpandEnvironmentNames returns ExpandString data as stored, so %VAR%
                    // text and encrypted text reach the later steps unchanged.
                    object value = key == null ? null : key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (value == null)
                    {
                        return null;
                    }
                    switch (kind)
                    {
                        case RegistryValueKind.QWord:
                            // Values are converted to the kind asked for, not the kind stored, so
                            // a DWord read as QWord comes back as a long. Text that isn't numeric
                            // throws FormatException here.
                            return Convert.ToInt64(value);
                        case RegistryValueKind.DWord:
                            return Convert.ToInt32(value);
                        case RegistryValueKind.ExpandString:
                            if (_secret.Length == 0)
                            {
                                return value.ToString();
                            }
                            try
                            {
                                // A FormatException thrown while decrypting gives null, the same
                                // as a missing value; other exceptions reach the caller.
                                return AESEncryption.Decrypt(value.ToString(), _secret);
                            }
                            catch (FormatException)
                            {
                                return null;
                            }
                        default:
                            // Other kinds, such as String, come back as the object the registry
                            // gives.
                            return value;
                    }
                }
            }
            set
            {
                object data;
                switch (kind)
                {
                    case RegistryValueKind.QWord:
                        // Conversion happens before the key is opened, so a value that can't be
                        // converted throws without touching the registry.
                        data = Convert.ToInt64(value);
                        break;
                    case RegistryValueKind.DWord:
                        data = Convert.ToInt32(value);
                        break;
                    case RegistryValueKind.ExpandString:
                        // Encrypted text is stored with the ExpandString kind. Reading it back as
                        // plain text needs ExpandString and the same secret.
                        data = _secret.Length == 0 ? Convert.ToString(value) : AESEncryption.Encrypt2Base64(Convert.ToString(value), _secret);
                        break;
                    case RegistryValueKind.String:
                        data = Convert.ToString(value);
                        break;
                    default:
                        data = value;
                        break;
                }
                using (RegistryKey key = Open())
                {
                    // Writing needs a RegKey made with writable true. Otherwise Open gives a
                    // read-only key or null, and SetValue throws.
                    key.SetValue(name, data, kind);
                }
            }
        }

        /// <summary>
        /// 同じ場所・秘密鍵のサブキー
        /// </summary>
        internal RegKey SubKey(string name)
        {
            // The child keeps the same hive, writable flag and secret, so a writable child is
            // created at once by its constructor.
            return new RegKey(_type, _writable, _path + @"\" + name, _secret);
        }

        /// <summary>
        /// キーをサブキーごと削除します
        /// </summary>
        public static void Remove(RegKey key)
        {
            // Passing false makes DeleteSubKeyTree do nothing when the key is absent, instead of
            // throwing.
            Hive(key._type).DeleteSubKeyTree(key._path, false);
        }

        private RegistryKey Open()
        {
            // CreateSubKey opens the key, or creates it when missing. OpenSubKey gives null when
            // the key is absent.
            return _writable ? Hive(_type).CreateSubKey(_path) : Hive(_type).OpenSubKey(_path, false);
        }

        private static RegistryKey Hive(RegType type)
        {
            // The only RegType, CurrentUser, maps to Registry.CurrentUser.
            return Registry.CurrentUser;
        }
    }
}
