/*
 * Starts the main window only when no other process holds the named mutex, so a second launch
 * exits at once; the settings file is opened when the class first loads.
 */
#region Using Directives

using System;
using System.Threading;
using System.Web;
using System.Windows.Forms;

using AmazonScraper.MainForms;

using MiroLix.IO;

#endregion

namespace AmazonScraper
{
    /// <summary>
    /// メインクラス
    /// </summary>
    static class Program
    {
        public static int MaxDegreeOfParallelism = 2;
        /// <summary>
        /// 設定値
        /// </summary>
        private static Ini _setting = new Ini(@"./setting.ini", false);

        /// <summary>
        /// Mutex
        /// </summary>
        private static Mutex _mutex;

        /// <summary>
        /// メインエントリポイント
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Passing false creates the mutex unowned, so it is claimed only by the zero-timeout
            // wait below.
            _mutex = new Mutex(false, "AmazonScraper");

            if (!_mutex.WaitOne(0, false))
            {
                // Another process already owns the mutex, so this launch ends without opening a
                // window.
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AmazonScraperMainForm());
        }
    }
}
