/*
 * Provides a MySQL connection panel with five labelled boxes and a Connect button in a two-column
 * table. ConnectionString builds a connection string from the boxes each time it is read; Table
 * uses it to open its own connections. Connect keeps one open connection in _connection and shows
 * the outcome in lblStatus. Connection returns that connection only while its state is Open.
 */
using System;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace MiroLix.DB.Views
{
    /// <summary>
    /// MySQL への接続欄（ホスト、ポート、ユーザー、パスワード、データベース）と接続ボタン。
    /// Connection は接続済みならその接続、それ以外は null です。
    /// </summary>
    public class ConnectorView : UserControl
    {
        private MySqlConnection _connection;

        /// <summary>
        /// Starts with the local host on port 3306 and an empty user, password and database.
        /// </summary>
        public ConnectorView()
            : this("127.0.0.1", "3306", "", "")
        {
        }

        /// <summary>
        /// 欄に値を入れるだけで、接続はしません
        /// </summary>
        public ConnectorView(string host, string port, string user, string pwd)
        {
            InitializeComponent();
            txtHost.Text = host;
            txtPort.Text = port;
            txtUser.Text = user;
            txtPassword.Text = pwd;
        }

        /// <summary>
        /// 開いている接続、または null
        /// </summary>
        public MySqlConnection Connection
        {
            get
            {
                // The field is read once, so the state check and the return use the same object.
                MySqlConnection connection = _connection;
                return connection != null && connection.State == System.Data.ConnectionState.Open ? connection : null;
            }
        }

        /// <summary>
        /// 欄の値の接続文字列（値はエスケープされます）
        /// </summary>
        internal string ConnectionString
        {
            get
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
                builder.Server = txtHost.Text.Trim();
                uint port;
                // A port that is not a uint, such as "" or "abc", falls back to 3306.
                builder.Port = uint.TryParse(txtPort.Text.Trim(), out port) ? port : 3306;
                builder.UserID = txtUser.Text;
                builder.Password = txtPassword.Text;
                builder.Database = txtDatabase.Text.Trim();
                // Allows 10 seconds to connect and uses the utf8mb4 character set.
                builder.ConnectionTimeout = 10;
                builder.CharacterSet = "utf8mb4";
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// 欄の値で接続し直します。失敗しても例外は出さず、Connection は null になります
        /// </summary>
        internal bool Connect()
        {
            // The previous connection is disposed before the new attempt, so a failed attempt
            // leaves Connection null.
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
            MySqlConnection connection = null;
            try
            {
                connection = new MySqlConnection(ConnectionString);
                connection.Open();
                _connection = connection;
                lblStatus.Text = "Connected";
            }
            catch (Exception ex)
            {
                // A connection that failed to open is disposed, and the exception message goes to
                // the status label.
                if (connection != null)
                {
                    connection.Dispose();
                }
                lblStatus.Text = ex.Message;
            }
            return _connection != null;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            Connect();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the control also disposes the connection it holds.
            if (disposing && _connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
            base.Dispose(disposing);
        }

        private TextBox txtHost;
        private TextBox txtPort;
        private TextBox txtUser;
        private TextBox txtPassword;
        private TextBox txtDatabase;
        private Button btnConnect;
        private Label lblStatus;
        private void InitializeComponent()
        {
            TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2 };
            this.txtHost = new TextBox() { Name = "txtHost", Dock = DockStyle.Fill };
            this.txtPort = new TextBox() { Name = "txtPort", Dock = DockStyle.Fill };
            this.txtUser = new TextBox() { Name = "txtUser", Dock = DockStyle.Fill };
            this.txtPassword = new TextBox() { Name = "txtPassword", Dock = DockStyle.Fill, UseSystemPasswordChar = true };
            this.txtDatabase = new TextBox() { Name = "txtDatabase", Dock = DockStyle.Fill };
            this.btnConnect = new Button() { Name = "btnConnect", Text = "&Connect" };
            this.lblStatus = new Label() { Name = "lblStatus", AutoSize = true };
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            string[] labels = { "Host", "Port", "User", "Password", "Database" };
            TextBox[] boxes = { txtHost, txtPort, txtUser, txtPassword, txtDatabase };
            for (int i = 0; i < labels.Length; i++)
            {
                table.Controls.Add(new Label() { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                table.Controls.Add(boxes[i], 1, i);
            }
            table.Controls.Add(btnConnect, 0, labels.Length);
            table.Controls.Add(lblStatus, 1, labels.Length);
            this.Controls.Add(table);
            this.Name = "ConnectorView";
            this.Size = new System.Drawing.Size(400, 170);
        }
    }
}
