using MiroLix.IO;

namespace MiroLix.WinForm
{
    /// <summary>
    /// Keywords is first, so it is default(SearchMode).
    /// </summary>
    public enum SearchMode
    {
        Keywords,
        Seller,
        MerchantId,
        Url
    }
    public enum ConfirmSelectedChoice
    {
        SelectedSubcategories,
        SelectedCategory,
        SelectedAll,
    }

#if VELNEFEN_SHOULDSHOWMSG // MiroLix.Events.ShouldShowMsg(SecureXml, out string) is the one ServerContact calls
    /// <summary>
    /// Returns whether the message in the given SecureXml should be shown.
    /// </summary>
    public delegate bool ShouldShowMsg(SecureXml html);
#endif
}
