namespace MiroLix.Net
{
    /// <summary>
    /// String extensions for scraped text (CcrRecord calls s.Decode()).
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Same as HtmlDoc.Decode: HTML entities decoded and the result trimmed.
        /// </summary>
        public static string Decode(this string html)
        {
            return HtmlDoc.Decode(html);
        }
    }
}
