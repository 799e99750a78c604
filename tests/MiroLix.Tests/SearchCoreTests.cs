/*
 * Checks the search base on small in-memory data. A category tree built with Cat is queried by
 * XPath and merged, and TestSite loads main and sub trees for an XML export that XmlSerializer
 * reads back. Records is filled from parallel workers, and the count parser and nation lookups run
 * on fixed strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using MiroLix.Search;
using Record = MiroLix.Search.Record;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>Search base: category tree, its XML export/import, record delivery, currency and culture.</summary>
    public class SearchCoreTests
    {
        /// <summary>An engine as small as can be: a loaded category tree (no engine in the build calls GetCategoryCount yet).</summary>
        private class TestSite : MiroLix.Search.Search
        {
            /// <summary>
            /// The first list added to _Category comes back as MainCategories in the export test
            /// and the second as SubCategories, so the order of these two adds matters.
            /// </summary>
            public TestSite(SiteCategories main, SiteCategories sub)
            {
                Site = "http://site.test/";
                _Category.Add(main.ToArray());
                _Category.Add(sub.ToArray());
            }

            /// <summary>
            /// Exposes the protected GetCategoryCount; text goes by ref because the call also
            /// rewrites the name.
            /// </summary>
            public string Count(ref string text)
            {
                return GetCategoryCount(ref text);
            }
        }

        private static SiteCategory Cat(XmlDocument xml, string level, string name, params SiteCategory[] children)
        {
            var c = new SiteCategory(xml, level);
            c["name"] = name;
            c["url"] = "http://site.test/" + name;
            foreach (var child in children) c.AppendChild(child);
            return c;
        }

        [Fact]
        public void SiteCategoriesGetByXpathAndMergeRange()
        {
            var xml = new XmlDocument();
            var tree = new SiteCategories { Cat(xml, "L0", "Books", Cat(xml, "L1", "Comics", Cat(xml, "L2", "Manga"))) };
            // The path must name every level, so skipping Comics finds nothing. Level counts from
            // zero at the root, and parent holds the direct parent's name.
            var manga = tree.Get("//Books//Comics//Manga");
            Assert.Equal("http://site.test/Manga", manga.Link);
            Assert.Equal(2, manga.Level);
            Assert.Equal("Comics", manga["parent"]);
            Assert.Null(tree.Get("//Books//Manga"));

            // Merging a second Books keeps only one, with its deep subtree, so depth stays three:
            // Books, Comics, Manga.
            tree.MergeRange(new SiteCategories { Cat(xml, "L0", "Books"), Cat(xml, "L0", "Music") });
            Assert.Equal(new[] { "Books", "Music" }, tree.Select(c => c.Title));
            Assert.Equal(3, tree.MaxDepth);
        }

        [Fact]
        public void ACategoryTreeExportedToXmlReadsBack()
        {
            var xml = new XmlDocument();
            var site = new TestSite(new SiteCategories { Cat(xml, "L0", "Books", Cat(xml, "L1", "Comics")), Cat(xml, "L0", "Music") },
                                    new SiteCategories { Cat(xml, "L0", "Comics") });
            string folder = Path.Combine(Path.GetTempPath(), "searchcore");
            Directory.CreateDirectory(folder);
            site.CategoryExportXml("site.xml", folder);

            MiroLix.Search.Search read;
            using (var stream = File.OpenRead(Path.Combine(folder, "site.xml")))
            {
                // The export is expected in the serialised form of the base Search type, with
                // nested subcategories.
                read = (MiroLix.Search.Search)new XmlSerializer(typeof(MiroLix.Search.Search)).Deserialize(stream);
            }
            Assert.Equal(new[] { "Books", "Music" }, read.MainCategories.Select(c => c.Title));
            Assert.Equal("Comics", read.MainCategories[0].SubCategory[0].Title);
            Assert.Equal(new[] { "Comics" }, read.SubCategories.Select(c => c.Title));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RecordsDeliversEachRecordAddedFromParallelWorkers()
        {
            var got = new List<string>();
            using (var records = new Records(false))
            {
                // The lock is there because adds come from several threads and the handler may run
                // on any of them.
                records.OnNewRecordIsGotEvent += (s, e) =>
                {
                    var args = (SearchEventArgs)e;
                    Assert.False(args.Error);
                    lock (got) got.Add(args.Product.ID[Code.ASIN]);
                };
                Parallel.For(0, 100, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
                {
                    var rec = new Record();
                    rec.ID[Code.ASIN] = "B" + i;
                    records.Add(rec);
                });
                Assert.Equal(100, records.Count);
                Assert.NotNull(records["B42"]);
            }
            // The names are compared sorted because parallel adds deliver records in no fixed
            // order.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => "B" + i).OrderBy(a => a), got.OrderBy(a => a));
        }

        [Fact]
        public void GetCategoryCountTakesTheCountOutOfTheName()
        {
            var site = new TestSite(new SiteCategories(), new SiteCategories());
            // The entity is decoded, the bracketed count is cut from the name and its comma
            // dropped, so 1,234 gives 1234.
            string text = "Books&amp;Comics (1,234)";
            Assert.Equal("1234", site.Count(ref text));
            Assert.Equal("Books&Comics", text.Trim());
            text = "Music";
            Assert.Equal("", site.Count(ref text));
        }

        [Fact]
        public void CurrencyAndCultureFollowTheNation()
        {
            // Only the currency sign and the nation's grouping mark go. The decimal mark stays as
            // written: a point for the US, a comma for Germany.
            Assert.Equal("1234.50", Currency.GetValue("$ 1,234.50", Nation.UnitedStates));
            Assert.Equal("1234,50", Currency.GetValue("EUR 1.234,50", Nation.Germany));
            Assert.Equal("ja-JP", new MiroLix.Search.Search().Culture.NationName);
            Assert.Equal("de-DE", new NationCulture(Nation.Germany).NationName);
            Assert.Equal("de-AT", new NationCulture(Nation.Austria).NationName);
            Assert.Equal("en-US", new NationCulture(Nation.Global).NationName);
        }
    }
}
