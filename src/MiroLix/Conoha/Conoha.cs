/*
 * Authenticates against an identity service and keeps the token. The constructor reads endpoints
 * from an embedded JSON resource, POSTs tenant name and password credentials to the
 * japan.IdentityService tokens URL, and reads access.token.id from the reply. The Can flags become
 * true only when a non-empty token arrives; a reply that fails to parse leaves Token null and the
 * flags false.
 */
using System;
using System.Text;

using MiroLix.IO.Json;

using JSIStudios.SimpleRESTServices.Client;
using JSIStudios.SimpleRESTServices.Client.Json;

namespace MiroLix.Conoha {
  public class Conoha {
    private string UrlToken { get; set; }
    public string Token { get; set; }
    public DJson Entry { get; set; }
    public Conoha(string username = "", string password = "", string tenant = "") {
      var assembly = System.Reflection.Assembly.GetExecutingAssembly();
      var resourceName = "MiroLix.Conoha.entries.json";

      // If the resource is absent, GetManifestResourceStream returns null and the StreamReader
      // constructor throws.
      using (var reader = assembly.GetManifestResourceStream(resourceName)) {
        using (var sr = new System.IO.StreamReader(reader)) {
          Entry = DJson.Parse(sr.ReadToEnd());
        }
      }

      UrlToken = ((dynamic)Entry).japan.IdentityService + "/tokens";

      var req = new {
        auth = new {
          tenantName = tenant,
          passwordCredentials = new {
            username = username,
            password = password,
          }
        }
      };

      // An exception from this request is not caught; only the parsing below is guarded.
      var res = new JsonRestServices().Execute(new Uri(UrlToken), HttpMethod.POST, null, DJson.Serialize(req, Encoding.UTF8)).RawBody;
      try {
        var j = DJson.Parse(res);
        Token = j.access.token.id;
        CanUpload = CanRemove = CanModify = Token.Length > 0;
      } catch (Exception) {
      }
    }
    public bool CanUpload { get; set; }
    public bool CanModify { get; set; }
    public bool CanRemove { get; set; }
  }
}
