/*
 * Fills a Record's _info dictionary from a product page whose section labels are in Japanese or
 * English, depending on _lang. RefreshDetails downloads _link and reads the price. It then routes
 * each "partheader" section by its heading text to the intro, technical-information or
 * product-information helper, and finally reads related categories, images and the shipping
 * status. Apart from the price, the helpers write only to keys that already exist in _info, so the
 * set of keys comes from the base record. GetExtendedInfo hands out that same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Search.HtmlParser;    // C# HTMLパーサ
using System.Text.RegularExpressions;

namespace MiroLix.Search.YesAsia
{
  public class YesAsinRecord : Record
  {
    #region "private:field"
    private string _lang = "ja";
    /// <summary>
    /// Prefix of the numbered related-category keys, e.g. this text followed by "1".
    /// </summary>
    private string _relatedCategory = "Browse Other Related Categories";
    #endregion

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="engine">検索エンジン</param>
    /// <param name="url">レコードURL</param>
    /// <param name="lang">言語</param>
    public YesAsinRecord(ISearch engine, string url, string lang)
      : base(engine, url)
    {
      _lang = lang;
      // Any language other than "ja" keeps the English labels.
      if (_lang.Equals("ja"))
      {
        _relatedCategory = "ブラウズ: その他の関連カテゴリー";
      }
    }

    /// <summary>
    /// 詳細情報取得
    /// </summary>
    /// <returns>成功したら true, それ以外は false</returns>
    public override bool RefreshDetails()
    {
      bool _b_ret_ = false;
      string query = _link;

      HtmlDocument hdoc = htmldoc.Get(query, "UTF-8", "");

      try
      {
        if (hdoc == null || hdoc.DocumentNode == null)
        {
          throw (new Exception());
        }

        // html -> body 以下を処理
        var root = hdoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

        // 価格取得
        var node_p = root.SelectSingleNode(".//span[@class = \"ourprice\"]");
        if (node_p != null)
        {
          _info["Our Price"] = node_p.InnerText;
        }

        // 売りに関する取得
        foreach (HtmlNode info in root.SelectNodes(".//h4[@class =\"partheader\"]"))
        {
          // The heading text being searched for depends on _lang; headings that match none of the
          // three labels are ignored.
          if (info.InnerText.Contains(_lang.Equals("ja") ? "内容紹介" : "YesAsia Editorial Description"))
          {
            _GetIntro(info.ParentNode);
          }
          else if (info.InnerText.Contains(_lang.Equals("ja") ? "テクニカル・インフォメーション" : "Technical Information"))
          {
            _GetInfomation(info.ParentNode);
          }
          else if (info.InnerText.Contains(_lang.Equals("ja") ? "商品情報" : "Product Information"))
          {
            _GetAlbum(info.ParentNode);
          }
        }

        // Both helpers accept a missing div and then do nothing.
        _GetRelatedCategoryInfo(root.SelectSingleNode(".//div[@id = \"relatedcat\"]"));

        _GetImageInfo(root.SelectSingleNode(".//div[@class = \"leftcol\"]"));

        var node_status = root.SelectSingleNode(".//div[@class = \"pricebox\"]");
        if (node_status != null)
        {
          // Singleline lets .* run across newlines to the end of the box text. The Japanese label
          // is matched whatever _lang is.
          Regex regex = new Regex("商品発送状況: .*", RegexOptions.Singleline);
          Match match = regex.Match(node_status.InnerText);
          if (match.Success)
          {
            _stock = match.Value.Replace("商品発送状況:", "").Trim();
          }
        }

        // Set only when no step above threw.
        _b_ret_ = true;
      }
      catch (Exception)
      {
      }
      return _b_ret_;
    }

    /// <summary>
    /// 画像情報を取得
    /// </summary>
    /// <param name="div">画像情報を含むdiv要素</param>
    private void _GetImageInfo(HtmlNode div)
    {
      try
      {
        if (div != null)
        {
          foreach (HtmlNode img in div.SelectNodes(".//img[@src]"))
          {
            this._imageUri.Add(img.Attributes["src"].Value);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// 関連カテゴリー情報を取得
    /// </summary>
    /// <param name="div">関連カテゴリー情報を含むdiv要素</param>
    private void _GetRelatedCategoryInfo(HtmlNode div)
    {
      try
      {
        if (div != null)
        {

          foreach (HtmlNode li in div.SelectNodes("./ul/li"))
          {
            // Position is 1-based, so the second li fills the prefix followed by "2"; spaces are
            // removed from the value.
            int i_idx = div.SelectNodes("./ul/li").IndexOf(li) + 1;
            if (_info.ContainsKey(_relatedCategory + i_idx.ToString()))
            {
              _info[_relatedCategory + i_idx.ToString()] = MiroLix.Net.HtmlDoc.Decode(li.InnerText).Replace(" ", "");
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return;
    }

    /// <summary>
    /// 紹介情報を取得
    /// </summary>
    /// <param name="div">紹介情報を含むdiv要素</param>
    private void _GetIntro(HtmlNode div)
    {
      HtmlNode node_title = div.SelectSingleNode("./h4[@class =\"partheader\"]");
      HtmlNode node_content_outterDiv = div.SelectSingleNode("./div[@id =\"description\"]");

      HtmlNode node_content = null;
      if (node_content_outterDiv != null)
      {
        node_content = node_content_outterDiv.SelectSingleNode("./div[@class =\"infoContent\"]");
      }
      if (node_content != null)
      {
        // The decoded heading text is itself the key, and newlines become <br> so the value keeps
        // its line breaks as markup.
        if (_info.ContainsKey(MiroLix.Net.HtmlDoc.Decode(node_title.InnerText)))
        {
          // 改行コードの変換
          _info[MiroLix.Net.HtmlDoc.Decode(node_title.InnerText)] = MiroLix.Net.HtmlDoc.Decode(node_content.InnerText).Replace("\n", "<br>");
        }
      }
    }

    /// <summary>
    /// 補充情報を取得
    /// </summary>
    /// <param name="div">補充情報を含むdiv要素</param>
    private void _GetInfomation(HtmlNode div)
    {
      HtmlNode node_content_outterDiv = div.SelectSingleNode("./div[@id =\"techInfo\"]");
      HtmlNode node_content = null;
      if (node_content_outterDiv != null)
      {
        node_content = node_content_outterDiv.SelectSingleNode("./div[@class =\"infoContent\"]");
      }
      if (node_content != null && node_content.SelectNodes(".//tr[@valign =\"top\"]") != null)
      {
        IDictionary<string, string> _dic_temp = new Dictionary<string, string>();
        foreach (HtmlNode tr in node_content.SelectNodes(".//tr[@valign =\"top\"]"))
        {
          // 日本語に該当する要素かどうかを判断
          bool isJp = false;
          string str_title = string.Empty;
          string str_content = string.Empty;
          // Rows of class "cl" take their value from the first span whose class contains _lang.
          // Other rows use the row text with the key and colons removed.
          if (tr.Attributes.Contains("class") && tr.Attributes["class"].Value.Equals("cl"))
          {
            isJp = true;
          }
          if (isJp)
          {
            foreach (var item in this._info)
            {
              // The text before the first colon must occur inside an existing key. The first such
              // key in enumeration order wins.
              var tmp = tr.InnerText.Trim().Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
              if (item.Key.Contains(tmp[0]))
              {
                str_title = item.Key;
                var spans = tr.SelectNodes(".//span").Where(a => a.Attributes.Contains("class") && a.Attributes["class"].Value.Contains(this._lang));
                if (spans == null || spans.Count() <= 0)
                {
                  break;
                }
                var span = spans.First();
                str_content = span.InnerText.Trim();
                _dic_temp.Add(str_title, MiroLix.Net.HtmlDoc.Decode(str_content));
                break;
              }
            }
          }
          else
          {
            foreach (var item in this._info)
            {
              var tmp = tr.InnerText.Trim().Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
              if (item.Key.Contains(tmp[0]))
              {
                str_title = item.Key;
                str_content = tr.InnerText;
                _dic_temp.Add(str_title, MiroLix.Net.HtmlDoc.Decode(str_content.Trim().Replace(str_title, "").Replace(":", "").Trim()));
                break;
              }
            }
          }
        }
        // Updates are applied after the loop because _info is enumerated above. Empty values are
        // skipped, so existing values survive.
        foreach (var update in _dic_temp)
        {
          // 値が空でない場合のみ更新する
          if (update.Value.Length > 0)
          {
            this._info[update.Key] = update.Value;
          }
        }
      }
    }

    /// <summary>
    /// アルバム情報を取得
    /// </summary>
    /// <param name="div">アルバム情報を含むdiv要素</param>
    private void _GetAlbum(HtmlNode div)
    {
      HtmlNode node_title = div.SelectSingleNode("./h4[@class =\"partheader\"]");
      HtmlNode node_content_outterDiv = div.SelectSingleNode("./div[@id =\"productInfo\"]");
      HtmlNode node_content = null;
      if (node_content_outterDiv != null)
      {
        node_content = node_content_outterDiv.SelectSingleNode("./div[@class =\"infoContent\"]");
      }
      if (node_content != null)
      {
        if (_info.ContainsKey(MiroLix.Net.HtmlDoc.Decode(node_title.InnerText)))
        {
          // InnerHtml keeps the markup here, unlike the intro, which uses the plain text.
          _info[MiroLix.Net.HtmlDoc.Decode(node_title.InnerText)] = MiroLix.Net.HtmlDoc.Decode(node_content.InnerHtml);
        }
      }
    }

    /// <summary>
    /// Extend(拡張する)情報を取得する
    /// </summary>
    /// <param name="reference">拡張情報が返ります</param>
    /// <returns>成功したらtrue</returns>
    public override bool GetExtendedInfo(out IDictionary<string, string> reference)
    {
      // The base call is made only to satisfy the out parameter. The live _info dictionary then
      // replaces it, so callers see and share later changes.
      base.GetExtendedInfo(out reference);
      reference = this._info;
      return true;
    }
  }
}
