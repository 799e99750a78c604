/*
 * Scrapes a shop site's two-level category menu into SiteCategory trees and fetches product
 * records, either for a whole category through a paged JSONP list endpoint or for a single product
 * page. LoadCategory builds the tree from the home page. Do picks the path from the condition's
 * status. A category search goes through _GetProductListUrl, which reads the page count from the
 * first list page into _SearchResultPageNum before _GetProductListUrlSub fetches all pages in
 * parallel. DoAsync runs a category search on a background task into the shared temp list, and
 * uses _asyncLock to guard the Idle/Busy status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.Search.HtmlParser;    // C# HTMLパーサ
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MiroLix.Search.Ccr
{
  public class Ccr : Search
  {
    #region "private:field"
    /// <summary>
    /// ポスト用URL
    /// </summary>
    private const string _Query = "http://bk.ccr.com.tw/IndexList/JSONList.php";
    /// <summary>
    /// JSON形式で取得しているため用
    /// </summary>
    private const string _jQuery = "jQuery1830003955902066081762_1399127805199";
    /// <summary>
    /// ポスト用引数を生成
    /// [I]="カテゴリー番号"&O=publish&D=desc&ST=pw&P=["選択ページ"]&E=999&S=0&SP=&callback=["jQuery"}&_=["時刻"]
    /// </summary>
    /// <param name="page">検索ページの繰り返し</param>
    /// <param name="id">カテゴリー番号</param>
    private string _getPostArticle(string page, string id)
    {
        // Slot {0} is the page and {1} is the category id, so page "3" with id "12" yields
        // "I=12&...&P=3&...". The callback name is _jQuery, the same name JScript.GetParameters
        // later uses to unwrap the response.
        return string.Format("I={1}&O=publish&D=desc&ST=pw&P={0}&E=999&S=0&SP=&callback={2}&_={3}",
          page, id, _jQuery, "1399128307039");
    }
    /// <summary>
    /// 最大検索ページ数
    /// </summary>
    private int _SearchResultPageNum;
    #endregion

    /// <summary>
    /// Receives the results of DoAsync and is cleared at the start of each asynchronous run.
    /// </summary>
    private List<Record> temp = new List<Record>();
    /// <summary>
    /// Makes the Idle check and the switch to Busy in DoAsync one atomic step, so only one
    /// background search can start.
    /// </summary>
    private readonly object _asyncLock = new object();
    /// <summary>
    /// One lock shared by every worker thread of every page partition while records are added.
    /// </summary>
    private object lock4RecordAdd = new object();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Ccr()
    {
      this.Site = "http://www.ccr.com.tw";
      this.Xml = "Ccr.xml";
      this.htmldoc = new MiroLix.Net.HtmlDoc(false);
      // ヘッダー
      _header = new List<string> { "タイトル", "アーティスト", "產品條碼", "產品條碼(改修)", "產品編號", "發行公司", "發行日期", "產品製造地", "發行類型", "內裝片數", "価格", "在庫有無", "專輯簡介", "專輯曲目", "画像URL", "URL" };
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Ccr(Search search)
      : this()
    {
      // Copies the main categories of an existing search instead of scraping the menu again, and
      // stores them as a single array entry in _Category.
      List<SiteCategory> categoryList = new List<SiteCategory>();

      foreach (var item in search.MainCategories)
      {
        categoryList.Add(item);
      }

      this._Category.Add(categoryList.ToArray());
    }

    /// <summary>
    /// カテゴリ情報(スクレイピングで取得)を読み込む
    /// </summary>
    /// <returns>trueなら成功</returns>
    public override bool LoadCategory()
    {
      HtmlDocument hdoc = htmldoc.Get(Site, "UTF-8", "");


      List<SiteCategory> categoryList = new List<SiteCategory>();

      try
      {
        // Throwing here jumps to the empty catch, so an unreachable page still ends with an empty
        // list being sorted, stored and reported as success.
        if (hdoc == null || hdoc.DocumentNode == null)
        {
          throw (new Exception());
        }

        // html -> body 以下を処理
        var root = hdoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

        // aliases
        var nlist = root.SelectNodes(".//td").Where(td => td.Id != null && td.Id.Equals("mainmenu_list"));
        var slist = root.SelectNodes(".//td").Where(td => td.Id != null && td.Id.Equals("submenu_list"));
        // The menu must contain exactly one main-menu cell and one submenu cell; otherwise the
        // method returns false without touching _Category.
        if (nlist.Count() != 1 || slist.Count() != 1)
        {
          return false;
        }
        var ul = nlist.First().SelectNodes("./ul//li").ToArray();
        var sul = slist.First().SelectNodes("./div").ToArray();
        // The i-th menu item is paired with the i-th submenu div, so unequal counts would attach
        // links to the wrong parent.
        if (ul.Count() != sul.Count())
        {
          return false;
        }
        for (int i = 0; i < ul.Count(); i++)
        {
          var a = ul[i].SelectSingleNode("./a[1]");
          SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
          category["name"] = MiroLix.Net.HtmlDoc.Decode(a.InnerText);
          category["url"] = Site + MiroLix.Net.HtmlDoc.Decode(a.Attributes["href"].Value);
          category["category"] = category["name"];
          foreach (var item in sul[i].SelectNodes("./a"))
          {
            SiteCategory category_sub = new SiteCategory(_CategoryNodeDoc, "L1");
            category_sub["name"] = MiroLix.Net.HtmlDoc.Decode(item.InnerText);
            category_sub["url"] = Site + MiroLix.Net.HtmlDoc.Decode(item.Attributes["href"].Value);
            // Child keys combine parent and child names, e.g. parent "A" with child "B" gives
            // "A-B".
            category_sub["category"] = string.Format("{0}-{1}", category["name"], category_sub["name"]);
            category.AppendChild(category_sub);
          }
          categoryList.Add(category);

          // 進捗状況
          base.ProgressChanged(100.0 * categoryList.Count() / ul.Count(), null);
        }
      }
      catch (Exception)
      {
      }

      // カテゴリ名称でソートを行う
      categoryList.Sort(CompareByCategoryName);
      // The list is stored even if scraping stopped partway through, because the exceptions above
      // are swallowed.
      this._Category.Add(categoryList.ToArray());

      // xml 出力
      if (Search._setting["ccr.com.tw", "Xml"].Equals("True"))
      {
        CategoryExportXml(Xml, "");
      }

      return true;
    }

    /// <summary>
    /// 製品のリストを取得する
    /// </summary>
    /// <param name="cat">検索キーワードもしくはURL</param>
    /// <param name="id">カテゴリー番号</param>
    /// <returns>取得した製品リスト</returns>
    private List<Record> _GetProductListUrlSub(string cat, string id)
    {
      List<Record> list = new List<Record>();
      object myLock = new object();

      #region "特定のコンテスツに対応して部分的に並行化する方法"
      // Requests page indexes 0 to _SearchResultPageNum-1 with at most 8 in flight. Each worker
      // fills its own thread-local list, and the final delegate merges that list into the result
      // under myLock.
      Parallel.ForEach(Enumerable.Range(0, _SearchResultPageNum), new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(8, _SearchResultPageNum) }, () => new List<Record>(),
        (int page, ParallelLoopState loopState, List<Record> t) =>
        {
          try
          {
            string query = _Query;
            var doc = htmldoc.GetJSon(query + "?" + _getPostArticle(page.ToString(), id), "UTF-8").Trim();
            var json = JScript.GetParameters(doc, _jQuery);
            if (json == null) return t;

            // Turns each quoted key-value separator into a list separator before the text is
            // evaluated and loaded as HTML.
            json = json.Replace("\":\"", "\",\"");
            HtmlDocument jDoc = new HtmlDocument();
            jDoc.LoadHtml(JScript.Eval(json));

            // Only cells wrapping a div of class g_article count as product entries. Each one gets
            // its brief and then its details, two cells at a time.
            Parallel.ForEach(jDoc.DocumentNode.SelectNodes(".//td[./div/@class = \"g_article\"]").ToArray(), new ParallelOptions() { MaxDegreeOfParallelism = 2 }, td =>
            {
              CcrRecord record = new CcrRecord(this);
              if (record.GetBrief(td))
              {
                record.RefreshDetails();
                lock (lock4RecordAdd)
                {
                  t.Add(record);
                }
                ProgressChanged(_SearchResultPageNum * 20 * 1, record);
              }
            });
          }
          catch (Exception)
          {
          }
          // Returning the same list carries this worker's records on to its next page. A page that
          // throws contributes nothing.
          return t;
        },
        r =>
        {
          if (r.Count > 0)
          {
            lock (myLock)
            {
              list.AddRange(r);
            }
            System.GC.Collect();
          }
        });
      #endregion
      return list;
    }

    /// <summary>
    /// カテゴリごとのURLからProductのURLリストに変更する処理(Ccr固有)
    /// </summary>
    /// <param name="cat">カテゴリ名</param>
    /// <param name="list">取得した製品リストが返る</param>
    /// <returns>取得件数</returns>
    private int _GetProductListUrl(string cat, ref List<Record> list)
    {
      int lst_cnt = 0;
      // The category URL must carry "i=<digits>". For example, "...?i=25" gives id "25", and
      // without it the method returns 0.
      Regex regex = new Regex("i=[0-9]*");
      Match match = regex.Match(cat);
      if (!match.Success)
      {
        return lst_cnt;
      }
      string id = match.Value.Replace("i=", "");
      try
      {
        var query = _Query;
        var doc = htmldoc.GetJSon(query + "?" + _getPostArticle((1).ToString(), id), "UTF-8").Trim();
        var json = JScript.GetParameters(doc, _jQuery);
        if (json == null)
        {
          base.ProgressChanged(100.0, null);
          return lst_cnt;
        }

        json = json.Replace("\":\"", "\",\"");
        HtmlDocument jDoc = new HtmlDocument();
        jDoc.LoadHtml(JScript.Eval(json));

        // 最大検索ページ数の取得
        var spans = jDoc.DocumentNode.SelectNodes(".//span").Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("page_icon next_last"));
        // Expects exactly two "page_icon next_last" spans. The first one's onClick holds the last
        // page number in single quotes, e.g. '14' becomes 14.
        if (spans.Count() != 2)
        {
          return lst_cnt;
        }

        Regex regex_p = new Regex(@"\'[0-9]*\'");
        Match match_p = regex_p.Match(spans.ToArray()[0].Attributes["onClick"].Value);
        if (!match_p.Success)
        {
          return lst_cnt;
        }

        _SearchResultPageNum = Int32.Parse(match_p.Value.Trim(new char[] { '\'' }));
        // Replaces the caller's list with a new one instead of appending to it.
        list = _GetProductListUrlSub(cat, id);
        lst_cnt = list.Count();
      }
      catch (Exception)
      {
      }
      // Reached on success or after an exception. The earlier returns for a missing id, missing
      // spans or no page number report no progress.
      base.ProgressChanged(100.0, null);
      return lst_cnt;
    }

    /// <summary>
    /// 検索した製品のリストにスクレイピングして取得した製品一つを加える
    /// </summary>
    /// <param name="url">追加する製品のURL</param>
    /// <param name="list">検索結果が返る</param>
    /// <returns>list のレコード数</returns>
    private int _GetProduct(string url, ref List<Record> list)
    {
      // Builds one record straight from the product's detail page and reports that record as
      // progress when it succeeds.
      CcrRecord record = new CcrRecord(this);
      try
      {
        if (record.GetDetails(new System.Uri(url)))
        {
          list.Add(record);
          ProgressChanged(1, record);
        }
      }
      catch (Exception)
      {
      }
      base.ProgressChanged(100.0, null);
      return list.Count();
    }

    public override bool DoAsync(Condition cond)
    {
      lock (_asyncLock)
      {
        if (this.Status.Value != SearchStats.Idle)
        {
          return false;
        }
        this.Status.Value = SearchStats.Busy;
      }
      // Cleared outside the lock, after Busy is set, so no second run can clear the list
      // concurrently.
      temp.Clear();

      Task.Factory.StartNew(() =>
        {
          string _cat = cond.Category;
          // The search replaces temp through ref. Status returns to Idle only once the whole fetch
          // has finished.
          _GetProductListUrl(_cat, ref temp);
          this.Status.Value = SearchStats.Idle;
        });
      return true;
    }

    /// <summary>
    /// 検索条件に従って返します
    /// </summary>
    /// <param name="cond">検索条件</param>
    /// <returns>製品リストが返ります</returns>
    public override List<Record> Do(Condition cond)
    {
      List<Record> lst = new List<Record>();
      string query = string.Empty;
      // A key search uses only Keys[0], as the path segment of a product URL. CondASin falls
      // through to default and yields an empty list.
      switch (cond.Status)
      {
        case CondStatus.CondCategory:
          query = cond.Category;
          _GetProductListUrl(query, ref lst);
          break;
        case CondStatus.CondKeys:
          query = "http://www.ccr.com.tw/goods/" + cond.Keys[0];
          _GetProduct(query, ref lst);
          break;
        case CondStatus.CondASin:
          // ASIN での検索は受けられません
        default:
          break;
      }
      return lst;
    }

    /// <summary>
    /// カテゴリ全製品を得る
    /// </summary>
    /// <param name="category">カテゴリ</param>
    /// <returns>取得した製品情報</returns>
    public override List<Record> Scrap(SiteCategory category)
    {
      List<Record> info_list = new List<Record>();
      // Depth-first: every subcategory's records are collected first, then the category's own URL
      // is searched.
      if (category.SubCategory.Count > 0)
      {
        foreach (SiteCategory child in category.SubCategory)
        {
          System.Diagnostics.Trace.WriteLine(child["url"], child["name"]);
          info_list.AddRange(Scrap(child));
        }
      }
      info_list.AddRange(Do(new Condition { Category = category["url"] }));
      return info_list;
    }
  }

}
