/*
 * Looks up IME reverse-conversion candidates for text and sorts single characters or surrogate
 * pairs into hiragana, katakana or kanji by UTF-16 code ranges. Reverse takes the window's input
 * context and the current thread's keyboard layout, and calls ImmGetConversionList twice: first
 * for the size, then for the data. It then decodes the candidate bytes with the system ANSI code
 * page. The classifiers keep no state, and IsKatakana repeats the fullwidth and halfwidth ranges
 * rather than calling the other two methods.
 */
using System;
using System.Runtime.InteropServices;

using System.Text;

namespace MiroLix.IO.Convertion
{
    /// <summary>
    /// 単語の変換を行うクラス
    /// </summary>
    public static class Words
    {
        /// <summary>
        /// 変換候補を返す
        /// </summary>
        /// <param name="AText">元のひらがな</param>
        /// <param name="wnd">現在のウィンドウのハンドル</param>
        /// <returns>変換候補</returns>
        public static string Reverse(string AText, IntPtr wnd)
        {
            // コンテキストを取得
            IntPtr hImc = ImmGetContext(wnd);

            // キーボードレイアウトのハンドルを取得
            IntPtr hKl = GetKeyboardLayout(0);

            // 候補リストを取得 / 長さを取得
            CANDIDATELIST cl = new CANDIDATELIST();
            // Called with IntPtr.Zero and 0, the API only reports how many bytes the candidate
            // list needs.
            int length = ImmGetConversionList(hKl, hImc, AText, IntPtr.Zero, 0, GCL_REVERSECONVERSION);
            // Marshal.SizeOf(cl) is seven ints, 28 bytes, so a shorter answer, 0 included, has no
            // header to read and gives an empty string after the context is released.
            if (length < Marshal.SizeOf(cl))
            {
                ImmReleaseContext(wnd, hImc);
                return string.Empty;
            }

            // メモリ確保
            IntPtr candidateList = Marshal.AllocHGlobal(length);

            // 候補リストを取得 / バイト配列にする
            ImmGetConversionList(hKl, hImc, AText, candidateList, length, GCL_REVERSECONVERSION);

            // 構造体に変換
            Marshal.PtrToStructure(candidateList, cl);

            // バイト配列に変換
            byte[] buf = new byte[length];
            // The block is copied to managed memory before the unmanaged buffer is freed, so every
            // later read uses buf or cl.
            Marshal.Copy(candidateList, buf, 0, length);
            Marshal.FreeHGlobal(candidateList);

            // オフセットの取得
            int start = cl.dwOffset;
            // Decoding starts at the first candidate's offset; with length 40 and dwOffset 28, 9
            // bytes from index 28 are read. DllImport without CharSet marshals strings as ANSI,
            // which is why Encoding.Default decodes them.
            string result = Encoding.Default.GetString(buf, start, buf.Length - start - 3);

            // コンテキストを解放
            ImmReleaseContext(wnd, hImc);
            return result;
        }

        /// <summary>
        /// ひらがなかどうかを返す
        /// </summary>
        /// <param name="c">文字</param>
        /// <returns>結果</returns>
        public static bool IsHiragana(char c)
        {
            // 0x30FC, 0x30A0 and 0x3099–0x309C return true here and also from IsFullwidthKatakana
            // and IsKatakana.
            if ((0x3041 <= c && c <= 0x309f) || c == 0x30fc || c == 0x30a0)
                return true;
            return false;
        }

        /// <summary>
        /// 全角カタカナかどうかを返す
        /// </summary>
        /// <param name="c">文字</param>
        /// <returns>結果</returns>
        public static bool IsFullwidthKatakana(char c)
        {
            if ((0x30a0 <= c && c <= 0x30ff) ||
                (0x31f0 <= c && c <= 0x31ff) ||
                (0x3099 <= c && c <= 0x309c))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 半角カタカナかどうかを返す
        /// </summary>
        /// <param name="c">文字</param>
        /// <returns>結果</returns>
        public static bool IsHalfwidthKatakana(char c)
        {
            if (0xFF65 <= c && c <= 0xFF9F)
                return true;

            return false;
        }

        /// <summary>
        /// カタカナかどうかを返す
        /// </summary>
        /// <param name="c">文字</param>
        /// <returns>結果</returns>
        public static bool IsKatakana(char c)
        {
            // The union of the fullwidth and halfwidth ranges, so this is true exactly when either
            // of those methods is.
            if ((0x30A0 <= c && c <= 0x30FF) ||
                (0x31F0 <= c && c <= 0x31FF) ||
                (0x3099 <= c && c <= 0x309C) ||
                (0xFF65 <= c && c <= 0xFF9F))
                return true;
            return false;
        }

        /// <summary>
        /// 漢字かどうかを返す
        /// </summary>
        /// <param name="c">文字</param>
        /// <returns>結果</returns>
        public static bool IsKanji(char c)
        {
            // 外字、漢字拡張Bは対象外
            if ((0x4E00 <= c && c <= 0x9FCF) ||
                (0xF900 <= c && c <= 0xFAFF) ||
                (0x3400 <= c && c <= 0x4DBF))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 漢字かどうかを返す
        /// </summary>
        /// <param name="s">文字列</param>
        /// <param name="index">インデックス</param>
        /// <returns>結果</returns>
        public static bool IsKanji(string s, int index)
        {
            // Only an index past the end is checked; a negative index throws
            // IndexOutOfRangeException at s[index].
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            if (s.Length <= index)
            {
                throw new ArgumentException("index が s 内にない位置です。");
            }

            char c = s[index];
            if (Char.IsHighSurrogate(c)) // High Surrogate が s 内の最後の文字か?
            {
                // A high surrogate in the last position has no pair to test and counts as not
                // kanji.
                if (s.Length - 1 <= index)
                {
                    return false; // この場合は falseでよい。
                }
                else
                {
                    char low = s[index + 1];
                    // The accepted pairs span U+20000 to U+2A6DF: D840 DC00 gives 0x10000 +
                    // 0x40*0x400 = U+20000, and D869 DEDF gives U+2A6DF.
                    return (
                        ((0xD840 <= c && c < 0xD869) && Char.IsLowSurrogate(low)) ||
                        (c == 0xD869 && (0xDC00 <= low && low <= 0xDEDF))
                        );
                }
            }
            else
            {
                // A lone low surrogate lands here and fails all three ranges.
                if ((0x4E00 <= c && c <= 0x9FCF) || (0xF900 <= c && c <= 0xFAFF) || (0x3400 <= c && c <= 0x4DBF))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Reverse用の構造体
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class CANDIDATELIST
        {
            /// <summary>
            /// Because this is a class with sequential layout, Marshal.PtrToStructure fills the
            /// existing cl instance in place.
            /// </summary>
            public int dwSize;
            public int dwStyle;
            public int dwCount;
            public int dwSelection;
            public int dwPageStart;
            public int dwPageSize;
            /// <summary>
            /// Only the first entry of the offset array is declared, and Reverse decodes from that
            /// offset.
            /// </summary>
            public int dwOffset;
        }

        #region Win32 API関連
        /// <summary>
        /// 逆変換をするフラグ
        /// </summary>
        private const int GCL_REVERSECONVERSION = 0x00000002;

        /// <summary>
        /// Reverse releases each context taken here on both its empty and its normal return path.
        /// </summary>
        [DllImport("Imm32.dll")]
        private static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(int idThread);

        [DllImport("Imm32.dll")]
        private static extern int ImmGetConversionList(IntPtr hKL, IntPtr hIMC, string lpSrc, IntPtr lpDst, int dwBufLen, int uFlag);

        [DllImport("Imm32.dll")]
        private static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);
        #endregion
    }
}
