/*
 * GetParameters finds a call by name and returns the text of its argument by counting brackets.
 * Eval runs script in Jint and returns the completion value as text.
 */
using System;
using Jint;

namespace MiroLix.Search
{
    /// <summary>
    /// JavaScript の評価（Jint を使う。Mono には Microsoft.JScript が無い）。
    /// </summary>
    public static class JScript
    {
        /// <summary>
        /// text の中の func( … ) 呼び出しの括弧の中身を返す（JSONP や eval(…) の引数を取り出す）。
        /// func が無い、または括弧が閉じていなければ null。
        /// </summary>
        public static string GetParameters(string text, string func)
        {
            if (text == null || string.IsNullOrEmpty(func))
            { return null; }
            // Only the first occurrence is used. The match is ordinal and does not check for a
            // word boundary, so "xcb(" also matches when func is "cb".
            var start = text.IndexOf(func + "(", StringComparison.Ordinal);
            if (start < 0)
            { return null; }
            start += func.Length + 1;
            int depth = 0;
            char quote = '\0';
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                // Inside a quoted string, brackets are ignored and a backslash skips the next
                // character, so an escaped quote does not end the string.
                if (quote != '\0')
                {
                    if (c == '\\') { i++; }
                    else if (c == quote) { quote = '\0'; }
                    continue;
                }
                switch (c)
                {
                    case '"':
                    case '\'':
                        quote = c;
                        break;
                    case '(':
                    case '[':
                    case '{':
                        depth++;
                        break;
                    case ')':
                        // A ')' at depth zero closes the call itself. Example: for cb({"a":[1,2]})
                        // with func "cb", the depth rises to 1 at '{' and to 2 at '[', falls back
                        // to 0, and the result is {"a":[1,2]}.
                        if (depth == 0)
                        { return text.Substring(start, i - start); }
                        depth--;
                        break;
                    case ']':
                    case '}':
                        // Closing brackets are not matched by kind, so any of them lowers the
                        // depth.
                        depth--;
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// JavaScript を実行し、最後に評価した値を文字列で返す（値が無ければ空文字列）。
        /// </summary>
        public static string Eval(string js)
        {
            // A new Engine is built for every call, so no variables or functions carry over from
            // one call to the next.
            var value = new Engine().Execute(js).GetCompletionValue();
            return value.IsUndefined() ? string.Empty : value.ToString();
        }
    }
}
