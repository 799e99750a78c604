/*
 * Manages a set of encrypted API credential records kept in a length-prefixed binary file, and
 * uses them to look up each code of a one-column input CSV on the Japan, UnitedStates,
 * UnitedKingdom and Germany endpoints, writing one merged row per code. On load,
 * ReloadFromLocalStorage fills _accountInfos, and updateAmazonList checks each record, drops bad
 * ones and rewrites the file; the add dialog and the Remove menu also change _accountInfos and
 * rewrite the file. The Extract button starts bgWorker, whose JobExport splits the input into one
 * chunk per stored account. The per-account SubApiJob runs the per-endpoint SubApiJob for each of
 * four clients, retrying failed rows, and ChkAsin then merges the per-nation records into output
 * rows. tokenApiSource and isApiCanceled are shared by all these parallel loops, and m_sync
 * carries list-view updates back to the UI thread.
 */
#define _TRACE

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Xml;
using System.Security.AccessControl;

using MiroLix.Search.AmazonPai;
using MiroLix.Search.Amazon;
using MiroLix.Jobs;
using MiroLix.IO;

namespace MiroLix.Search.Amazon
{
    using AmazonPai = MiroLix.Search.AmazonPai.AmazonPai;

    public class ProductAdv : UserControl
    {
        /// <summary>
        /// Written as the version attribute of every new record, and GetAccountInfo matches only
        /// records whose root carries this same value. Changing it makes stored records unreadable,
        /// and updateAmazonList then removes them as invalid.
        /// </summary>
        private static string Version = "1.0.0";
        /// <summary>
        /// Fallback folder for the account file, used when the working-directory file is not
        /// writable.
        /// </summary>
        private static string TempPath = Path.Combine(Path.GetTempPath(), "ProductAdvertising");
        /// <summary>
        /// Passed as the key to both AESEncryption.Encrypt and Decrypt, so records can only be read
        /// back with the same value.
        /// </summary>
        private const string _mySecKey = "ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// Caps the accounts btnAdd_Click allows, the records updateAmazonList checks, and the
        /// outer parallelism in JobExport.
        /// </summary>
        private int _MaxAccountNumber = 20;
        /// <summary>
        /// Upper bound on parallel requests inside each SubApiJob call; the actual degree is the
        /// smaller of this and the item count.
        /// </summary>
        private int para = 16;
        private bool _enable2Export;

        /// <summary>
        /// Captured in the constructor, so the control must be created on the UI thread for posted
        /// list-view updates to run there.
        /// </summary>
        SynchronizationContext m_sync;

        public ProductAdv()
        {
            InitializeComponent();

            // One dialog instance is reused, and every close runs _addPaApiForm_FormClosed, which
            // stores the entered credentials if they were accepted.
            _addPaApiForm.StartPosition = FormStartPosition.CenterParent;
            _addPaApiForm.FormClosed += _addPaApiForm_FormClosed;

            m_sync = SynchronizationContext.Current;

            // The field initializer has already set _paapiFile to the working-directory path
            // before this runs. If the current user's rule lacks WriteData, storage moves to
            // accounts.bin under TempPath, which is created first.
            FileSystemAccessRule rule = MiroLix.IO.AccessPermission.GetCurrentAccessRule(_paapiFile);
            if (!rule.FileSystemRights.HasFlag(FileSystemRights.WriteData))
            {
                if (!Directory.Exists(TempPath))
                {
                    Directory.CreateDirectory(TempPath);
                }

                _paapiFile = Path.Combine(TempPath, "accounts.bin");
            }
        }

        /// <summary>
        /// 加載データ
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Load Required Account Data
            ReloadFromLocalStorage();

            // Must follow ReloadFromLocalStorage, because it checks the records just read and
            // rewrites the file without the rejected ones.
            updateAmazonList();

            // Result columns come from _defaultOutputColumn, so column indexes match the positions
            // of infoString in ChkAsin and the URL indexes in _nationUrlList.
            listResults.Columns.Clear();
            foreach (string str in _defaultOutputColumn)
            {
                ColumnHeader ch = new ColumnHeader();
                ch.Text = str;
                listResults.Columns.Add(ch);
            }

            InitResultMenu();

            base.OnLoad(e);
        }

        private AddPaApiForm _addPaApiForm = new AddPaApiForm();
        /// <summary>
        /// Product Advertising API 情報管理画面を開く
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The limit is enforced only here, before the dialog opens; Save2LocalStorage itself
            // does not check it.
            if (_accountInfos.Count >= _MaxAccountNumber)
            {
                MessageBox.Show("Remove one of the account listed above before add more account", "Notice");
                return;
            }
            _addPaApiForm.ShowDialog();
        }

        /// <summary>
        /// Default location of the account file, replaced in the constructor when it cannot be
        /// written.
        /// </summary>
        string _paapiFile = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "accounts.bin");

        /// <summary>
        /// Each entry is one encrypted XML record from CreateNewAccountInfo, in file order.
        /// JobExport also uses this count to decide how many chunks the input is split into.
        /// </summary>
        List<byte[]> _accountInfos = new List<byte[]>();
        /// <summary>
        /// Nineteen columns: the input code, ASIN, title, then new price, used price and rank for
        /// each of the four nations, then four URLs at indexes 15 to 18.
        /// </summary>
        List<string> _defaultOutputColumn = new List<string>() 
        {
            "Inputted Code", "ASIN", "Title", "LowestNewPrice(Japan)", "LowestUsedPrice(Japan)","Rank(Japan)", 
            "LowestNewPrice(UnitedStates)", "LowestUsedPrice(UnitedStates)", "Rank(UnitedStates)",
            "LowestNewPrice(UnitedKingdom)", "LowestUsedPrice(UnitedKingdom)", "Rank(UnitedKingdom)",
            "LowestNewPrice(Germany)", "LowestUsedPrice(Germany)", "Rank(Germany)",
            "Product Japan URL", "Product UnitedStates URL", "Product UnitedKingdom URL", "Product Germany URL"
        };

        /// <summary>
        /// JobExport creates one client per entry, in this order, for every valid account.
        /// </summary>
        List<Nation> _nationList = new List<Nation>()
        {
            Nation.Japan, 
            Nation.UnitedStates,
            Nation.UnitedKingdom,
            Nation.Germany,
        };

        /// <summary>
        /// Maps a nation to the index of its URL in a result row; for example, Germany 18 is
        /// "Product Germany URL". InitResultMenu uses it to build the open-link items.
        /// </summary>
        IDictionary<Nation, int> _nationUrlList = new Dictionary<Nation, int>()
        {
            { Nation.Japan, 15 },
            { Nation.UnitedStates, 16 },
            { Nation.UnitedKingdom, 17 },
            { Nation.Germany, 18 },
        };
        
        /// <summary>
        /// Area names accepted in a stored record; a record whose area is not a key counts as
        /// invalid. New records are stored with "UnitedStates".
        /// </summary>
        IDictionary<string, Nation> _dic = new Dictionary<string, Nation>()
        {
            { "UnitedStates", Nation.UnitedStates },
            { "Japan", Nation.Japan },
            { "UnitedKingdom", Nation.UnitedKingdom },
            { "Germany", Nation.Germany },
            { "France", Nation.France },
            { "Canada", Nation.Canada },
            { "China", Nation.China },
            { "Italy", Nation.Italy },
            { "Spain", Nation.Spain },
        };

        /// <summary>
        /// Whether the results are written to the output file
        /// </summary>
        public bool Enable2Export
        {
            // The field defaults to false, so JobExport builds the output but skips output.flush
            // unless a caller sets this.
            get { return _enable2Export; }
            set { _enable2Export = value; }
        }

        /// <summary>
        /// Checks every stored record and lists the usable ones, then drops the rest from
        /// _accountInfos and from the file.
        /// </summary>
        private void updateAmazonList()
        {
            // Kept so the user can be told afterwards if any record was removed.
            int orgCount = _accountInfos.Count;

            // Lets pending UI messages run before the account list is cleared.
            Application.DoEvents();
            listAmazonAccount.Items.Clear();

            // Removing inside the loop would shift the indexes the other iterations read.
            List<byte[]> invalid = new List<byte[]>();
            // Only the first _MaxAccountNumber records are checked; any records beyond that are
            // neither listed nor removed.
            Parallel.For(0, Math.Min(_accountInfos.Count, _MaxAccountNumber),
            delegate(int i)
            {
                string area, account, access, secretaccess;

                try
                {
                    // A record is invalid if decryption or parsing fails, any field is empty, or
                    // its area is not in _dic.
                    if (!GetAccountInfo(_accountInfos[i], out area, out account, out access, out secretaccess) ||
                        area.Length == 0 || account.Length == 0 ||
                        access.Length == 0 || secretaccess.Length == 0 ||
                        !_dic.ContainsKey(area))
                    {
                        lock (invalid) invalid.Add(_accountInfos[i]);
                        return;
                    }

                    string[] infoString = new string[] { account, access, secretaccess };

                    // The check uses the UnitedStates endpoint whatever area the record holds.
                    AmazonPai search = new AmazonPai(Nation.UnitedStates, access, secretaccess, account);
                    if (search.Isvalid())
                    {
                        // The ListView must be changed on the UI thread. Rows arrive in completion
                        // order, so their order can differ from _accountInfos.
                        m_sync.Post(delegate { listAmazonAccount.Items.Add(new ListViewItem(infoString)); }, null);
                    }
                    else
                    {
                        lock (invalid) invalid.Add(_accountInfos[i]);
                    }
                }
                catch
                {
                }
            });
            // RemoveAll with invalid.Contains compares byte[] by reference, so exactly the
            // rejected array instances are removed. A record whose check threw an exception is
            // kept but not listed.
            _accountInfos.RemoveAll(invalid.Contains);

            if (orgCount != _accountInfos.Count)
            {
                MessageBox.Show("One or more of your accounts used last time has been removed from local storage due to information mismatch.");
            }

            // The file is rewritten on every call, even when nothing was removed.
            Rewrite2LocalStorage(_accountInfos);
        }
        /// <summary>
        /// _addPaApiFormが閉じたとき、情報が追加されたら、listViewに追加する。
        /// </summary>
        void _addPaApiForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close of the dialog, whether or not credentials were accepted.
            AddPaApiForm p = sender as AddPaApiForm;

            if (p.GotValidId)
            {
                string[] accountInfoView = new string[3] { p.AccountId, p.AccessKeyId, p.SecretAccessKey };
                // An account counts as a duplicate only if all three visible columns (account ID,
                // access key, secret key) match an existing row.
                foreach (ListViewItem item in listAmazonAccount.Items)
                {
                    if (item.SubItems[0].Text.Equals(accountInfoView[0]) &&
                        item.SubItems[1].Text.Equals(accountInfoView[1]) &&
                        item.SubItems[2].Text.Equals(accountInfoView[2]))
                    {
                        MessageBox.Show("Current account has been included in your appclication.");
                        return;
                    }
                }

                listAmazonAccount.Items.Add(new ListViewItem(accountInfoView));
                // New records are stored with area "UnitedStates", which is a key of _dic, so
                // updateAmazonList accepts them on the next load.
                if (!Save2LocalStorage(CreateNewAccountInfo(Nation.UnitedStates.ToString(), p.AccountId, p.AccessKeyId, p.SecretAccessKey)))
                {
                    MessageBox.Show("The number of amazon accounts has reached the limit in current license.");
                }
            }
        }

        /// <summary>
        /// Appends the record and rewrites the whole file from _accountInfos, not just the new
        /// entry.
        /// </summary>
        private bool Save2LocalStorage(byte[] binary)
        {
            _accountInfos.Add(binary);

            Rewrite2LocalStorage(_accountInfos);

            return true;
        }

        /// <summary>
        /// Reads the file as repeated pairs of a 4-byte BitConverter length and that many record
        /// bytes. For example, records of 96 and 112 bytes give a 216-byte file: a length at 0, a
        /// record at 4 to 99, a length at 100, and a record at 104 to 215.
        /// </summary>
        private void ReloadFromLocalStorage()
        {
            using (BinaryEditor bin = new BinaryEditor(_paapiFile))
            {
                int pos = 0;
                int len = sizeof(int);
                // Cleared first, so a reload replaces the list instead of appending to it.
                _accountInfos.Clear();

                do
                {
                    try
                    {
                        byte[] buffer = bin.Read(pos, len);
                        // Stops at a short read, so trailing bytes too few for a length end the
                        // list.
                        if (buffer.Length != len) break;

                        pos = pos + len;

                        int nLen = BitConverter.ToInt32(buffer, 0);
                        // A zero length also ends the list, so an empty record cannot be stored
                        // and read back.
                        if (nLen == 0) break;

                        buffer = bin.Read(pos, nLen);

                        pos = pos + nLen;

                        _accountInfos.Add(buffer);
                    }
                    catch
                    {
                        // Any read error keeps the records read so far and ends the loop.
                        break;
                    }
                } while (bin.Position < bin.Length);
            }
        }

        /// <summary>
        /// Writes the same length-prefixed layout that ReloadFromLocalStorage reads. An empty list
        /// writes no records.
        /// </summary>
        private void Rewrite2LocalStorage(List<byte[]> infos)
        {
            // The old file is deleted first so the new file holds only the records written now.
            if (System.IO.File.Exists(_paapiFile))
                System.IO.File.Delete(_paapiFile);

            using (BinaryEditor bin = new BinaryEditor(_paapiFile))
            {
                int pos = 0;
                bin.Position = 0;
                foreach (byte[] s in infos)
                {
                    byte[] lenbuffer = new byte[sizeof(int)];
                    // GetBytes returns a new 4-byte array, replacing the one allocated on the line
                    // above.
                    lenbuffer = BitConverter.GetBytes(s.Length);
                    bin.Write(pos, lenbuffer);
                    pos = pos + lenbuffer.Length;

                    bin.Write(pos, s);
                    pos = pos + s.Length;
                }
            }
        }

        /// <summary>
        /// Decrypts a record and reads its four fields. Returns false, with all outputs set to
        /// empty strings, if decryption, parsing or any node lookup fails.
        /// </summary>
        private bool GetAccountInfo(byte[] buffer, out string area, out string account, out string access, out string secretaccess)
        {
            bool rc = false;

            area = access = account = secretaccess = string.Empty;

            try
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                xd.XmlResolver = null;
                // The key, salt, hash name, iteration count, IV and key size must match
                // CreateNewAccountInfo exactly.
                string document = MiroLix.Security.Encryption.AESEncryption.Decrypt(buffer, _mySecKey, "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER_17", 256);

                xd.Load(new MemoryStream(Encoding.UTF8.GetBytes(document)));

                // Each XPath requires the root Amazon element to carry version equal to Version
                // and the child element to have an id attribute.
                XmlNode areanode = xd.DocumentElement.SelectSingleNode(String.Format("/Amazon[@version =\"{0}\"]/area[@id]", Version));
                XmlNode accountnode = xd.DocumentElement.SelectSingleNode(String.Format("/Amazon[@version =\"{0}\"]/account[@id]", Version));
                XmlNode accessnode = xd.DocumentElement.SelectSingleNode(String.Format("/Amazon[@version =\"{0}\"]/access[@id]", Version));
                XmlNode secretaccessnode = xd.DocumentElement.SelectSingleNode(String.Format("/Amazon[@version =\"{0}\"]/secretaccess[@id]", Version));

                if (areanode != null && accountnode != null && accessnode != null && secretaccessnode != null)
                {
                    area = areanode.Attributes["id"].Value;
                    account = accountnode.Attributes["id"].Value;
                    access = accessnode.Attributes["id"].Value;
                    secretaccess = secretaccessnode.Attributes["id"].Value;

                    rc = true;
                }
            }
            catch
            { }

            return rc;
        }
        /// <summary>
        /// Builds an indented UTF-8 document of the form &lt;Amazon version="1.0.0"&gt; with area,
        /// account, access and secretaccess children, each holding its value in an id attribute,
        /// and encrypts it with the same parameters GetAccountInfo uses to decrypt.
        /// </summary>
        private byte[] CreateNewAccountInfo(string area, string account, string access, string secretaccess)
        {
            MemoryStream document = new MemoryStream();
            XmlTextWriter xw = new XmlTextWriter(document, Encoding.UTF8);

            xw.Formatting = Formatting.Indented;

            xw.WriteStartDocument();

            xw.WriteStartElement("Amazon");

            xw.WriteAttributeString("version", Version);

            xw.WriteStartElement("area");
            xw.WriteAttributeString("id", area);
            xw.WriteEndElement();

            xw.WriteStartElement("account");
            xw.WriteAttributeString("id", account);
            xw.WriteEndElement();

            xw.WriteStartElement("access");
            xw.WriteAttributeString("id", access);
            xw.WriteEndElement();

            xw.WriteStartElement("secretaccess");
            xw.WriteAttributeString("id", secretaccess);
            xw.WriteEndElement();

            xw.WriteEndElement();
            xw.WriteEndDocument();

            // Close flushes the writer, so document.ToArray below sees the complete XML.
            xw.Close();

            byte[] e = MiroLix.Security.Encryption.AESEncryption.Encrypt(Encoding.UTF8.GetString(document.ToArray()), _mySecKey, "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER_17", 256);

            return e;
        }
        private void btnInput_Click(object sender, EventArgs e)
        {
            // An empty result leaves the label unchanged.
            string file = MiroLix.IO.File.SetOpen(@"input.csv", "CSVファイル(*.CSV)|*.csv|INIファイル(*.ini)|*.ini|すべてのファイル(*.*)|*.*");

            if(file.Length > 0)
                lblInputFile.Text = file;

            enableExtractButton();
        }

        private void btnOutput_Click(object sender, EventArgs e)
        {
            string file = MiroLix.IO.File.SetSave();

            if(file.Length > 0)
                lblOutputFile.Text = file;

            enableExtractButton();
        }

        /// <summary>
        /// Only enables the button; nothing here disables it again.
        /// </summary>
        private void enableExtractButton()
        {
            if (lblInputFile.Text.Length > 0 && lblOutputFile.Text.Length > 0)
                btnExtract.Enabled = true;
        }

        private void lockButtons()
        {
            btnAdd.Enabled = false;
            // The button text doubles as the run state that btnExtract_Click reads.
            btnExtract.Text = "Cancel";
        }

        private void unlockButtons()
        {
            btnAdd.Enabled = true;
            btnExtract.Text = "Extract";
        }

        private void btnExtract_Click(object sender, EventArgs e)
        {
            // The text "Extract" means idle; any other text means a job is running, so a click
            // cancels it.
            if (btnExtract.Text.Equals("Extract"))
            {
                JobStart();
            }
            else
            {
                JobCancel();
            }
        }

        /// <summary>
        /// Runs on the worker thread. Only EXPORT jobs are handled; any other type leaves e.Result
        /// null.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Job order = e.Argument as Job;

            try
            {
                switch (order.Type)
                {
                    case (int)JobType.EXPORT:
                        e.Result = JobExport(sender as BackgroundWorker, order.Argument as MailBox);
                        break;
                }
            }
            catch (CsvException ex)
            {
                // Type -1 makes the completion handler report "Mission Stopped!".
                e.Result = new Job() { Type = -1, Argument = null };
                MessageBox.Show(ex.Message, "Warn");
            }
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values come from JobExport's ReportProgress calls and are in the range 0 to 100.
            progressBar.Value = e.ProgressPercentage;
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_sync.Post(delegate
            {
                // A worker that failed with anything but a CSV error has no result: it counts
                // as stopped too.
                Job job = e.Error == null ? e.Result as Job : new Job() { Type = -1, Argument = null };

                progressBar.Value = 100;
                switch (job.Type)
                {
                    case (int)JobType.EXPORT:
                        break;
                }

                unlockButtons();

                // Type 0 or more with no cancellation gives "Mission Completed!", with
                // cancellation "Mission Cancelled!", and a negative type gives "Mission Stopped!".
                MessageBox.Show(job.Type >= 0 ? (!isApiCanceled ? "Mission Completed!" : "Mission Cancelled!") : "Mission Stopped!", job.Type >= 0 ? "Notice" : "Warn");
            }, null);

        }

        /// <summary>
        /// Merges the per-nation records for one input row into a result row. Japan must be
        /// present, and both the Japan and UnitedStates records must list input[0] among their IDs.
        /// Otherwise the check fails or the exception is caught, and the method returns false.
        /// </summary>
        private bool ChkAsin(string[] input, ref CSV output, IDictionary<Nation, List<Record>> list)
        {
            bool bResult = false;

            try
            {
                Record ja = list[Nation.Japan][0];

                Record us = list.ContainsKey(Nation.UnitedStates) && list[Nation.UnitedStates].Count > 0 ? list[Nation.UnitedStates][0] : null;
                Record uk = list.ContainsKey(Nation.UnitedKingdom) && list[Nation.UnitedKingdom].Count > 0 ? list[Nation.UnitedKingdom][0] : null;
                Record ca = list.ContainsKey(Nation.Canada) && list[Nation.Canada].Count > 0 ? list[Nation.Canada][0] : null;
                Record de = list.ContainsKey(Nation.Germany) && list[Nation.Germany].Count > 0 ? list[Nation.Germany][0] : null;
                Record fr = list.ContainsKey(Nation.France) && list[Nation.France].Count > 0 ? list[Nation.France][0] : null;

                if (ja.ID.Values.Contains(input[0]) && us.ID.Values.Contains(input[0]))
                {
                    // A whitespace-only price becomes an empty cell.
                    string jausedprice = ja.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : ja.Summary.UsedLowestPrice;
                    string janewprice = ja.Summary.NewLowestPrice.Trim().Length == 0 ? "" : ja.Summary.NewLowestPrice;

                    string ususedprice = us == null ? "" : us.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : us.Summary.UsedLowestPrice;
                    string usnewprice = us == null ? "" : us.Summary.NewLowestPrice.Trim().Length == 0 ? "" : us.Summary.NewLowestPrice;

                    string ukusedprice = uk == null ? "" : uk.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : uk.Summary.UsedLowestPrice;
                    string uknewprice = uk == null ? "" : uk.Summary.NewLowestPrice.Trim().Length == 0 ? "" : uk.Summary.NewLowestPrice;

                    string causedprice = ca == null ? "" : ca.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : ca.Summary.UsedLowestPrice;
                    string canewprice = ca == null ? "" : ca.Summary.NewLowestPrice.Trim().Length == 0 ? "" : ca.Summary.NewLowestPrice;

                    string deusedprice = de == null ? "" : de.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : de.Summary.UsedLowestPrice;
                    string denewprice = de == null ? "" : de.Summary.NewLowestPrice.Trim().Length == 0 ? "" : de.Summary.NewLowestPrice;

                    string frusedprice = fr == null ? "" : fr.Summary.UsedLowestPrice.Trim().Length == 0 ? "" : fr.Summary.UsedLowestPrice;
                    string frnewprice = fr == null ? "" : fr.Summary.NewLowestPrice.Trim().Length == 0 ? "" : fr.Summary.NewLowestPrice;

                    // Laid out in _defaultOutputColumn order: index 0 is the input code, 1 the
                    // ASIN, 2 the title, 3 to 14 hold the new price, used price and rank for
                    // Japan, UnitedStates, UnitedKingdom and Germany, and 15 to 18 hold their
                    // URLs.
                    string[] infoString = new string[] 
                    { 
                        input[0], ja.ID[Code.ASIN], ja.Name, 

                        janewprice, jausedprice, ja.Rank, 

                        usnewprice, ususedprice, us != null ? us.Rank : "", 
                        uknewprice, ukusedprice, uk != null ? uk.Rank : "", 
                        denewprice, deusedprice, de != null ? de.Rank : "",

                        ja.Uri, us != null ? us.Uri : "", uk != null ? uk.Uri : "", de != null ? de.Uri : ""
                    };
                    
                    output.Add(infoString);

                    // Also shows the row in listResults through the UI thread.
                    updateResultList(infoString);

                    bResult = true;
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return bResult;
        }

        /// <summary>
        /// Accepts the first record returned for a row if its ID values include the row's code. The
        /// output is keyed by the row array itself, and the lock is needed because parallel loop
        /// iterations call this.
        /// </summary>
        private bool ChkAsin(string[] input, ref Dictionary<string[], Record> output, List<Record> list)
        {
            bool bResult = false;

            try
            {
                Record r = list[0];

                if (r.ID.Values.Contains(input[0]))
                {
                    lock (output) output.Add(input, r);
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return bResult;
        }

        /// <summary>
        /// Created anew by JobStart for each run and checked by every parallel loop in the job.
        /// </summary>
        CancellationTokenSource tokenApiSource;
        /// <summary>
        /// Reset at the start of JobExport, set by any loop that sees cancellation, and read by the
        /// completion handler.
        /// </summary>
        bool isApiCanceled = false;

        /// <summary>
        /// Looks up every row on one endpoint. A first parallel pass is followed by retry passes
        /// over the rows that failed, until a pass ends with as many failures as it began with.
        /// Successes come back through list; the remaining failures are the return value.
        /// </summary>
        private List<string[]> SubApiJob(AmazonPai search, CSV input, ref Dictionary<string[], Record> list, Action<int> reponse)
        {
            List<string[]> failList = new List<string[]>();
            List<string[]> failList2 = new List<string[]>();

            Dictionary<string[], Record> output = new Dictionary<string[], Record>();

            try
            {
                int asin, asin2, row = 0, col = input.RowCount;

                // Example: 10 rows with 3 failures leave asin 3. A retry leaving 1 gives asin2 1,
                // so the loop repeats; the next retry leaving 1 gives 1 and 1, so it stops and one
                // row is returned. With no failures both counts are 0 and the loop ends at once.
                Parallel.For(row, col, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(para, input.RowCount) }, (int _row, ParallelLoopState state) =>
                {
                    try
                    {
                        if (tokenApiSource.Token.IsCancellationRequested)
                        {
                            isApiCanceled = true;
                            // Stop prevents new iterations, but the current one still performs its
                            // request.
                            state.Stop();
                        }

                        Condition condition = new Condition()
                        {
                            ASIN = input.Row(_row)[0],
                        };

                        List<Record> result = search.Do(condition);

                        // A row fails when the lookup returns nothing or the first record does not
                        // contain the row's code.
                        if (!(result.Count > 0 && ChkAsin(input.Row(_row), ref output, result)))
                        {
                            lock (failList) failList.Add(input.Row(_row));
                        }
                        else
                        {
                            // Each success reports one unit of progress.
                            if (reponse != null) reponse(1);
                        }
                    }
                    catch (Exception e)
                    {
                        lock (failList) failList.Add(input.Row(_row));
                    }
                });

                asin = 0;
                asin2 = 0;

                do
                {
                    failList2.Clear();

                    asin = failList.Count;

                    if (asin > 0)
                    {
                        Parallel.ForEach(failList, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(para, failList.Count) }, delegate(string[] item, ParallelLoopState state)
                        {
                            try
                            {
                                if (tokenApiSource.Token.IsCancellationRequested)
                                {
                                    isApiCanceled = true;
                                    state.Stop();
                                }

                                Condition condition = new Condition()
                                {
                                    ASIN = item[0],
                                };

                                List<Record> result = search.Do(condition);

                                if (!(result.Count > 0 && ChkAsin(item, ref output, result)))
                                {
                                    lock (failList2) failList2.Add(item);
                                }
                                else
                                {
                                    if (reponse != null) reponse(1);
                                }
                            }
                            catch (Exception e)
                            {
                                lock (failList2) failList2.Add(item);
                            }
                        });
                    }

                    asin2 = failList2.Count;

                    failList.Clear();
                    failList.AddRange(failList2);

                }
                while (Math.Abs(asin - asin2) != 0);

                // Each row still failing also reports one unit here, so every row of this endpoint
                // adds exactly one unit of progress.
                if (reponse != null)
                {
                    foreach (var item in failList)
                    {
                        reponse(1);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            // Assigned even after an exception, so the caller gets whatever succeeded.
            list = output;

            return failList;
        }

        /// <summary>
        /// Runs the lookup on each nation's endpoint and then merges the results per input row.
        /// Japan must be among searchArray: the merged key set starts from the Japan results, and
        /// a row that Japan did not return fails in ChkAsin. The returned CSV holds the rows that
        /// did not produce an output line.
        /// </summary>
        private CSV SubApiJob(AmazonPai[] searchArray, CSV input, ref CSV output, Action<double> reponse)
        {
            // Collects the rows that produced no output line; it is the return value.
            CSV result = new CSV(input.ColCount, 0, "", true);

            try
            {
                List<List<string[]>> _failListArray = new List<List<string[]>>();
                Dictionary<Nation, Dictionary<string[], Record>> _ResultArray = new Dictionary<Nation, Dictionary<string[], Record>>();

                // Runs the single-endpoint SubApiJob on each client in parallel.
                Parallel.ForEach(searchArray, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(para, searchArray.Length) }, delegate(AmazonPai _search, ParallelLoopState state)
                {
                    if (tokenApiSource.Token.IsCancellationRequested)
                    {
                        isApiCanceled = true;
                        state.Stop();
                    }

                    Dictionary<string[], Record> tmp = new Dictionary<string[], Record>();
                    List<string[]> tmpList = new List<string[]>();
                    tmpList = SubApiJob(_search, input, ref tmp, (int o) =>
                    {
                        if (reponse != null)
                            reponse(1.0 * o);
                    });

                    lock (_failListArray) _failListArray.Add(tmpList);

                    // Keyed by each client's Area, so the array may hold only one client per
                    // nation.
                    lock (_ResultArray) _ResultArray.Add(_search.Area, tmp);
                });

                // Union compares string[] keys by reference, so a row merges across nations only
                // when the nation dictionaries hold the same array instance.
                IEnumerable<string[]> id = _ResultArray[Nation.Japan].Keys;
                foreach (var kvPair in _ResultArray)
                {
                    id = id.Union(kvPair.Value.Keys);
                }

                List<string[]> failId = new List<string[]>();

                foreach (var _key in id)
                {
                    IDictionary<Nation, List<Record>> list = new Dictionary<Nation, List<Record>>();
                    if (_ResultArray[Nation.Japan].ContainsKey(_key)) list.Add(Nation.Japan, new List<Record> { _ResultArray[Nation.Japan][_key] });
                    if (_ResultArray.ContainsKey(Nation.UnitedStates) && _ResultArray[Nation.UnitedStates].ContainsKey(_key)) list.Add(Nation.UnitedStates, new List<Record>{ _ResultArray[Nation.UnitedStates][_key] });
                    if (_ResultArray.ContainsKey(Nation.UnitedKingdom) && _ResultArray[Nation.UnitedKingdom].ContainsKey(_key)) list.Add(Nation.UnitedKingdom, new List<Record> { _ResultArray[Nation.UnitedKingdom][_key] });
                    if (_ResultArray.ContainsKey(Nation.Canada) && _ResultArray[Nation.Canada].ContainsKey(_key)) list.Add(Nation.Canada, new List<Record> { _ResultArray[Nation.Canada][_key] });
                    if (_ResultArray.ContainsKey(Nation.France) && _ResultArray[Nation.France].ContainsKey(_key)) list.Add(Nation.France, new List<Record> { _ResultArray[Nation.France][_key] });
                    if (_ResultArray.ContainsKey(Nation.Germany) && _ResultArray[Nation.Germany].ContainsKey(_key)) list.Add(Nation.Germany, new List<Record> { _ResultArray[Nation.Germany][_key] });   

                    if (!ChkAsin(_key, ref output, list))
                    {
                        failId.Add(_key);
                    }
                }

                // The failed rows are those ChkAsin rejected, plus rows that some endpoint failed
                // and that no endpoint returned; Except also compares by reference.
                IEnumerable<string[]> failInfo = failId;

                foreach (var failedList in _failListArray)
                {
                    IEnumerable<string[]> removedList = failedList.Except(id);

                    failInfo = failInfo.Union(removedList);
                }

                foreach (var failed in failInfo)
                {
                    result.Add(failed);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Runs on the worker thread. It builds four clients per valid account and splits the input
        /// into one chunk per stored account. It processes the chunks in parallel and writes the
        /// header followed by each account's rows to the output CSV.
        /// </summary>
        private Object JobExport(BackgroundWorker worker, MailBox mailbox)
        {
            isApiCanceled = false;

            // The input is read as Shift_JIS, with tabs or commas as separators.
            CSV input = new CSV(mailbox.input, new string[] { "\t", "," }, "Shift_JIS");
            CSV failinput = new CSV(input.ColCount, 0, "", true);
            CSV output = new CSV(_defaultOutputColumn.Count, 0, mailbox.output, true);
            
            List<AmazonPai> _amazonList = new List<AmazonPai>();
            CSV[] _outputArray = new CSV[_accountInfos.Count];

            for (int i = 0; i < _accountInfos.Count; i++)
            {
                string _area, _account, _access, _secretaccess;
                if (GetAccountInfo(_accountInfos[i], out _area, out _account, out _access, out _secretaccess) &&
                    _area.Length != 0 && _account.Length != 0 &&
                    _access.Length != 0 && _secretaccess.Length != 0 &&
                    _dic.ContainsKey(_area))
                {
                    // Adds four clients per valid account, in _nationList order.
                    foreach (var nation in _nationList)
                    {
                        _amazonList.Add(new AmazonPai(nation, _access, _secretaccess, _account));
                    }
                    _outputArray[i] = new CSV(output.ColCount, 0, "", true);
                }
            }

            // The input is split into one chunk per stored account.
            CSV[] csvArray = input.Split(_accountInfos.Count);

            output.Add(_defaultOutputColumn.ToArray());

            double count = 0.0;

            object _lock = new object();

            // Each task collects its failed rows in its own CSV, and the final delegate appends
            // them to failinput.
            Parallel.For<CSV>(0, csvArray.Count(), new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(_MaxAccountNumber, csvArray.Count()) }, () => { return new CSV(input.ColCount, 0, "", true); },
                (int i, ParallelLoopState loopState1, CSV t) =>
                {
                    CSV csv = csvArray[i];
                    // Picks the i-th client of each nation, so chunk i is served by the i-th valid
                    // account's four clients.
                    AmazonPai taskJa = _amazonList.Where(a => { return a.Area == Nation.Japan; }).ToArray()[i];
                    AmazonPai taskUs = _amazonList.Where(a => a.Area == Nation.UnitedStates).ToArray()[i];
                    AmazonPai taskUk = _amazonList.Where(a => a.Area == Nation.UnitedKingdom).ToArray()[i];
                    AmazonPai taskDe = _amazonList.Where(a => a.Area == Nation.Germany).ToArray()[i];

                    // mailbox.token is the token of tokenApiSource, set in JobStart.
                    if (mailbox.token.IsCancellationRequested)
                    {
                        isApiCanceled = true;
                        loopState1.Stop();
                    }

                    return SubApiJob(new AmazonPai[] { taskJa, taskUs, taskUk, taskDe }, csv, ref _outputArray[i],
                        (double cnt) =>
                        {
                            lock (_lock)
                            {
                                count += cnt;
                            }

                            // Every row adds one unit per endpoint, so the total is RowCount * 4.
                            // For example, with 50 rows, 100 units give 100 * 100 / 200 = 50%. The
                            // user state is count / 4, the number of rows' worth done.
                            worker.ReportProgress((int)(100.0 * count / (input.RowCount * 4)), count / 4);
                        });

                }, (CSV r) => { failinput.AddRange(r); });

            // Account outputs follow the header, in account order.
            foreach (var csv in _outputArray)
            {
                output.AddRange(csv);
            }

            if(Enable2Export)
                output.flush("shift_jis");

            return new Job() { Type = (int)JobType.EXPORT, Argument = null };
        }

        /// <summary>
        /// Validates the chosen input file, then starts bgWorker with an EXPORT job whose argument
        /// holds the paths and a new cancellation token.
        /// </summary>
        private void JobStart()
        {
            _argument.input = lblInputFile.Text;
            _argument.output = lblOutputFile.Text;

            if (!System.IO.File.Exists(_argument.input))
            {
                MessageBox.Show("Please check your [ASIN csv] file", "Attention");
                return;
            }

            MiroLix.IO.CSV test = new MiroLix.IO.CSV(_argument.input, new string[] { "\t", "," }, "Shift_JIS");

            // The input must parse to exactly one column; a line such as "B00X,note" makes two
            // columns and is rejected.
            if (test.ColCount != 1)
            {
                MessageBox.Show("The formate of [ASIN csv] file is incerrect", "Attention");
                return;
            }

            tokenApiSource = new CancellationTokenSource();
            _argument.token = tokenApiSource.Token;

            // Clears the results of the previous run before the new run starts adding rows.
            listResults.Items.Clear();
            
            lockButtons();

            bgWorker.RunWorkerAsync(new Job() { Type = (int)JobType.EXPORT, Argument = _argument });
        }

        private MailBox _argument = new MailBox();

        /// <summary>
        /// Only signals cancellation; the loops notice it at their next check. This is reachable
        /// only while the button reads "Cancel", which happens after JobStart has created
        /// tokenApiSource.
        /// </summary>
        private void JobCancel()
        {
            tokenApiSource.Cancel();
        }

        object _lockUpdateResultList = new object();

        /// <summary>
        /// Adds a result row on the UI thread and keeps the list short. Once it holds more than 300
        /// rows, the oldest is removed before each add, so it stays at 301.
        /// </summary>
        private void updateResultList(string[] item)
        {
            m_sync.Post(delegate
            {
                lock (_lockUpdateResultList)
                {
                    if (listResults.Items.Count > 300)
                    {
                        listResults.Items.RemoveAt(0);
                    }

                    listResults.Items.Add(new ListViewItem(item));
                }
            }, null);
        }

        /// <summary>
        /// Selection captured on right-click and used by the Remove menu item.
        /// </summary>
        ListView.SelectedListViewItemCollection selectAccount;

        private void listAmazonAccount_MouseClick(object sender, MouseEventArgs e)
        {
            ListView lst = (sender as ListView);

            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            selectAccount = lst.SelectedItems;

            ctxMenuAccountList.Show(Cursor.Position.X, Cursor.Position.Y);

            return;
        }

        /// <summary>
        /// Finds the stored record whose decrypted account, access and secret fields match the
        /// selected row, then removes it. It rewrites the file, reloads it and re-checks the
        /// remaining accounts.
        /// </summary>
        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectAccount != null && selectAccount.Count > 0)
            {
                string[] items = new string[]{
                    selectAccount[0].SubItems[0].Text,
                    selectAccount[0].SubItems[1].Text,
                    selectAccount[0].SubItems[2].Text};

                byte[] acc = _accountInfos.First(_acc =>
                    {
                        string _area, _account, _access, _secretaccess;

                        return (GetAccountInfo(_acc, out _area,
                            out _account, out _access, out _secretaccess) &&
                            _account.Equals(items[0]) &&
                            _access.Equals(items[1]) &&
                            _secretaccess.Equals(items[2]));
                    });

                if (acc != null)
                {
                    _accountInfos.Remove(acc);

                    Rewrite2LocalStorage(_accountInfos);

                    ReloadFromLocalStorage();

                    updateAmazonList();
                }

                selectAccount = null;
            }
        }

        /// <summary>
        /// Adds one "Open ... Link" item per entry of _nationUrlList. Each item opens the URL in
        /// that nation's column of the right-clicked result row.
        /// </summary>
        private void InitResultMenu()
        {
            foreach (KeyValuePair<Nation, int> pair in _nationUrlList)
            {
                ToolStripMenuItem cmi = new ToolStripMenuItem();

                // The mnemonic is the second letter of the nation name: Japan gives "Open
                // Japan(&a) Link" and Germany gives "&e".
                cmi.Text = String.Format("Open {0}(&{1}) Link", pair.Key.ToString(), pair.Key.ToString()[1]);

                // Each handler captures its own pair, so each item reads its own URL column.
                cmi.Click += delegate(Object sender, EventArgs e)
                {
                    if (selectResult != null && selectResult.Count > 0)
                    {
                        // An empty URL cell does nothing; after a URL is opened the selection is
                        // cleared, so the next open needs another right-click.
                        if (selectResult[0].SubItems[pair.Value].Text.Length > 0)
                        {
                            Process.Start(selectResult[0].SubItems[pair.Value].Text);

                            selectResult = null;
                        }
                    }
                };

                ctxMenuResultList.Items.Add(cmi);
            }
        }

        ListView.SelectedListViewItemCollection selectResult;

        private void listResults_MouseClick(object sender, MouseEventArgs e)
        {
            ListView lst = (sender as ListView);

            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            // Keeps the selection for the menu items built in InitResultMenu.
            selectResult = lst.SelectedItems;

            ctxMenuResultList.Show(Cursor.Position.X, Cursor.Position.Y);

            return;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns the two context menus.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires their event handlers. ctxMenuResultList
        /// starts empty; InitResultMenu fills it during OnLoad.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainerLR = new System.Windows.Forms.SplitContainer();
            this.splitContainerLTB = new System.Windows.Forms.SplitContainer();
            this.listAmazonAccount = new System.Windows.Forms.ListView();
            this.clmAccountId = new System.Windows.Forms.ColumnHeader();
            this.clmAccessKeyID = new System.Windows.Forms.ColumnHeader();
            this.clmSecretAccessKey = new System.Windows.Forms.ColumnHeader();
            this.btnAdd = new System.Windows.Forms.Button();
            this.splitContainerRTB = new System.Windows.Forms.SplitContainer();
            this.btnExtract = new System.Windows.Forms.Button();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.btnOutput = new System.Windows.Forms.Button();
            this.btnInput = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.listResults = new System.Windows.Forms.ListView();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.ctxMenuAccountList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuResultList = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLR)).BeginInit();
            this.splitContainerLR.Panel1.SuspendLayout();
            this.splitContainerLR.Panel2.SuspendLayout();
            this.splitContainerLR.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLTB)).BeginInit();
            this.splitContainerLTB.Panel1.SuspendLayout();
            this.splitContainerLTB.Panel2.SuspendLayout();
            this.splitContainerLTB.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerRTB)).BeginInit();
            this.splitContainerRTB.Panel1.SuspendLayout();
            this.splitContainerRTB.Panel2.SuspendLayout();
            this.splitContainerRTB.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.ctxMenuAccountList.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerLR
            // 
            this.splitContainerLR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerLR.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerLR.IsSplitterFixed = true;
            this.splitContainerLR.Location = new System.Drawing.Point(0, 0);
            this.splitContainerLR.Name = "splitContainerLR";
            this.splitContainerLR.Panel1.Controls.Add(this.splitContainerLTB);
            this.splitContainerLR.Panel2.Controls.Add(this.splitContainerRTB);
            this.splitContainerLR.Size = new System.Drawing.Size(943, 515);
            this.splitContainerLR.SplitterDistance = 491;
            this.splitContainerLR.TabIndex = 0;
            // 
            // splitContainerLTB
            // 
            this.splitContainerLTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerLTB.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerLTB.IsSplitterFixed = true;
            this.splitContainerLTB.Location = new System.Drawing.Point(0, 0);
            this.splitContainerLTB.Name = "splitContainerLTB";
            this.splitContainerLTB.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerLTB.Panel1.Controls.Add(this.listAmazonAccount);
            this.splitContainerLTB.Panel2.Controls.Add(this.btnAdd);
            this.splitContainerLTB.Size = new System.Drawing.Size(491, 515);
            this.splitContainerLTB.SplitterDistance = 433;
            this.splitContainerLTB.TabIndex = 0;
            // 
            // listAmazonAccount
            // 
            this.listAmazonAccount.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmAccountId,
            this.clmAccessKeyID,
            this.clmSecretAccessKey});
            this.listAmazonAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listAmazonAccount.FullRowSelect = true;
            this.listAmazonAccount.GridLines = true;
            this.listAmazonAccount.Location = new System.Drawing.Point(0, 0);
            this.listAmazonAccount.Name = "listAmazonAccount";
            this.listAmazonAccount.Size = new System.Drawing.Size(491, 433);
            this.listAmazonAccount.TabIndex = 0;
            this.listAmazonAccount.UseCompatibleStateImageBehavior = false;
            this.listAmazonAccount.View = System.Windows.Forms.View.Details;
            this.listAmazonAccount.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listAmazonAccount_MouseClick);
            // 
            // clmAccountId
            // 
            this.clmAccountId.Text = "Account ID";
            this.clmAccountId.Width = 100;
            // 
            // clmAccessKeyID
            // 
            this.clmAccessKeyID.Text = "Access Key ID";
            this.clmAccessKeyID.Width = 150;
            // 
            // clmSecretAccessKey
            // 
            this.clmSecretAccessKey.Text = "Secret Access Key";
            this.clmSecretAccessKey.Width = 230;
            // 
            // btnAdd
            // 
            this.btnAdd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAdd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnAdd.Font = new System.Drawing.Font("MS UI Gothic", 24F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnAdd.Location = new System.Drawing.Point(0, 0);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(491, 78);
            this.btnAdd.TabIndex = 0;
            this.btnAdd.Text = "Push here to Add Amazon Product Advertising Account";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // splitContainerRTB
            // 
            this.splitContainerRTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerRTB.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerRTB.Location = new System.Drawing.Point(0, 0);
            this.splitContainerRTB.Name = "splitContainerRTB";
            this.splitContainerRTB.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerRTB.Panel1.Controls.Add(this.btnExtract);
            this.splitContainerRTB.Panel1.Controls.Add(this.lblOutputFile);
            this.splitContainerRTB.Panel1.Controls.Add(this.lblInputFile);
            this.splitContainerRTB.Panel1.Controls.Add(this.btnOutput);
            this.splitContainerRTB.Panel1.Controls.Add(this.btnInput);
            this.splitContainerRTB.Panel2.Controls.Add(this.tabControl1);
            this.splitContainerRTB.Size = new System.Drawing.Size(448, 515);
            this.splitContainerRTB.SplitterDistance = 102;
            this.splitContainerRTB.TabIndex = 0;
            // 
            // btnExtract
            // 
            this.btnExtract.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExtract.Enabled = false;
            this.btnExtract.Location = new System.Drawing.Point(7, 73);
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.Size = new System.Drawing.Size(437, 23);
            this.btnExtract.TabIndex = 4;
            this.btnExtract.Text = "Extract";
            this.btnExtract.UseVisualStyleBackColor = true;
            this.btnExtract.Click += new System.EventHandler(this.btnExtract_Click);
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOutputFile.AutoSize = true;
            this.lblOutputFile.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblOutputFile.Location = new System.Drawing.Point(85, 47);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(0, 13);
            this.lblOutputFile.TabIndex = 3;
            // 
            // lblInputFile
            // 
            this.lblInputFile.AutoSize = true;
            this.lblInputFile.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblInputFile.Location = new System.Drawing.Point(84, 17);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(0, 13);
            this.lblInputFile.TabIndex = 2;
            // 
            // btnOutput
            // 
            this.btnOutput.Location = new System.Drawing.Point(4, 43);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(75, 23);
            this.btnOutput.TabIndex = 1;
            this.btnOutput.Text = "Output File";
            this.btnOutput.UseVisualStyleBackColor = true;
            this.btnOutput.Click += new System.EventHandler(this.btnOutput_Click);
            // 
            // btnInput
            // 
            this.btnInput.Location = new System.Drawing.Point(3, 13);
            this.btnInput.Name = "btnInput";
            this.btnInput.Size = new System.Drawing.Size(75, 23);
            this.btnInput.TabIndex = 0;
            this.btnInput.Text = "ASIN Csv";
            this.btnInput.UseVisualStyleBackColor = true;
            this.btnInput.Click += new System.EventHandler(this.btnInput_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(448, 409);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.statusStrip1);
            this.tabPage1.Controls.Add(this.listResults);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(440, 383);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Results Of Recent 100";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar});
            this.statusStrip1.Location = new System.Drawing.Point(3, 358);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(434, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 16);
            // 
            // listResults
            // 
            this.listResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listResults.FullRowSelect = true;
            this.listResults.GridLines = true;
            this.listResults.Location = new System.Drawing.Point(3, 3);
            this.listResults.Name = "listResults";
            this.listResults.Size = new System.Drawing.Size(434, 352);
            this.listResults.TabIndex = 0;
            this.listResults.UseCompatibleStateImageBehavior = false;
            this.listResults.View = System.Windows.Forms.View.Details;
            this.listResults.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listResults_MouseClick);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // ctxMenuAccountList
            // 
            this.ctxMenuAccountList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeToolStripMenuItem});
            this.ctxMenuAccountList.Name = "ctxMenuAccountList";
            this.ctxMenuAccountList.Size = new System.Drawing.Size(123, 26);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.removeToolStripMenuItem.Text = "Remove";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // ctxMenuResultList
            // 
            this.ctxMenuResultList.Name = "ctxMenuResultList";
            this.ctxMenuResultList.Size = new System.Drawing.Size(61, 4);
            // 
            // ProductAdv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.splitContainerLR);
            this.Name = "ProductAdv";
            this.Size = new System.Drawing.Size(943, 515);
            this.splitContainerLR.Panel1.ResumeLayout(false);
            this.splitContainerLR.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLR)).EndInit();
            this.splitContainerLR.ResumeLayout(false);
            this.splitContainerLTB.Panel1.ResumeLayout(false);
            this.splitContainerLTB.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLTB)).EndInit();
            this.splitContainerLTB.ResumeLayout(false);
            this.splitContainerRTB.Panel1.ResumeLayout(false);
            this.splitContainerRTB.Panel1.PerformLayout();
            this.splitContainerRTB.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerRTB)).EndInit();
            this.splitContainerRTB.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ctxMenuAccountList.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fields assigned in InitializeComponent. The three listAmazonAccount columns (account ID,
        /// access key, secret key) are the order that _addPaApiForm_FormClosed and
        /// removeToolStripMenuItem_Click read.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainerLR;
        private System.Windows.Forms.SplitContainer splitContainerLTB;
        private System.Windows.Forms.SplitContainer splitContainerRTB;
        private System.Windows.Forms.ListView listAmazonAccount;
        private System.Windows.Forms.Button btnInput;
        private System.Windows.Forms.Button btnOutput;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ColumnHeader clmAccountId;
        private System.Windows.Forms.ColumnHeader clmAccessKeyID;
        private System.Windows.Forms.ColumnHeader clmSecretAccessKey;
        private System.Windows.Forms.Label lblOutputFile;
        private System.Windows.Forms.Label lblInputFile;
        private System.Windows.Forms.Button btnExtract;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar progressBar;
        private System.Windows.Forms.ListView listResults;
        private System.Windows.Forms.ContextMenuStrip ctxMenuAccountList;
        private System.Windows.Forms.ContextMenuStrip ctxMenuResultList;
        private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
    }
}
