using Velnefen.IO;

namespace Velnefen.Search.WinForm
{
    /// <summary>
    /// Keywords is first, so it is default(SearchMode).
    /// </summary>
    public enum SearchMode
    {
        Keywords,
        Seller,
        MerchantId
    }
    public enum ConfirmSelectedChoice
    {
        SelectedSubcategories,
        SelectedCategory,
        SelectedAll,
    }

    /// <summary>
    /// Returns whether the message in the given SecureXml should be shown.
    /// </summary>
    public delegate bool ShouldShowMsg(SecureXml html);
}
