/*
 * Inserts single rows into one MySQL table. The statement is built from the row's column names and
 * every value is passed as a parameter. Each call opens and disposes its own connection from the
 * view's connection string. Failures are logged through Diagnostics.Debug and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroLix.DB.Views;
using MySql.Data.MySqlClient;

namespace MiroLix.DB.Tables
{
    /// <summary>
    /// ConnectorView の接続先にある database.table。書き込みごとに自分の接続を開くので、
    /// 複数のスレッドから呼べます。
    /// </summary>
    public class Table
    {
        private readonly ConnectorView _view;
        private readonly string _database;
        private readonly string _table;

        public Table(ConnectorView view, string database, string table)
        {
            _view = view;
            _database = database;
            _table = table;
        }

        /// <summary>
        /// 1 行を追加し、一意キーが重なるときは updateOnDuplicate の列だけ更新します
        /// （null か空なら重なった行はそのまま）。値はパラメータで渡します。例外は出しません。
        /// </summary>
        /// <returns>書けたか</returns>
        public bool Insert(Dictionary<string, object> row, Dictionary<string, object> updateOnDuplicate)
        {
            try
            {
                List<string> columns = row.Keys.ToList();
                List<string> updates = updateOnDuplicate == null ? new List<string>() : updateOnDuplicate.Keys.ToList();
                // For example, row {asin, title} with updates {title} gives "INSERT INTO `db`.`t`
                // (`asin`,`title`) VALUES (@v0,@v1) ON DUPLICATE KEY UPDATE `title`=@u0"; with no
                // updates, INSERT IGNORE skips a duplicate row without an error.
                string sql = (updates.Count == 0 ? "INSERT IGNORE INTO " : "INSERT INTO ") + Quote(_database) + "." + Quote(_table)
                    + " (" + string.Join(",", columns.Select(Quote)) + ") VALUES ("
                    + string.Join(",", columns.Select((c, i) => "@v" + i)) + ")";
                if (updates.Count > 0)
                {
                    sql += " ON DUPLICATE KEY UPDATE " + string.Join(",", updates.Select((c, i) => Quote(c) + "=@u" + i));
                }
                using (MySqlConnection connection = new MySqlConnection(_view.ConnectionString))
                using (MySqlCommand cmd = new MySqlCommand(sql, connection))
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // @vi is bound to the i-th entry of the same key list used to build the
                        // SQL, so placeholders and values stay aligned.
                        cmd.Parameters.AddWithValue("@v" + i, row[columns[i]]);
                    }
                    for (int i = 0; i < updates.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("@u" + i, updateOnDuplicate[updates[i]]);
                    }
                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Diagnostics.Debug.WriteLine("Table.Insert: " + ex.Message);
                return false;
            }
        }

        private static string Quote(string name)
        {
            // For example, a`b becomes `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
