/*
 * Runs the table and settings-database code against a live MariaDB or MySQL server, with its
 * connection values taken from MIROLIX_DB_ environment variables. Sql opens its own connection to
 * run raw SQL for setup and for checks. Connect fills the connector view inside a control and
 * raises its connect click the way a user would. The tests cover an insert that becomes an update
 * on a repeated key, table creation with upserts by ASIN and paging, and a refused connection that
 * must fail quietly instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ext.calvovio;
using MiroLix.DB.Tables;
using MiroLix.DB.Views;
using MySql.Data.MySqlClient;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// Needs a MariaDB/MySQL server: .ci/run starts one; see the README for local runs.
    /// MIROLIX_DB_HOST, _PORT, _USER, _PASSWORD, _NAME override the defaults below.
    /// </summary>
    public class DbTests
    {
        static string Env(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable("MIROLIX_DB_" + name) ?? fallback;
        }
        internal static readonly string Host = Env("HOST", "127.0.0.1"), Port = Env("PORT", "3306"),
            User = Env("USER", "mirolix"), Password = Env("PASSWORD", "mirolix"), Database = Env("NAME", "mirolix_test");

        internal static DataTable Sql(string sql)
        {
            // uint.Parse throws on a non-numeric port variable, so a bad override fails every test
            // here during setup.
            var builder = new MySqlConnectionStringBuilder { Server = Host, Port = uint.Parse(Port), UserID = User, Password = Password, Database = Database };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                var table = new DataTable();
                // Fill opens the closed connection for the call and closes it afterwards, and the
                // setup scripts depend on several semicolon-separated statements running in one
                // call.
                new MySqlDataAdapter(sql, connection).Fill(table);
                return table;
            }
        }

        internal static ConnectorView Connect(Control parent, string port, string database)
        {
            // Controls are found by name through the whole hierarchy, and the [0] index throws if
            // a designer name is missing.
            var view = (ConnectorView)parent.Controls.Find("connectorView1", true)[0];
            ((TextBox)view.Controls.Find("txtHost", true)[0]).Text = Host;
            ((TextBox)view.Controls.Find("txtPort", true)[0]).Text = port;
            ((TextBox)view.Controls.Find("txtUser", true)[0]).Text = User;
            ((TextBox)view.Controls.Find("txtPassword", true)[0]).Text = Password;
            ((TextBox)view.Controls.Find("txtDatabase", true)[0]).Text = database;
            // The control handles are created before the click is raised on the button.
            parent.CreateControl();
            // OnClick, not PerformClick: the panel may sit in a window that is not shown.
            typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view.Controls.Find("btnConnect", true)[0], new object[] { EventArgs.Empty });
            return view;
        }

        [Fact]
        public void TableInsertThenUpdatesTheSameKey()
        {
            Sql("DROP TABLE IF EXISTS `t_insert`; CREATE TABLE `t_insert` (`ASIN` VARCHAR(20) PRIMARY KEY, `URL` VARCHAR(200), `title` VARCHAR(200))");
            var table = new Table(new ConnectorView(Host, Port, User, Password), Database, "t_insert");

            // The second dictionary lists the columns to change when the key already exists. The
            // asserts below show that the repeated insert keeps the first URL and replaces only
            // the title.
            table.Insert(new Dictionary<string, object> { { "ASIN", "B00A" }, { "URL", "http://127.0.0.1/a" }, { "title", "Old 'title'" } }, new Dictionary<string, object> { { "title", "Old 'title'" } });
            table.Insert(new Dictionary<string, object> { { "ASIN", "B00A" }, { "URL", "http://127.0.0.1/b" }, { "title", "新しい" } }, new Dictionary<string, object> { { "title", "新しい" } });

            var rows = Sql("SELECT `ASIN`, `URL`, `title` FROM `t_insert`").Rows;
            Assert.Equal(1, rows.Count);
            Assert.Equal("http://127.0.0.1/a", rows[0]["URL"]);
            Assert.Equal("新しい", rows[0]["title"]);
        }

        [Fact]
        public void SettingDatabaseCreatesTableUpsertsByAsinAndPages()
        {
            Sql("DROP TABLE IF EXISTS `amazon_products`");
            var db = new SettingDatabase();
            Connect(db, Port, Database);
            // haveCorrectedsetting stays false until CreateDefaultTable has succeeded.
            Assert.False(db.haveCorrectedsetting);

            Assert.True(db.CreateDefaultTable());
            Assert.True(db.haveCorrectedsetting);
            // Three updates over two distinct ASINs must leave two rows, and the repeated B00A
            // replaces its URL with the a2 link.
            db.updateTableRecord(new[] { "B00A", "http://127.0.0.1/a" });
            db.updateTableRecord(new[] { "B00B", "http://127.0.0.1/b" });
            db.updateTableRecord(new[] { "B00A", "http://127.0.0.1/a2" });

            DataTable page;
            Assert.True(db.fetchTableRecord(out page, null, 0, 100));
            Assert.Equal(2, page.Rows.Count);
            Assert.Equal("http://127.0.0.1/a2", Sql("SELECT URL FROM amazon_products WHERE asin = 'B00A'").Rows[0][0]);
            // With a null filter, the arguments 0 and 100 returned both rows, while 1 and 1 return
            // only the second row, B00B.
            Assert.True(db.fetchTableRecord(out page, null, 1, 1));
            Assert.Equal("B00B", Assert.Single(page.Rows.Cast<DataRow>())["ASIN"]);
        }

        [Fact]
        public void RefusedConnectionGivesNoConnectionAndNoThrow()
        {
            var db = new SettingDatabase();
            // Nothing listens on port 1, so the connect fails. Every call below must then return
            // false without throwing.
            var view = Connect(db, "1", Database);

            Assert.Null(view.Connection);
            Assert.False(db.haveCorrectedsetting);
            Assert.False(db.CreateDefaultTable());
            DataTable page;
            Assert.False(db.fetchTableRecord(out page));
            Assert.False(new Table(view, Database, "amazon_products").Insert(new Dictionary<string, object> { { "ASIN", "B00A" } }, null));
        }
    }
}
