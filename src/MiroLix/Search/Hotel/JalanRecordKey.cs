/*
 * Holds three fixed tables that map a field name to an XPath expression, one table per page
 * layout, and a per-instance store of the values found for those fields. The integer passed to the
 * constructor picks the table: 1 and 2 select the two world tables, and any other value selects
 * the domestic table. Keys lists the field names of the chosen table and KeyXPath returns the
 * expression for one of them; both read only the static tables, which all instances share. Values
 * written through the indexer go to the instance's own dictionary after custmizedValue reshapes
 * them, so a read returns the reshaped text and never the raw input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// 各じゃらんレコードのキー情報をもつクラス
    /// </summary>
    internal class JalanRecordKey
    {
        #region メンバー変数
        /// <summary>
        /// Domestic table, used when the area is anything but 1 or 2. 県名, 大エリア and 小エリア share one
        /// expression, so the same breadcrumb text is stored under each, and custmizedValue then
        /// keeps a different segment for each key. 送迎 and 送迎備考 also share one expression but get no
        /// reshaping, so both end up with the same text. Keys mapped to string.Empty have no
        /// expression here. The bath and amenity rows are addressed by fixed tr and td positions,
        /// while 風呂施設 and 風呂利用条件 match a row by its text instead.
        /// </summary>
        private static IDictionary<string, string> _japan = new Dictionary<string, string>
        {
		    { "県名", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "大エリア", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "小エリア",  "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "宿番号", string.Empty },
		    { "宿名", "//*[@id=\"yado_header_740\"]/div[1]/h1/a" },
		    { "アクセス", "//*[@id=\"yado_header_740\"]/div[1]/p[2]" },
		    { "キャッチ", "//*[@id=\"shisetsu-main01\"]/table/tr/td[3]/h2" },
		    { "ディスクリプション", "//*[@id=\"shisetsu-main01\"]/table/tr/td[3]/p[1]" },
		    { "写真1URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[1]/img" },
		    { "写真1ディスクリプション", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[1]" },
		    { "写真2URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[3]/img" },
            { "写真2ディスクリプション", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[3]" },
		    { "写真3URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[1]/img" },
		    { "写真3ディスクリプション", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[1]" },
		    { "写真4URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[3]/img" },
		    { "写真4ディスクリプション", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[3]" },
		    { "住所", "//div[@class = \"shisetsu-main03\"][1]/table/tr[1]/td[3]" },
		    { "緯度", string.Empty },
		    { "経度", string.Empty },
		    { "送迎", "//div[@class = \"shisetsu-main03\"][1]/table/tr[5]/td[3]" },
		    { "送迎備考", "//div[@class = \"shisetsu-main03\"][1]/table/tr[5]/td[3]" },
		    { "駐車場", "//div[@class = \"shisetsu-main03\"][1]/table/tr[7]/td[3]" },
		    { "洋室", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[1]/td/div/table/tr[2]/td[1]" },
		    { "和室", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[1]/td/div/table/tr[2]/td[2]" },
		    { "和洋室", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[1]/td/div/table/tr[2]/td[3]" },
		    { "その他", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[1]/td/div/table/tr[2]/td[4]" },
		    { "総部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[1]/td/div/table/tr[2]/td[5]" },
            
		    { "シングル部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[2]/td[1]" },
		    { "シングル広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[3]/td[1]" },
		    { "ダブル部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[2]/td[2]" },
		    { "ダブル広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[3]/td[2]" },
		    { "ツイン部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[2]/td[3]" },
		    { "ツイン広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[3]/td[3]" },
		    { "スイート部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[2]/td[4]" },
		    { "スイート広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[4]/td/div/table/tr[3]/td[4]" },
		    { "部屋設備", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[6]/td[3]" },
		    { "温泉", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[1]/td[3]" },
		    { "露天風呂", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[3]/td[3]" },
		    { "露天男", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[1]" },
		    { "露天女", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[2]" },
		    { "露天混浴", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[3]" },
            
		    { "内湯男", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[4]" },
		    { "内湯女", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[5]" },
		    { "内湯混浴", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[6]" },
		    { "サウナ男", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[7]" },
		    { "サウナ女", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[8]" },
		    { "サウナ混浴", "//div[@class = \"shisetsu-main03\"][3]/*/*/*/div[@class = \"shisetsu-main04\"]/table/tr[3]/td[9]" },
		    { "風呂施設", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[contains (. , \"風呂施設\")]" },
		    { "風呂利用条件", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[contains (. , \"風呂利用条件\")]" },
		    { "ハンドタオル", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[1]" },
		    { "歯ブラシ・歯磨き粉", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[1]" },
		    { "バスタオル", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[1]" },
		    { "シャンプー", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[1]" },
		    { "リンス", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[1]" },
		    { "ボディソープ", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[3]" },
		    { "石けん", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[3]" },
		    { "浴衣", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[3]" },
		    { "パジャマ", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[3]" },
		    { "バスローブ", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[3]" },
		    { "ドライヤー", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[5]" },
		    { "羽毛布団", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[5]" },
		    { "髭剃り", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[5]" },
		    { "シャワーキャップ", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[5]" },
		    { "綿棒", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[5]" },
		    { "温水洗浄トイレ", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[7]" },
		    { "くし・ブラシ", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[7]" },
            
		    { "施設内容", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[1]/td[3]" },
		    { "サービス&レジャー（手配含む）", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[3]/td[3]" },
		    { "現地で利用可能なクレジットカード", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[5]/td[3]" },
		    { "標準的なチェックイン時刻", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[7]/td[3]" },
		    { "標準的なチェックアウト時刻", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[9]/td[3]" },
		    { "補足", "//div[@class = \"shisetsu-main03\"][4]/table[1]/tr[11]/td[3]" },
		    { "じゃらんURL", string.Empty } // 最後はカンマを入れないこと

        };
        /// <summary>
        /// Table for area 1. Compared with the domestic table it adds ホテルランク, and its room-count
        /// block sits at tr[2] instead of tr[4]. It has no bath rows, so the facility block is the
        /// third shisetsu-main03 section rather than the fourth. Here the name key is 宿名, not ホテル名,
        /// so custmizedValue leaves the hotel name as read.
        /// </summary>
        private static IDictionary<string, string> _worldArea1 = new Dictionary<string, string>
        {
		    { "国名", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "大エリア", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "小エリア", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "宿番号", string.Empty },
		    { "宿名", "//*[@id=\"yado_header_740\"]/div[1]/h1/a" },
		    { "ホテルランク", "//*[@id=\"yado_header_740\"]/div[1]/p[1]/img[2]" },
		    { "アクセス", "//*[@id=\"yado_header_740\"]/div[1]/p[2]" },
		    { "キャッチ", "//*[@id=\"shisetsu-main01\"]/table/tr/td[3]/h2" },
		    { "ディスクリプション", "//*[@id=\"shisetsu-main01\"]/table/tr/td[3]/p[1]" },
		    { "写真1URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[1]/img" },
		    { "写真1ディスクリプション", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[1]" },
		    { "写真2URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[3]/img" },
		    { "写真2ディスクリプション", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[3]" },
		    { "写真3URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[1]/img" },
		    { "写真3ディスクリプション", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[1]" },
		    { "写真4URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[3]/img" },
		    { "写真4ディスクリプション", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[3]" },
		    { "住所", "//div[@class = \"shisetsu-main03\"][1]/table/tr[1]/td[3]" },
		    { "緯度", string.Empty },
		    { "経度", string.Empty },
		    { "送迎", "//div[@class = \"shisetsu-main03\"][1]/table/tr[5]/td[3]" },
		    { "送迎備考", "//div[@class = \"shisetsu-main03\"][1]/table/tr[5]/td[3]" },
		    { "駐車場", "//div[@class = \"shisetsu-main03\"][1]/table/tr[7]/td[3]" },
            
		    { "シングル部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[1]" },
		    { "シングル広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[3]/td[1]" },
		    { "ダブル部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[2]" },
		    { "ダブル広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[3]/td[2]" },
		    { "ツイン部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[3]" },
		    { "ツイン広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[3]/td[3]" },
		    { "スイート部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[4]" },
		    { "スイート広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[3]/td[4]" },
		    { "その他", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[5]" },
		    { "その他広さ", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[3]/td[5]" },
		    { "総部屋数", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[2]/td/div/table/tr[2]/td[6]" },
		    { "部屋設備", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[contains (. , \"部屋設備\")]" },
		    { "インターネット関連", "//div[@class = \"shisetsu-main03\"][2]/table[1]/tr[contains (. , \"インターネット関連\")]" },
            
		    { "ハンドタオル", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[1]" },
		    { "歯ブラシ・歯磨き粉", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[1]" },
		    { "バスタオル", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[1]" },
		    { "シャンプー", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[1]" },
		    { "リンス", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[1]" },
		    { "ボディソープ", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[3]" },
		    { "石けん", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[3]" },
		    { "浴衣", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[3]" },
		    { "パジャマ", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[3]" },
		    { "バスローブ", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[3]" },
		    { "ドライヤー", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[5]" },
		    { "羽毛布団", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[5]" },
		    { "髭剃り", "//div[@class = \"shisetsu-main05\"]/table/tr[3]/td[5]" },
		    { "シャワーキャップ", "//div[@class = \"shisetsu-main05\"]/table/tr[4]/td[5]" },
		    { "綿棒", "//div[@class = \"shisetsu-main05\"]/table/tr[5]/td[5]" },
		    { "温水洗浄トイレ", "//div[@class = \"shisetsu-main05\"]/table/tr[1]/td[7]" },
		    { "くし・ブラシ", "//div[@class = \"shisetsu-main05\"]/table/tr[2]/td[7]" },
            
		    { "施設内容", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[1]/td[3]" },
		    { "サービス&レジャー（手配含む）", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[3]/td[3]" },
		    { "現地で利用可能なクレジットカード", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[5]/td[3]" },
		    { "標準的なチェックイン時刻", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[7]/td[3]" },
		    { "標準的なチェックアウト時刻", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[9]/td[3]" },
		    { "補足", "//div[@class = \"shisetsu-main03\"][3]/table[1]/tr[11]/td[3]" },
		    { "じゃらんURL", string.Empty } // 最後はカンマを入れないこと

        };
        /// <summary>
        /// Table for area 2. 大州 through エリア4 all read the same breadcrumb, and custmizedValue keeps
        /// segments 0 to 5 in turn. ホテル名 and ホテル名英語 both read the h1 and are split at full-width
        /// parentheses. Sections are matched by the exact class string "shisetsu-main
        /// shisetsu-main03" together with text tests such as contains and starts-with, not by
        /// position.
        /// </summary>
        private static IDictionary<string, string> _worldArea2 = new Dictionary<string, string>
        {
		    { "大州", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "国", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "エリア1", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "エリア2", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "エリア3", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "エリア4", "//*[@id=\"yado_header_740\"]/p[1]" },
		    { "宿番号", string.Empty },
		    { "ホテル名", "//*[@id=\"yado_header_740\"]/div[1]/h1" },
		    { "ホテル名英語", "//*[@id=\"yado_header_740\"]/div[1]/h1" },
		    { "ホテルランク", "//*[@id=\"yado_header_740\"]/div[1]/p[1]/img[2]" },
		    { "アクセス", "//*[@id=\"yado_header_740\"]/div[1]/p[2]" },
		    { "緯度", string.Empty },
		    { "経度", string.Empty },
		    { "概要", "//div[@id=\"shisetsu-main01\"]/table/tr/td[3]" },
			{ "写真1URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[1]/img" },
		    { "写真2URL", "//*[@id=\"shisetsu-main01-pht01\"]/table/tr/td[3]/img" },
		    { "写真3URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[1]/img" },
		    { "写真4URL", "//*[@id=\"shisetsu-main01-pht02\"]/table/tr/td[3]/img" },
            { "チェックイン", "//div[@class=\"shisetsu-main shisetsu-main03\"]/p[contains (. , \"チェックイン\") and contains (. , \"～\")]" },
            { "チェックアウト", "//div[@class=\"shisetsu-main shisetsu-main03\"]/p[contains (. , \"チェックアウト\") and contains (. , \"～\")]" },
            { "現地精算費用のお支払い方法", "//div[@class=\"shisetsu-main shisetsu-main03\" and contains(.,\"お支払い可能\")]/p[2]" },
            { "施設設備・サービス", "//div[@class=\"shisetsu-main shisetsu-main03\" and ( contains(.,\"[レストラン]\") or contains(.,\"[アクティビティ]\")) ]/p" },
            { "レストラン", "//div[@class=\"shisetsu-main shisetsu-main03\"]/div[contains(.,\"[レストラン]\")]" },
            { "アクティビティ", "//div[@class=\"shisetsu-main shisetsu-main03\"]/div[contains(.,\"[アクティビティ]\")]" },
            { "施設の規模", "//div[@class=\"shisetsu-main shisetsu-main03\" and contains(.,\"全客室数\") ]/p" },
            { "お子様のご利用", "//div[@class=\"shisetsu-main shisetsu-main03\"]/p[contains (. , \"年齢\")]" },
            { "ペットのご利用", "//div[@class=\"shisetsu-main shisetsu-main03\"]/p[contains (. , \"ペット\")]" },
            { "ホテルポリシー", "//div[@class=\"shisetsu-main shisetsu-main03\"]/div[starts-with(., \"チェックインの際は\")]" },
            { "ロケーション", "//div[@class=\"shisetsu-main shisetsu-main03\"][last()]/div" },
		    { "じゃらんURL", string.Empty } // 最後はカンマを入れないこと

        };
        /// <summary>
        /// Table selector, fixed once the object is built; Keys and KeyXPath both switch on it.
        /// </summary>
        private int _area;
        /// <summary>
        /// Per-instance values keyed by field name; it starts empty and holds only what has been
        /// written through the indexer.
        /// </summary>
        private IDictionary<string, string> _dictionary = new Dictionary<string, string>();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 国内版
        /// </summary>
        public JalanRecordKey(int area = 0)
        {
            // With the default of 0, or any value other than 1 and 2, Keys and KeyXPath fall back
            // to the domestic table.
            _area = area;
        }
        #endregion

        #region アクセサ
        /// <summary>
        /// 項目名に対応した値を取得・設定します
        /// </summary>
        public string this[string name]
        {
            get
            {
                // A name that was never set yields an empty string rather than an exception, so a
                // caller cannot tell "not set" apart from "set to empty".
                string value = string.Empty;
                if (_dictionary.ContainsKey(name))
                {
                    value = _dictionary[name];
                }
                return value;
            }
            set
            {
                // Writing the same name twice overwrites the earlier value. The name is not
                // checked against the selected table, so any name is accepted and stored.
                if (_dictionary.ContainsKey(name))
                {
                    // Both the overwrite path and the add path go through custmizedValue, so its
                    // exceptions surface here. For example, an empty value for 県名 throws, and
                    // nothing is stored for that name.
                    _dictionary[name] = custmizedValue(name, value);
                    return;
                }
                _dictionary.Add(name, custmizedValue(name, value));
            }
        }

        /// <summary>
        /// 全Key情報を取得します
        /// </summary>
        public string[] Keys
        {
            get
            {
                // Builds a new array on every read, so a caller that changes the returned array
                // does not change the static table.
                int area = _area;
                string[] keys;

                // The branches mirror KeyXPath, so each name returned here can be looked up there
                // under the same area.
                switch (area)
                {
                    case 1: keys = new string[_worldArea1.Keys.Count];
                        _worldArea1.Keys.CopyTo(keys, 0);
                        break;
                    case 2:
                        keys = new string[_worldArea2.Keys.Count];
                        _worldArea2.Keys.CopyTo(keys, 0);
                        break;
                    default:
                        // The default branch also covers 0 and every value other than 1 and 2.
                        keys = new string[_japan.Keys.Count];
                        _japan.Keys.CopyTo(keys, 0);
                        break;
                }

                return keys;
            }
        }
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// Keyに対応したXpathを取得します
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string KeyXPath(string key)
        {
            // Unlike the indexer getter, the dictionary lookups below throw KeyNotFoundException
            // for a key missing from the selected table, for example 県名 when the area is 2.
            string path = string.Empty;
            // Keys such as 宿番号, 緯度, 経度 and じゃらんURL return an empty string because their table
            // entry has no expression.
            switch (_area)
            {
                case 1: path = _worldArea1[key];
                    break;
                case 2: path = _worldArea2[key];
                    break;
                default: path = _japan[key];
                    break;
            }
            return path;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// 項目に応じて値を整形します
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string custmizedValue(string name, string value)
        {
            string result = value;
            // Breadcrumb rule: after "エリア:" is removed, the text is split on ">" with empty pieces
            // dropped, and each key keeps one trimmed segment. For "エリア:A > B > C" the segments
            // are "A", "B" and "C", so 県名, 国名 and 大州 get "A".
            if (name.Equals("県名") || name.Equals("国名") || name.Equals("大州"))
            {
                // Indexes [0] without checking the length, so an empty value, or one containing
                // only the prefix and ">", throws IndexOutOfRangeException. A null value throws
                // before the split.
                result = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
            }
            else if (name.Equals("大エリア") || name.Equals("国"))
            {
                // Takes the second segment with no length check, so a breadcrumb with a single
                // segment throws IndexOutOfRangeException.
                result = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
            }
            else if (name.Equals("小エリア") || name.Equals("エリア1"))
            {
                // From the third segment onward the length is checked first, so a breadcrumb that
                // is too short gives an empty string instead of throwing. With "A > B" the split
                // has two segments, and 小エリア becomes "".
                string[] areas = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries);
                result = string.Empty;
                if (areas.Length >= 3)
                {
                    result = areas[2].Trim();
                }
            }
            else if (name.Equals("エリア2"))
            {
                // エリア2, エリア3 and エリア4 follow the same pattern with segments 3, 4 and 5, and each
                // requires at least 4, 5 or 6 segments.
                string[] areas = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries);
                result = string.Empty;
                if (areas.Length >= 4)
                {
                    result = areas[3].Trim();
                }
            }
            else if (name.Equals("エリア3"))
            {
                string[] areas = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries);
                result = string.Empty;
                if (areas.Length >= 5)
                {
                    result = areas[4].Trim();
                }
            }
            else if (name.Equals("エリア4"))
            {
                string[] areas = value.Replace("エリア:", "").Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries);
                result = string.Empty;
                if (areas.Length >= 6)
                {
                    result = areas[5].Trim();
                }
            }
            else if (name.Equals("ホテルランク"))
            {
                // The trailing dot in each pattern keeps the tests from overlapping: "ob_star15."
                // does not contain "ob_star1.", so a value holding "ob_star15." falls through to
                // the third branch and gives "1.5".
                if (value.Contains("ob_star05."))
                {
                    result = "0.5";
                }
                else if (value.Contains("ob_star1."))
                {
                    result = "1";
                }
                else if (value.Contains("ob_star15."))
                {
                    result = "1.5";
                }
                else if (value.Contains("ob_star2."))
                {
                    result = "2";
                }
                else if (value.Contains("ob_star25."))
                {
                    result = "2.5";
                }
                else if (value.Contains("ob_star3."))
                {
                    result = "3";
                }
                else if (value.Contains("ob_star35."))
                {
                    result = "3.5";
                }
                else if (value.Contains("ob_star4."))
                {
                    result = "4";
                }
                else if (value.Contains("ob_star45."))
                {
                    result = "4.5";
                }
                else if (value.Contains("ob_star5."))
                {
                    result = "5";
                }
                else
                {
                    // Any value that matches none of the patterns, including an empty one, becomes
                    // "0".
                    result = "0";
                }
            }
            else if (name.Equals("ホテル名"))
            {
                // Splits at full-width parentheses with empty pieces dropped and keeps the first
                // piece. For "X（Y）" the pieces are "X" and "Y", so the result is "X". An empty
                // value leaves no pieces and throws IndexOutOfRangeException.
                result = value.Split(new string[] { "（", "）" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
            }
            else if (name.Equals("ホテル名英語"))
            {
                // Keeps the second piece of the same split, giving "Y" for "X（Y）", or an empty
                // string when the text has no parenthesised part.
                string[] names = value.Split(new string[] { "（", "）" }, StringSplitOptions.RemoveEmptyEntries);
                result = string.Empty;
                if (names.Length >= 2)
                {
                    result = names[1].Trim();
                }
            }
            // Names with no rule here are stored unchanged, including every key of the domestic
            // table except 県名, 大エリア and 小エリア.
            return result;
        }
        #endregion

    }
}
