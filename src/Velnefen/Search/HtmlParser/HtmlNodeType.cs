/*
 * Kinds of parsed HTML nodes, from whole document to text.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velnefen.Search.HtmlParser
{
    public enum HtmlNodeType
    {
        Document,
        Element,
        Comment,
        Text
    }    
}
