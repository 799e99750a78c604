#region Using Directives

using System;
using System.Collections.Generic;
using MiroLix.IO;
using MiroLix.Search;
using MiroLix.Search.AmazonPai;

#endregion

namespace AmazonScraper
{
    /// <summary>
    /// 商品広告API使用クラス
    /// </summary>
    class ProductAdvertising
    {
        /// <summary>
        /// PAリスト
        /// </summary>
        private static List<string[]> pa = new List<string[]>();

        /// <summary>
        /// One generator for all calls (new ones made at the same moment repeat the same picks);
        /// Random is not thread-safe, so it is used under its lock.
        /// </summary>
        private static readonly Random rnd = new Random();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        static ProductAdvertising()
        {
            List<string[]> addList = new List<string[]>()
            {
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
                new string[]{ "YOUR_ASSOCIATE_TAG", "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" },
            };
            // The built-in entries are checked the same way as the pa.csv rows below.
            foreach (var temp in addList)
            {
                if (new AmazonPai(Nation.Japan, temp[1], temp[2], temp[0], null).Isvalid())
                {
                    pa.Add(temp);
                }
            }

            // Each row is read as associate tag, access key, secret key in that order, the same
            // layout as the built-in entries. The file is decoded as Shift_JIS.
            foreach (var temp in new CSV("pa.csv", ",", "Shift_JIS"))
            {
                // A row with fewer than three columns would stop the whole static constructor.
                if (temp.Length < 3) continue;

                // AmazonPai takes the access key, secret key, then tag, so the columns are passed
                // as 1, 2, 0.
                AmazonPai pai = new AmazonPai(Nation.Japan, temp[1], temp[2], temp[0], null);

                // Only rows that pass this check join the pool.
                if (pai.Isvalid())
                {
                    pa.Add(temp);
                }
            }
        }

        /// <summary>
        /// 指定アイテムの売れ筋順位(?)を取得
        /// </summary>
        public string SalesRank(string asin)
        {
            // The upper bound is exclusive, so 3 valid entries give picks 0 to 2. With no valid
            // entry there is nothing to ask.
            if (pa.Count == 0)
            {
                return string.Empty;
            }
            int pick;
            lock (rnd)
            {
                pick = rnd.Next(0, pa.Count);
            }
            string[] pair = pa[pick];
            AmazonPai pai = new AmazonPai(Nation.Japan, pair[1], pair[2], pair[0], null);
            // This pause runs outside the lock, so every call waits at least 500 ms.
            System.Threading.Thread.Sleep(500);

            string ret = string.Empty;
            // Only the request itself is serialized, so parallel jobs take turns here.
            lock (pa)
            {
                ret = pai.SalesRank(asin);
            }
            return ret;
        }
    }
}
