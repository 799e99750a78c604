/*
 * Uri extensions that compare addresses while ignoring scheme and query values.
 */
using System;
using System.Linq;
using MiroLix.Net;

namespace MiroLix.Search {
    public static class UriEx {

        public static string AbsoluteUriWithoutQuery(this Uri uri) {
            return uri.AbsoluteUri.Split(new char[] { '?' })[0];
        }

        public static string AbsoluteUriWithoutSchema(this Uri uri) {
            return (uri.AbsoluteUri.IndexOf("://") > 0 ? uri.AbsoluteUri.Substring(uri.AbsoluteUri.IndexOf("://") + 3) : uri.AbsoluteUri);
        }

        public static bool EqualExceptSchemaAndQueryValue(this Uri uri, Uri to) {

            var paramUri = HtmlDoc.CreateDictionary(uri.Query.Trim(new char[] { '?' }));
            var to_paramUri = HtmlDoc.CreateDictionary(to.Query.Trim(new char[] { '?' }));

            if ((to_paramUri.Keys.Count() + paramUri.Keys.Count()) > 0) {
                if (to_paramUri.Keys.Count() != paramUri.Keys.Count()) return false;
                if (!to_paramUri.Keys.Any(t => paramUri.Keys.Any(s => s.Equals(t)))) return false;
            }
            return new Uri(uri.AbsoluteUriWithoutQuery()).AbsoluteUriWithoutSchema().Equals(new Uri(to.AbsoluteUriWithoutQuery()).AbsoluteUriWithoutSchema());
        }

    }

}
