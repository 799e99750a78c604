/*
 * Lets the user choose a MySQL connection through an embedded connector view and keeps product
 * rows in one fixed table. The column names used in queries come from SettingCsvFormat.allColumns,
 * so the CSV templates and the queries share one column order. Callers check haveCorrectedsetting,
 * which needs both a connection and the table, can create the table with CreateDefaultTable, write
 * rows with updateTableRecord, which tries an insert and then an update, and read pages with
 * fetchTableRecord. Every statement runs on connectorView1.Connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MiroLix.AppExt.Base;
using MiroLix.Search.WinForm.Forms;
using Microsoft.Win32;
using MiroLix.AppExt.Base.Events;
using MiroLix.AppExt.Base.Forms;
using MiroLix.DB.Views;
using MiroLix.IO.Messages;
using System.Transactions;
using MySql.Data.MySqlClient;

namespace ext.calvovio
{
    public class SettingDatabase : UserControl, IModule, ISettingDatabase
    {
        /// <summary>
        /// Every statement targets this table; TableExist falls back to it when given an empty
        /// name.
        /// </summary>
        private string default_table_name = "amazon_products";
        /// <summary>
        /// Column names in SettingCsvFormat.allColumns order, trimmed and with spaces turned into
        /// underscores, so a name such as "Unit Price" would become Unit_Price. Rows passed to
        /// updateTableRecord must follow this order.
        /// </summary>
        private string[] default_columns = SettingCsvFormat.allColumns.Select(t => t.Trim().Replace(" ", "_")).ToArray();

        #region constructor
        public SettingDatabase()
        {
            InitializeComponent();
        }
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
        }
        #endregion

        #region public interface
        /// <summary>
        /// False without a connection; otherwise runs SHOW TABLES on every read to look for the
        /// default table.
        /// </summary>
        public bool haveCorrectedsetting
        {
            get
            {
                if (connectorView1.Connection == null)
                {
                    return false;
                }
                return TableExist();
            }
        }
        #endregion // end public interface

        #region IModule
        /// <summary>
        /// The Name getter returns the fixed module name whatever the setter writes to
        /// Control.Name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Database";
            }
            set
            {
                base.Name = value;
            }
        }
        public string Token
        {
            get
            {
                return "MainClass";
            }
        }
        public string GUID
        {
            get
            {
                return "{54FCE7DC-FA69-4AFE-98E1-B824E8377DC1}";
            }
        }
        public string Version
        {
            get
            {
                return "1.0.0.0";
            }
        }
        public string Description
        {
            get
            {
                return "Description Text:SettingDatabase";
            }
        }

        public bool validate()
        {
            return true;
        }
        public bool HasSettingForm
        {
            get
            {
                return true;
            }
        }

        public List<IModule> Modules
        {
            get
            {
                return new List<IModule>();
            }
        }
        #endregion // end IModule

        #region private local methods
        /// <summary>
        /// Scans the result of SHOW TABLES, comparing the first column of each row by exact,
        /// case-sensitive string match and stopping at the first hit. A MySqlException yields
        /// false, and the reader is closed in finally because the connection cannot run another
        /// command while a reader is open.
        /// </summary>
        private bool TableExist(string name = "")
        {
            MySqlDataReader reader = null;
            bool alreadyExist = false;
            if (name.Length == 0)
            {
                name = default_table_name;
            }
            string cmdstr = "SHOW TABLES";
            MySqlCommand cmd = new MySqlCommand(cmdstr, connectorView1.Connection);
            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read() && !alreadyExist)
                {
                    alreadyExist = reader.GetString(0).Equals(name);
                }
            }
            catch (MySqlException)
            {

            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return alreadyExist;
        }

        /// <summary>
        /// Runs a non-query with the given parameters and returns whether it succeeded.
        /// MySqlException is caught: failures other than a duplicate entry notify through
        /// SystemMessage on this control's handle, while duplicates stay silent because
        /// updateTableRecord takes them as the cue to update instead. Other exception types
        /// propagate.
        /// </summary>
        private bool RunDml(string dml, params MySqlParameter[] parameters)
        {
            bool result = false;

            MySqlCommand cmd = new MySqlCommand(dml, connectorView1.Connection);
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (MySqlException ex)
            {
                if (!ex.Message.StartsWith("Duplicate entry"))
                {
                    SystemMessage.SendMessage(this.Handle, 0, 61440, 0);
                }
            }

            return result;
        }
        #endregion // end prviate local methods



        /// <summary>
        /// Creates the table only when a connection exists and the table is missing, and returns
        /// false otherwise or on failure. The unique key on asin is what makes a repeated insert
        /// fail with a duplicate entry.
        /// </summary>
        public bool CreateDefaultTable()
        {
            if (connectorView1.Connection == null || TableExist())
            {
                return false;
            }

            string cmdstr = "CREATE TABLE `" + default_table_name + "` (" +
                "  `id` INT(11) UNSIGNED NOT NULL AUTO_INCREMENT," +
                "  `type` VARCHAR(8) not null default 'amazon' ," +
                "  `asin` VARCHAR(100) NOT NULL DEFAULT ''," +
                "  `title` VARCHAR(256) NOT NULL DEFAULT ''," +
                "  `URL` VARCHAR(512) NOT NULL DEFAULT ''," +
                "  `short_description` MEDIUMTEXT DEFAULT NULL," +
                "  `product_description` MEDIUMTEXT DEFAULT NULL," +
                "  `product_information` MEDIUMTEXT DEFAULT NULL," +
                "  `unit_price` VARCHAR(32) NOT NULL DEFAULT ''," +
                "  `shipping_cost` VARCHAR(256) NOT NULL DEFAULT ''," +
                "  `shipping_times` VARCHAR(255) DEFAULT NULL," +
                "  `images_url` VARCHAR(512) DEFAULT NULL," +
                "  `images_download` VARCHAR(512) DEFAULT NULL," +
                "  `seller_id` VARCHAR(64) DEFAULT NULL," +
                "  `business_seller` VARCHAR(255) DEFAULT NULL," +
                "  `sold_By` VARCHAR(255) DEFAULT NULL," +
                "  `Fullfill_by` VARCHAR(255) DEFAULT NULL," +
                "  `customer_review` MEDIUMTEXT DEFAULT NULL," +
                "  `feedback_score` VARCHAR(32) NOT NULL DEFAULT ''," +
                "  PRIMARY KEY (`id`)," +
                "  UNIQUE KEY `unique_asin` (`asin`)" +
                ") ENGINE=InnoDB DEFAULT CHARSET=utf8";
            return RunDml(cmdstr);
        }

        public void updateTableRecord(string[] row, string table = null)
        {
            bool run_success = false;
            if (!haveCorrectedsetting)
            {
                return;
            }

            try
            {
                string cmdstr = "INSERT INTO `" + default_table_name + "`(" + string.Join(",", default_columns)
                    + ") VALUES (" + string.Join(",", row.Select((t, i) => "@value" + i)) + ");";
                run_success = RunDml(cmdstr, row.Select((t, i) => new MySqlParameter("@value" + i, t)).ToArray());
            }
            catch (Exception)
            {
            }
            if (!run_success)
            {
                try
                {
                    // Columns with an empty value in row are left out of the SET list, so blank
                    // fields do not overwrite stored data. Each kept column is bound to the
                    // @valueN of its position, and row[0] is the asin matched in WHERE, so row
                    // needs one value per default column.
                    string cmdstr = "UPDATE  `" + default_table_name + "` set " + string.Join(",", default_columns.Where(t => !t.Equals("asin") && row[default_columns.ToList().IndexOf(t)].Length > 0).Select(t => t + " = @value" + default_columns.ToList().IndexOf(t))) + " WHERE asin = @asin;";
                    RunDml(cmdstr, row.Select((t, i) => new MySqlParameter("@value" + i, t)).Concat(new[] { new MySqlParameter("@asin", row[0]) }).ToArray());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads a page of rows into output, which is never null; the defaults give LIMIT 0, 100,
        /// the first 100 rows. Any exception is swallowed and returns false.
        /// </summary>
        public bool fetchTableRecord(out DataTable output, string table = null, int row_offset = 0, int row_count = 100)
        {
            bool result = false;
            output = new DataTable();
            try
            {
                string cmdstr = "SELECT " + string.Join(",", default_columns.Select(t => "`" + t + "`")) + " FROM `" + default_table_name + "` LIMIT " + string.Format("{0}, {1}", row_offset, row_count) + " ; ";
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmdstr, connectorView1.Connection);
                adapter.Fill(output);
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private ConnectorView connectorView1;
        /// <summary>
        /// Designer layout: the connector view fills the control and supplies
        /// connectorView1.Connection for every query.
        /// </summary>
        private void InitializeComponent()
        {
            this.connectorView1 = new MiroLix.DB.Views.ConnectorView();
            this.SuspendLayout();
            // 
            // connectorView1
            // 
            this.connectorView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.connectorView1.Location = new System.Drawing.Point(0, 0);
            this.connectorView1.Name = "connectorView1";
            this.connectorView1.Size = new System.Drawing.Size(546, 166);
            this.connectorView1.TabIndex = 0;
            // 
            // SettingDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.connectorView1);
            this.Name = "SettingDatabase";
            this.Size = new System.Drawing.Size(546, 166);
            this.ResumeLayout(false);

        }
    }
}
