/*
 * These helpers navigate by elements only, passing over text and comment nodes in between.
 * NextSiblingsWithName uses HasNextElement to decide how far to climb before it collects a run of
 * same-named siblings. LastChildElement and PreviousSiblingElement are extension properties, so
 * callers use them like members of HtmlNode.
 */
using System.Collections.Generic;
using System.Text;

namespace MiroLix.Search.HtmlParser
{
    /// <summary>
    /// HtmlAgilityPack（NuGet）に無く、プロジェクトのコードが呼ぶメンバー。
    /// HtmlDocument, HtmlNode, HtmlNodeCollection, HtmlNodeType はパッケージのものを
    /// csproj のグローバル using エイリアスで使う。
    /// </summary>
    public static class HtmlNodeExtensions
    {
        /// <summary>
        /// 文字コードを指定して読み込む（文字列はすでに復号済みなので encoding は使わない）。
        /// null は空の文書にする。
        /// </summary>
        public static void LoadHtml(this HtmlDocument document, string html, Encoding encoding)
        {
            // An instance method with a matching signature takes precedence over an extension, so
            // this calls the package's one-argument LoadHtml and does not recurse.
            document.LoadHtml(html ?? string.Empty);
        }

        /// <summary>
        /// 後ろの兄弟要素のうち、最初の name 要素。無ければ null。
        /// </summary>
        public static HtmlNode NextSiblingWithName(this HtmlNode node, string name)
        {
            // Text nodes in HtmlAgilityPack are named "#text" and never match an element name. The
            // loop keeps going past elements with other names, whereas NextSiblingsWithName stops
            // at the first one.
            for (HtmlNode next = node.NextSibling; next != null; next = next.NextSibling)
            {
                if (next.Name == name)
                {
                    return next;
                }
            }
            return null;
        }

        /// <summary>
        /// 後ろに続く name 要素（兄弟）を、別の要素が来るまで返す。
        /// 後ろに兄弟要素が無ければ、有る祖先から数える（HtmlAgilityPack は次の &lt;dd&gt; の前で
        /// &lt;dd&gt; を閉じるので、&lt;dd class="current"&gt; の中の &lt;b&gt; には兄弟が無い）。
        /// </summary>
        public static IEnumerable<HtmlNode> NextSiblingsWithName(this HtmlNode node, string name)
        {
            // The climb stops at the first node that has a following element sibling. If no
            // ancestor has one, it stops at the topmost node.
            while (node.ParentNode != null && !HasNextElement(node))
            {
                node = node.ParentNode;
            }
            for (HtmlNode next = node.NextSibling; next != null; next = next.NextSibling)
            {
                // Whitespace and comments between the elements are passed over, so they do not end
                // the run.
                if (next.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }
                if (next.Name != name)
                {
                    // The first element with a different name ends the run. Example: if the
                    // following siblings are b, b, i, b and name is "b", only the first two are
                    // returned.
                    yield break;
                }
                yield return next;
            }
        }

        /// <summary>
        /// Text that follows the last element does not count, so a node followed only by whitespace
        /// still makes the caller climb.
        /// </summary>
        private static bool HasNextElement(HtmlNode node)
        {
            for (HtmlNode next = node.NextSibling; next != null; next = next.NextSibling)
            {
                if (next.NodeType == HtmlNodeType.Element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inside this block, node is the receiver for both properties.
        /// </summary>
        extension(HtmlNode node)
        {
            /// <summary>
            /// 最後の子要素。無ければ null。
            /// </summary>
            public HtmlNode LastChildElement
            {
                get
                {
                    // The walk goes backward from the last child, so trailing whitespace text is
                    // passed over.
                    for (HtmlNode child = node.LastChild; child != null; child = child.PreviousSibling)
                    {
                        if (child.NodeType == HtmlNodeType.Element)
                        {
                            return child;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// 前の兄弟要素。無ければ null。
            /// </summary>
            public HtmlNode PreviousSiblingElement
            {
                get
                {
                    // Text and comment nodes before this node are skipped until an element is
                    // found.
                    for (HtmlNode prev = node.PreviousSibling; prev != null; prev = prev.PreviousSibling)
                    {
                        if (prev.NodeType == HtmlNodeType.Element)
                        {
                            return prev;
                        }
                    }
                    return null;
                }
            }
        }
    }
}
