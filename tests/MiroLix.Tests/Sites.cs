using System;
using System.IO;
using System.Net;
using System.Threading;
using MiroLix.Net;

namespace MiroLix.Tests
{
    /// <summary>
    /// The site stand-in on the pages of Data/&lt;area&gt;, with HtmlDoc routed through it and no retries.
    /// </summary>
    static class Sites
    {
        /// <summary>
        /// Amazon's analytics report makes its database view, a control, on a pool thread, and Mono's
        /// WindowsFormsSynchronizationContext posts to the thread of the first control made. As the
        /// program's main form does, a control is made first on the test thread, which the tests pump;
        /// the thread's context stays as it was.
        /// </summary>
        static Sites()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            new System.Windows.Forms.Control().Dispose();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static Stubs.SiteServer Start(string area)
        {
            return Start(new Stubs.SiteServer(Folder(area)));
        }

        internal static string Folder(string area)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", area);
        }

        internal static T Start<T>(T site) where T : Stubs.SiteServer
        {
            site.Start();
            WebRequest.DefaultWebProxy = site.Proxy;
            HtmlDoc.RetryCntMax = 0;
            return site;
        }
    }
}
