/*
 * Parser options: attribute quote style, and combinable element flags, e.g. CData | Closed = 5.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Velnefen.Search.HtmlParser
{
    public enum AttributeValueQuote
    {
        SingleQuote,
        DoubleQuote
    }
    [Flags]
    public enum HtmlElementFlag
    {
        CData = 1,
        Empty = 2,
        Closed = 4,
        CanOverlap = 8
    }
}
