using System;

namespace MiroLix.Search.YesAsia
{
  /// <summary>
  /// YesAsia 検索エンジン (YesAsinRecord の持ち主)
  /// </summary>
  public class YesAsia : Search
  {
    #region "private:field"
    private string _lang = "ja";
    #endregion

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="lang">言語 ("ja" / "en")</param>
    public YesAsia(string lang)
    {
      _lang = lang;
      this.Site = "http://www.yesasia.com";
    }
  }
}
