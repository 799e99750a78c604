/*
 * Checks a keyword against the site's product catalog. It loads baseUrl plus the keyword as UTF-8
 * and walks body, allContent, mainPadding and main down to an erroPage div. When no error div is
 * reached, the page counts as a real category: Contain then returns true and Path returns the full
 * URL. A failed download or a found error div gives false or an empty string.
 */
using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Ikea
{
    class IkeaCategory: Search
    {
        static string baseUrl;
        static IkeaCategory()
        {
            // Built once for the class from the "jp" site root, with the catalog path appended.
            baseUrl = Ikea.Site("jp") + @"/catalog/products/";
        }

        public static bool Contain(string keyword)
        {
            var doc = new HtmlDoc(-1);
            HtmlDocument hdoc = doc.Get(baseUrl + keyword, "UTF-8");
            if (hdoc == null)
                return false;

            HtmlNode node = hdoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
            HtmlNode wrapper = HtmlDoc.GetInner(node, "div", "id", "allContent");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "mainPadding");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "main");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "erroPage");
            
            // A null result means the error div was not found, which counts as success.
            if (wrapper == null)
            {
                return true;
            }
            return false;
        }

        public static string Path(string keyword)
        {
            var doc = new HtmlDoc(-1);
            HtmlDocument hdoc = doc.Get(baseUrl + keyword, "UTF-8");
            if (hdoc == null)
                return string.Empty;

            HtmlNode node = hdoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
            HtmlNode wrapper = HtmlDoc.GetInner(node, "div", "id", "allContent");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "mainPadding");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "main");
            wrapper = HtmlDoc.GetInner(wrapper, "div", "id", "erroPage");
            if (wrapper == null)
            {
                return baseUrl + keyword;
            }
            return string.Empty;
        }
    }
}
