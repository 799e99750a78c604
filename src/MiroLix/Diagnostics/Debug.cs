/*
 * Sends log lines to System.Diagnostics.Trace, with or without a category; the overloads differ
 * only in whether a category is passed.
 */
using System.Diagnostics;

namespace MiroLix.Diagnostics
{
    /// <summary>
    /// ログ出力。System.Diagnostics.Trace に渡す（Release でも残る）。
    /// bool と int の引数は書式の指定で、ここでは使わない。
    /// </summary>
    public static class Debug
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void WriteLine(string message, string category)
        {
            Trace.WriteLine(message, category);
        }

        public static void WriteLine(string message, bool flag, int level, int indent)
        {
            Trace.WriteLine(message);
        }

        public static void WriteLine(string message, string category, bool flag, int level, int indent)
        {
            Trace.WriteLine(message, category);
        }

        public static void WriteLineEx(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
