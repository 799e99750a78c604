namespace Velnefen.Search.HtmlParser
{
       /// <devdoc>
       ///    <para>
       ///       Specifies
       ///       the HTML parse error codes.
       ///    </para>
       /// </devdoc>
    public enum HtmlParseErrorCode
    {
        /// <devdoc>
        ///    <para>
        ///       A tag is not closed by concluding tag marker.
        ///    </para>
        /// </devdoc>
        TagNotClosed,
        /// <devdoc>
        ///    <para>
        ///       A tag is not opened by starting tag marker.
        ///    </para>
        /// </devdoc>
        TagNotOpened,
        /// <devdoc>
        ///    <para>
        ///       
        ///          The character encoding is not equal to the declared one.
        ///       
        ///    </para>
        /// </devdoc>
        CharsetMismatch,
        /// <devdoc>
        ///    <para>
        ///       An end tag is not required but found.
        ///    </para>
        /// </devdoc>
        EndTagNotRequired,
        /// <devdoc>
        ///    <para>
        ///       An end tag is found but not expected at the point.
        ///    </para>
        /// </devdoc>
        EndTagInvalidHere
    }

}
