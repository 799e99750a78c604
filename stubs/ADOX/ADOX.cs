// Stand-in for the ADOX COM types (Microsoft ADO Ext. for DDL and Security, interop assembly
// "ADOX"), which need COM and the ACE OLE DB provider and so can't be had under Mono.
// Only what src/ADOX/ADOX.cs and MDB.cs use: Catalog (type name), _Collection (base of
// _DynaCollection, which redeclares its three members with new) and CatalogClass (new, Create,
// ActiveConnection). It cannot write a real Access file: Create makes the empty file named by
// the connection string's Data Source, and ActiveConnection is that connection string.
using System.Collections;
using System.Data.Common;
using System.IO;

namespace ADOX
{
    public interface Catalog
    {
    }

    public interface _Collection
    {
        int Count { get; }
        IEnumerator GetEnumerator();
        void Refresh();
    }

    public class CatalogClass : Catalog
    {
        public object ActiveConnection { get; private set; }

        public object Create(string ConnectString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectString };
            File.WriteAllBytes((string)builder["Data Source"], new byte[0]);
            ActiveConnection = ConnectString;
            return ActiveConnection;
        }
    }
}
