using System;
using System.IO;
using System.Net;
using MiroLix.Net;

namespace MiroLix.Tests
{
    /// <summary>
    /// The site stand-in on the pages of Data/&lt;area&gt;, with HtmlDoc routed through it and no retries.
    /// </summary>
    static class Sites
    {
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
