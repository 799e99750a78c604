using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.AmazonPai;
using Xunit;

namespace MiroLix.Tests
{
    public class PaApiTests
    {
        internal const string Key = "AKIDTEST", Secret = "test-secret", Tag = "tag-22";

        static Stubs.SiteServer Start()
        {
            return Sites.Start(new Stubs.PaApiServer(Path.Combine(Sites.Folder("PaApi"), "items.txt"), Key, Secret));
        }

        [Fact]
        public void IsvalidWithTheStandInsKey()
        {
            using (Start())
            {
                Assert.True(new AmazonPai(Nation.Japan, Key, Secret, Tag).Isvalid());
            }
        }

        [Fact]
        public void WrongSecretIsRefused()
        {
            using (Start())
            {
                var pai = new AmazonPai(Nation.Japan, Key, "wrong", Tag);
                Assert.False(pai.Isvalid());
                Assert.StartsWith("[SignatureDoesNotMatch]", pai.LastErrorMsg);
            }
        }

        [Fact]
        public void DoByAsin()
        {
            using (Start())
            {
                var list = new AmazonPai(Nation.Japan, Key, Secret, Tag).Do(new Condition { ASIN = "B000000002", Limit = 10 });
                var rec = Assert.Single(list);
                Assert.Equal("B000000002", rec.ID[Code.ASIN]);
                Assert.Equal("Blue Shoe", rec.Name);
                Assert.Equal("345", rec.Rank);
                // Prices have two decimals followed by the currency in parentheses; the currency
                // follows the nation, as the USD case below shows.
                Assert.Equal("2500.00(JPY)", rec.Price);
                // The product link is built on the store host of the nation, here Japan.
                Assert.Equal("http://www.amazon.co.jp/dp/B000000002", rec.Uri);
            }
        }

        [Fact]
        public void DoByKeyword()
        {
            using (Start())
            {
                var pai = new AmazonPai(Nation.UnitedStates, Key, Secret, Tag);
                var list = pai.Do(new Condition { Keys = new List<string> { "shoe" }, Limit = 10 });
                Assert.Equal(new[] { "B000000001", "B000000002" }, list.Select(r => r.ID[Code.ASIN]));
                // Each item keeps its own title, not the first item's.
                Assert.Equal(new[] { "Red Shoe", "Blue Shoe" }, list.Select(r => r.Name));
                Assert.Equal("2500.00(USD)", list[1].Price);
                // Two keys are joined by '+' into one Keywords value.
                Assert.Equal("B000000002", Assert.Single(pai.Do(new Condition { Keys = new List<string> { "blue", "shoe" }, Limit = 10 })).ID[Code.ASIN]);
            }
        }

        [Fact]
        public void SalesRank()
        {
            using (Start())
            {
                var pai = new AmazonPai(Nation.Japan, Key, Secret, Tag);
                Assert.Equal("6789", pai.SalesRank("B000000003"));
                Assert.Equal("", pai.SalesRank("B000000009"));
            }
        }

        [Fact]
        public void IsFulfilledByAmazonAsksForAmazonsOffers()
        {
            using (Start())
            {
                var pai = new AmazonPai(Nation.Japan, Key, Secret, Tag);
                var shoes = pai.Do(new Condition { Keys = new List<string> { "shoe" }, Limit = 10 }).Cast<AmazonPaiRecord>().ToList();
                Assert.True(shoes[0].IsFulfilledByAmazon);
                Assert.False(shoes[1].IsFulfilledByAmazon);
            }
        }

        [Fact]
        public void SignatureOfAKnownRequest()
        {
            var request = new Dictionary<string, string>
            {
                { "Service", "AWSECommerceService" }, { "Operation", "ItemSearch" },
                { "Keywords", "red shoe+靴" }, { "AssociateTag", Tag }, { "Timestamp", "2014-01-01T00:00:00Z" },
            };
            // The fixed Timestamp makes the URL reproducible; Sign adds AWSAccessKeyId itself,
            // since the dictionary does not contain it.
            string url = new SignedRequestHelper(Nation.Japan, Key, Secret).Sign(request);

            // Ordinal order puts AWSAccessKeyId before AssociateTag; RFC 3986 encodes ' ' '+' ':' and UTF-8.
            string query = "AWSAccessKeyId=AKIDTEST&AssociateTag=tag-22&Keywords=red%20shoe%2B%E9%9D%B4&Operation=ItemSearch" +
                           "&Service=AWSECommerceService&Timestamp=2014-01-01T00%3A00%3A00Z";
            // The expected signature is computed independently: HMAC-SHA256 of the method, host,
            // path and sorted query, each on its own line, keyed with the secret and
            // Base64-encoded.
            string signature = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes(Secret))
                .ComputeHash(Encoding.UTF8.GetBytes("GET\nwebservices.amazon.co.jp\n/onca/xml\n" + query)));
            // The Base64 signature can contain '+', '/' and '=', so it is escaped before it is
            // appended.
            Assert.Equal("http://webservices.amazon.co.jp/onca/xml?" + query + "&Signature=" + Uri.EscapeDataString(signature), url);
        }

        [Fact]
        public void UnsupportedNationFallsBackToTheHtmlScraper()
        {
            using (var server = Start())
            {
                // No signing host exists for Australia, yet AmazonPai still answers by fetching
                // amazon.com.au pages.
                Assert.Throws<Exception>(() => new SignedRequestHelper(Nation.Australia, Key, Secret));
                new AmazonPai(Nation.Australia, Key, Secret, Tag).Do(new Condition { Status = CondStatus.CondASin, ASIN = "B000000001", Limit = 10 });
                Assert.Contains(server.Requests, r => r.StartsWith("GET http://www.amazon.com.au/") && r.Contains("B000000001"));
                // No request may reach a PA-API host for this nation.
                Assert.DoesNotContain(server.Requests, r => r.Contains("webservices."));
            }
        }

        [Fact]
        public void ProductAdvertisingSalesRankUsesTheValidPaCsvRows()
        {
            using (Start())
            {
                // Only the row with the stand-in's secret is valid; the built-in placeholders, the
                // wrong secret and the short row must stay out of the pool, or some picks would give "".
                File.WriteAllLines("pa.csv", new[] { Tag + "," + Key + "," + Secret, Tag + "," + Key + ",wrong", Tag + "," + Key });
                try
                {
                    var pa = new AmazonScraper.ProductAdvertising();
                    // Three calls, each expected to give "12", so the lookups must keep working
                    // across repeated picks.
                    for (int i = 0; i < 3; i++)
                        Assert.Equal("12", pa.SalesRank("B000000001"));
                }
                finally
                {
                    File.Delete("pa.csv");
                }
            }
        }
    }
}
