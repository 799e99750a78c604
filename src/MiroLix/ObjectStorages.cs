/*
 * Reads and writes objects in one tenant's storage. The constructor authenticates through Conoha
 * and builds the base URL from the endpoint document. GetResource and UploadResource pack their
 * arguments into an ObjectStorageBow and queue a worker on ThreadsPoolEx, so they return at once.
 * The worker calls the optional callback later, on a pool thread. ThreadsPoolEx.Wait blocks until
 * queued work ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JSIStudios.SimpleRESTServices.Client;
using JSIStudios.SimpleRESTServices.Client.Json;
using System.IO;
using System.IO.Compression;
using System.Net;

using MiroLix.IO;
using MiroLix.IO.Compression;
using MiroLix.IO.Json;

using MiroLix.Threading;

namespace MiroLix {
  namespace Conoha {
    namespace ObjectStorages {
      public class ObjectStorage<req> {
        private Conoha Conoha { get; set; }
        public string Entry { get; set; }
        public ObjectStorage(string tenant_name, string tenant_id, string username = "", string password = "") {
          Conoha = new Conoha(username, password, tenant_name);
          // tenant_id is appended directly, with no separator added here.
          Entry = ((dynamic)Conoha.Entry).japan.ObjectStorageService + tenant_id;
        }
        private List<string> Containers { get; set; }
        public void GetResource(string resource_name, string container = "default", Func<Byte[], HttpStatusCode, int> action = null) {
          // The bow's type arguments must match the cast in fetchResource, or the `as` there
          // yields null.
          ThreadsPoolEx.EnqueTask(fetchResource, new ObjectStorageBow<req, Byte[], HttpStatusCode>() { Entry = Entry, Container = container, Resource = resource_name, action = action });
        }
        public void UploadResource(string resource_name, req body, string container = "default", Func<string, HttpStatusCode, int> action = null) {
          ThreadsPoolEx.EnqueTask(uploadResource, new ObjectStorageBow<req, string, HttpStatusCode>() { Entry = Entry, Body = body, Container = container, Resource = resource_name, action = action });
        }
        /// <summary>
        /// Content-Encoding is compared upper-cased, so "gzip" selects GZipStream; the read timeout
        /// is set only on uncompressed streams.
        /// </summary>
        public Stream ExtractResponse(HttpWebResponse webResponse, int readTimeOut = 1000) {
          string encoding = webResponse.ContentEncoding.ToUpperInvariant();
          switch (encoding) {
          case "GZIP":
            return new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress);
          case "DEFLATE":
            return new DeflateStream(webResponse.GetResponseStream(), CompressionMode.Decompress);
          default:
            var readStream = webResponse.GetResponseStream();
            readStream.ReadTimeout = readTimeOut;
            return readStream;
          }
        }
        /// <summary>
        /// Reads the whole body as text and copies every header, in the delegate shape Execute
        /// accepts for building a Response.
        /// </summary>
        private Response BuildWebResponse(HttpWebResponse resp, bool result) {
          if (resp == null) {
            throw new ArgumentNullException("resp");
          }

          string body;
          // The reader disposes the decompressing or raw response stream once the body is read.
          using (var reader = new StreamReader(this.ExtractResponse(resp))) {
            body = reader.ReadToEnd();

          }

          var headers = new List<HttpHeader>(

              resp.Headers.AllKeys.Select<string, HttpHeader>(delegate(string key) {
                return new HttpHeader(key, resp.GetResponseHeader(key));
              }));

          return new Response(resp.StatusCode, headers, body);
        }

        private void uploadResource(object obj) {
          var bow = obj as ObjectStorageBow<req, string, HttpStatusCode>;

          // For example, container "default" and resource "a.txt" give Entry + "/default/a.txt".
          string url = string.Format("{0}/{1}/{2}", Entry, bow.Container, bow.Resource);

          // The token comes from construction and is null if authentication failed.
          var res = new JsonRestServices().Execute(new Uri(url), HttpMethod.PUT, bow.Body, new Dictionary<string, string>() {
                    { "X-Auth-Token", Conoha.Token }
          });

          if (bow.action != null) {
            // The callback receives the URL and status, not a response body; its int result is
            // ignored.
            bow.action(url, res.StatusCode);
          }
        }
        private void fetchResource(object obj) {
          var bow = obj as ObjectStorageBow<req, Byte[], HttpStatusCode>;

          string url = string.Format("{0}/{1}/{2}", Entry, bow.Container, bow.Resource);

          var res = new JsonRestServices().Execute(new Uri(url), HttpMethod.GET, new Func<HttpWebResponse, bool, Response>(this.BuildWebResponse));

          if (bow.action != null) {
            byte[] body = null;
            try {
              // The raw body is parsed as JSON into a byte array; on failure body stays null, and
              // the callback still runs with the status.
              body = new JsonStringSerializer().Deserialize<Byte[]>(res.RawBody);
            } catch (Exception) {
            }
            bow.action(body, res.StatusCode);
          }
        }
      }
      /// <summary>
      /// Carries one request's parameters through the single state object the thread pool passes;
      /// RSP and S are the callback's argument types.
      /// </summary>
      class ObjectStorageBow<REQ, RSP, S> {
        public REQ Body { get; set; }
        public string Entry { get; set; }
        public string Container { get; set; }
        public string Resource { get; set; }
        public Func<RSP, S, int> action { get; set; }
      }
    }
  }
}
