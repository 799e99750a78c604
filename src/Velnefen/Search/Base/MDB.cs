/*
 * Creates and checks an OLE DB database file at one path given to the constructor, using the ACE
 * provider string from ConnectString. Create deletes any existing file and builds a new empty
 * database through an ADOX catalog. isValid counts a successful connection open as proof that the
 * file is usable.
 */
using ADOX;
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MiroLix.Search.Base
{
    public class MDB
    {
        private readonly string path;
        public MDB(string path)
        {
            this.path = path;
        }

        public bool Create()
        {
            var catalog = new CatalogClass();
            try
            {
                // Any existing file at path is deleted first, so Create always starts from an
                // empty database.
                if (File.Exists(path))
                    File.Delete(path);

                catalog.Create(ConnectString);
                // The connection the catalog opened is released here, and the catalog itself is
                // released in finally. FinalReleaseComObject loops until the runtime wrapper's
                // count reaches zero.
                FinalReleaseComObject(catalog.ActiveConnection);
                return true;
            }
            catch (COMException)
            {
                // Only COM failures become false; IO errors from deleting the file still propagate
                // to the caller.
                return false;
            }
            finally
            {
                FinalReleaseComObject(catalog);
            }
        }

        /// <summary>
        /// validates .mdb file by making connection. if no error then seems valid
        /// </summary>
        public bool isValid()
        {
            bool b = false;
            if (!File.Exists(path)) return false;
            try
            {
                var sqlCon = new OleDbConnection(ConnectString);
                sqlCon.Open();
                b = true;
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                // Any failure to open is shown to the user as full exception text in a message box
                // and returned as false.
                b = false;
                MessageBox.Show("Error : " + ex.ToString());
            }
            return b;
        }

        private static void FinalReleaseComObject(object obj)
        {
            // Repeats until the runtime wrapper's reference count reaches zero.
            // A non-COM object is left alone (ReleaseComObject would throw ArgumentException).
            while (Marshal.IsComObject(obj) && Marshal.ReleaseComObject(obj) > 0)
            {
            }
        }

        public string ConnectString
        {
            get
            {
                return string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", path);
            }
        }
    }
}
