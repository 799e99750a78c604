/*
 * Provides a settings panel where the user keeps named CSV column templates, each a name, a color
 * and a list of indexes into allColumns, stored in the current-user registry under
 * setting\templates. The list view mirrors templateList item by item, so a list view index is used
 * as a template index throughout. Selecting an item loads its columns into the embedded column
 * selector and, once the control has loaded, records its key as the current template. Save events
 * from the selector create or update templates. Other code reads the chosen columns through
 * OutputColumns and checks haveCorrectedsetting first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiroLix.AppExt.Base;
using MiroLix.IO.Events;
using MiroLix.Search.WinForm.Forms;
using Microsoft.Win32;
using MiroLix.AppExt.Base.Events;
using MiroLix.AppExt.Base.Forms;
using MiroLix.DB.Views;
using MiroLix.IO.Messages;
using System.Transactions;
using MySql.Data.MySqlClient;
using System.Data;

namespace ext.calvovio
{
    public class SettingCsvFormat : UserControl, IModule, ISettingCsvFormat
    {
        /// <summary>
        /// Template output columns are stored as indexes into this array, and SettingDatabase
        /// derives its table column names from it, so reordering or renaming entries changes both
        /// the meaning of saved templates and the database columns.
        /// </summary>
        public static string[] allColumns = new string[] { "ASIN", "URL" };

        #region local settings
        /// <summary>
        /// Registry-backed list of every saved template; its Root value also holds the key of the
        /// current template (see CurrentTemplateKey).
        /// </summary>
        TemplateList templateList = new TemplateList(new MiroLix.IO.RegKey(MiroLix.IO.RegType.CurrentUser, true, "setting\\templates", "SETTING_CSV_FORMAT_KEY_PLACEHOLDER"));
        #endregion
        
        #region constructor
        /// <summary>
        /// loadSettings runs while isLoaded is still false, so the item it selects is loaded into
        /// the selector but does not overwrite the stored current key.
        /// </summary>
        public SettingCsvFormat()
        {
            InitializeComponent();
            columnSelectorForm1.AllColumns = allColumns;
            columnSelectorForm1.TemplateIsSaved += new TemplateIsSavedDelegate(columnSelectorForm1_TemplateIsSaved);
            columnSelectorForm1.CurrentTemplateWillBeLost += new TemplateIsSavedDelegate(columnSelectorForm1_CurrentTemplateWillBeLost);
            this.loadSettings(templateList);
        }

        /// <summary>
        /// Rebuilds the list view in template order, then selects the stored current template, or
        /// the first one when the stored key matches none. Selecting raises SelectedIndexChanged,
        /// which fills the selector; an empty list leaves nothing selected.
        /// </summary>
        private void loadSettings(TemplateList templates)
        {
            templateListView.Items.Clear();
            for (int i = 0; i < templates.Count; i++)
            {
                ListViewItem item = new ListViewItem() { Text = templateList[i].Name };
                templateListView.Items.Add(item);
            }

            if (templateListView.Items.Count > 0)
            {
                if ((CurrentTemplateIndex) >= 0)
                {
                    templateListView.Items[CurrentTemplateIndex].Selected = true;
                }
                else
                {
                    templateListView.Items[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Writes the selector's columns back into the current template, turning each column name
        /// into its position in allColumns, e.g. [URL, ASIN] becomes [1, 0], while name and color
        /// are kept. Does nothing when there is no current template.
        /// </summary>
        private void SaveCurrentSetting()
        {
            if (CurrentTemplateIndex >= 0)
            {
                ITemplate temp = templateList[CurrentTemplateIndex];
                templateList.UpdateTemplate(CurrentTemplateKey, temp.Name, temp.HexColor.ToArgb(), allColumns, columnSelectorForm1.OutputColumns.Select(s => allColumns.ToList().IndexOf(s)).ToArray());
            }
        }

        /// <summary>
        /// Set once OnLoad has run; until then, selection changes do not persist the current key.
        /// </summary>
        bool isLoaded;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            isLoaded = true;
        }
        /// <summary>
        /// When the control passes validation on leaving, the selector's columns are saved into the
        /// current template.
        /// </summary>
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            SaveCurrentSetting();
        }

        /// <summary>
        /// Raised before the selector discards unsaved edits; on Yes, the columns are saved into
        /// the template whose key is in e.Object, taking its name from the list view item at the
        /// same index.
        /// </summary>
        void columnSelectorForm1_CurrentTemplateWillBeLost(object sender, SimpleEventArgs e)
        {
            if (MessageBoxEx.Show("Current editing template will be lost, do you want to save it?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                int index = templateList.FindIndex(t => Template.GetTemplate(t).Key.Equals(e.Object as string));
                if (index >= 0)
                {
                    templateList.UpdateTemplate(e.Object as string, templateListView.Items[index].Text, templateList[index].HexColor.ToArgb(), allColumns, columnSelectorForm1.OutputColumns.Select(s => allColumns.ToList().IndexOf(s)).ToArray());
                }
            }
        }

        /// <summary>
        /// An empty key in e.Object means no template is attached, so a new one is made with name
        /// Random_ plus eight random characters and an opaque color whose channels are each
        /// r.Next() % 255, from 0 to 254. It is appended to both the list and the list view, and
        /// the selector takes its key so later saves update it. Otherwise the template with that
        /// key is updated, using the list view text as its name.
        /// </summary>
        void columnSelectorForm1_TemplateIsSaved(object sender, SimpleEventArgs e)
        {
            if ((e.Object as string).Length == 0)
            {
                Random r = new Random();
                
                var name = string.Format("Random_{0}", MiroLix.IO.RandomString.Create(8, "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRESTUVWXYZ"));
                
                Color color = Color.FromArgb(r.Next() % 255, r.Next() % 255, r.Next() % 255);

                Template newTemplate = new Template(name, color.ToArgb(), allColumns, columnSelectorForm1.OutputColumns.Select(s => allColumns.ToList().IndexOf(s)).ToArray());
                templateList.AddTemplate(newTemplate);

                MessageBoxEx.Show(string.Format("Template [{0}] is created.", newTemplate.Name), "confirm");

                templateListView.Items.Add(new ListViewItem() { Text = templateList[templateList.Count - 1].Name });
                
                columnSelectorForm1.Key = newTemplate.Key;
            }
            else
            {
                int index = templateList.FindIndex(t => Template.GetTemplate(t).Key.Equals(e.Object as string));
                if (index >= 0)
                {
                    Template tplData = templateList.UpdateTemplate(e.Object as string, templateListView.Items[index].Text, templateList[index].HexColor.ToArgb(), allColumns, columnSelectorForm1.OutputColumns.Select(s => allColumns.ToList().IndexOf(s)).ToArray());
                    MessageBoxEx.Show(string.Format("Template [{0}] is updated.", tplData.Name), "confirm");
                }
            }
        }
        #endregion

        #region public interface
        /// <summary>
        /// Key of the current template, kept in the registry root value. The setter ignores any key
        /// that no template has; otherwise it also points the selector at that key.
        /// </summary>
        public string CurrentTemplateKey 
        {
            get
            {
                return templateList.Root["Value", RegistryValueKind.ExpandString] as string;
            }
            set
            {
                if (!templateList.Any(t => (t["Key", RegistryValueKind.ExpandString] as string).Equals(value)))
                {
                    return;
                }
                columnSelectorForm1.Key = value;
                templateList.Root["Value", RegistryValueKind.ExpandString] = value;
            }
        }

        /// <summary>
        /// Position of the current template in templateList, or -1 when the stored key fails
        /// Template.CheckTemplateKey or names no existing template.
        /// </summary>
        private int CurrentTemplateIndex
        {
            get
            {
                int result = -1;
                if (Template.CheckTemplateKey(CurrentTemplateKey) && templateList.Exists(r => (r["Key", RegistryValueKind.ExpandString] as string).Equals(CurrentTemplateKey)))
                {
                    result = templateList.FindIndex(t => Template.GetTemplate(t).Key.Equals(CurrentTemplateKey));
                }
                return result;
            }
        }

        public string[] Templates
        {
            get
            {
                return (from i in templateList select i["Key", RegistryValueKind.ExpandString] as string).ToArray();
            }
        }

        /// <summary>
        /// Returns the name of the template with the given key, or an empty string when none
        /// matches.
        /// </summary>
        public string TemplateName(string key)
        {
            int index = templateList.FindIndex(t => Template.GetTemplate(t).Key.Equals(key));
            if (index < 0)
            {
                return "";
            }
            return templateList[index].Name;
        }

        /// <summary>
        /// True when a current template exists, which OutputColumns needs in order to return
        /// anything beyond its ASIN-only default.
        /// </summary>
        public bool haveCorrectedsetting
        {
            get
            {
                return CurrentTemplateIndex >= 0;
            }
        }

        public string[] AllColumns
        {
            get
            {
                return allColumns;
            }
        }

        /// <summary>
        /// Maps the current template's stored indexes to column names, e.g. indexes [1, 0] give
        /// [URL, ASIN]. Falls back to just ASIN when there is no current template or it stores more
        /// indexes than allColumns has.
        /// </summary>
        public string[] OutputColumns
        {
            get
            {
                string[] names = new string[] { "ASIN" };
                if ((CurrentTemplateIndex) < 0)
                {
                    return names;
                }
                else if (templateList[CurrentTemplateIndex].OutputColumns.Count() > AllColumns.Count())
                {
                    return names;
                }
                else
                {
                    return (from i in templateList[CurrentTemplateIndex].OutputColumns select AllColumns[i]).ToArray();
                }
            }
        }
        #endregion // end public interface

        #region local ui methods
        /// <summary>
        /// F2 starts renaming the focused item, but only while the list allows label editing.
        /// </summary>
        private void templateListView_KeyUp(object sender, KeyEventArgs e)
        {
            ListView targetListView = (ListView)sender;

            if (e.KeyCode == Keys.F2 && targetListView.FocusedItem != null && targetListView.LabelEdit == true)
            {
                targetListView.FocusedItem.BeginEdit();
            }
        }

        /// <summary>
        /// e.Label is null when the edit ends without new text. The edit is rejected when it is not
        /// on the focused item or the text is unchanged. The new name is written under
        /// CurrentTemplateKey while color and columns come from index e.Item, so this relies on the
        /// edited item being the current template.
        /// </summary>
        private void templateListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                ListView targetListView = (ListView)sender;
                if (targetListView.FocusedItem.Index != e.Item || targetListView.Items[e.Item].Text == e.Label)
                {
                    e.CancelEdit = true;
                    return;
                }

                Template tplData = templateList.UpdateTemplate(CurrentTemplateKey, e.Label, templateList[e.Item].HexColor.ToArgb(), allColumns, templateList[e.Item].OutputColumns);
                MessageBoxEx.Show(string.Format("Template [{0}] is updated.", tplData.Name), "confirm");
            }
        }

        private void templateListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {

        }

        /// <summary>
        /// Pushes the template's columns, as names looked up in its own AllColumns, into the
        /// selector; with nothing selected, the selector keeps what it already shows.
        /// </summary>
        private void templateListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (templateListView.SelectedItems.Count == 0)
            {
                return;
            }
            ITemplate template = templateList[templateListView.Items.IndexOf(templateListView.SelectedItems[0])];
            columnSelectorForm1.OutputColumns = template.OutputColumns.Select(i => template.AllColumns[i]).ToArray();
            // Saves from the selector update the shown template, also before loading.
            columnSelectorForm1.Key = template.Key;

            if (isLoaded)
            {
                CurrentTemplateKey = template.Key;
            }
        }

        /// <summary>
        /// Removes the template from storage first, using the selected item's index, then removes
        /// the item from the list view so the two stay aligned, and empties the selector.
        /// </summary>
        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (templateListView.SelectedItems.Count == 0)
            {
                return;
            }
            templateList.DeleteTemplate(templateList[templateListView.SelectedItems[0].Index].Key);
            templateListView.SelectedItems[0].Remove();

            columnSelectorForm1.Clear();
        }
        /// <summary>
        /// Rename and Remove need a selected item, so they are enabled only when one exists.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            removeToolStripMenuItem.Enabled = templateListView.SelectedItems.Count > 0;
            renameToolStripMenuItem.Enabled = templateListView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Starts in-place editing; AfterLabelEdit then accepts the new name only for the focused
        /// item.
        /// </summary>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (templateListView.SelectedItems[0].Focused)
            {
                templateListView.SelectedItems[0].BeginEdit();
            }
        }

        /// <summary>
        /// Empties the selector for a new column choice; the key setter keeps the stored current
        /// key unless some template has an empty key.
        /// </summary>
        private void addNewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CurrentTemplateKey = string.Empty;
            columnSelectorForm1.Clear();
        }
        #endregion // end local ui methods

        #region IModule
        /// <summary>
        /// The getter returns the fixed module name whatever the setter has stored in the inherited
        /// Control.Name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Csv";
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
                return "{32C24943-F84E-4C6A-8401-DD9BFF99BB63}";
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
                return "Description Text:SettingCsvFormat";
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

        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private SplitContainer mainContainer;
        private ColumnSelectorForm columnSelectorForm1;
        private SplitContainer topContainer;
        private TextBox label1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem removeToolStripMenuItem;
        private ToolStripMenuItem addToolStripMenuItem;
        private GroupBox groupBox1;
        private ListView templateListView;
        /// <summary>
        /// Designer layout: the title box and the template list share the top split, the column
        /// selector fills the lower part, and the list and menu handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainContainer = new System.Windows.Forms.SplitContainer();
            this.topContainer = new System.Windows.Forms.SplitContainer();
            this.label1 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.templateListView = new System.Windows.Forms.ListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnSelectorForm1 = new MiroLix.Search.WinForm.Forms.ColumnSelectorForm();
            ((System.ComponentModel.ISupportInitialize)(this.mainContainer)).BeginInit();
            this.mainContainer.Panel1.SuspendLayout();
            this.mainContainer.Panel2.SuspendLayout();
            this.mainContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topContainer)).BeginInit();
            this.topContainer.Panel1.SuspendLayout();
            this.topContainer.Panel2.SuspendLayout();
            this.topContainer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainContainer
            // 
            this.mainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.mainContainer.IsSplitterFixed = true;
            this.mainContainer.Location = new System.Drawing.Point(0, 0);
            this.mainContainer.Name = "mainContainer";
            this.mainContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // mainContainer.Panel1
            // 
            this.mainContainer.Panel1.Controls.Add(this.topContainer);
            // 
            // mainContainer.Panel2
            // 
            this.mainContainer.Panel2.Controls.Add(this.columnSelectorForm1);
            this.mainContainer.Size = new System.Drawing.Size(647, 488);
            this.mainContainer.SplitterDistance = 104;
            this.mainContainer.TabIndex = 0;
            // 
            // topContainer
            // 
            this.topContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.topContainer.Location = new System.Drawing.Point(0, 0);
            this.topContainer.Name = "topContainer";
            // 
            // topContainer.Panel1
            // 
            this.topContainer.Panel1.Controls.Add(this.label1);
            // 
            // topContainer.Panel2
            // 
            this.topContainer.Panel2.Controls.Add(this.groupBox1);
            this.topContainer.Size = new System.Drawing.Size(647, 104);
            this.topContainer.SplitterDistance = 124;
            this.topContainer.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Multiline = true;
            this.label1.Name = "label1";
            this.label1.ReadOnly = true;
            this.label1.Size = new System.Drawing.Size(124, 104);
            this.label1.TabIndex = 0;
            this.label1.Text = "                My Templates";
            this.label1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.templateListView);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(519, 104);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Available templates";
            // 
            // templateListView
            // 
            this.templateListView.ContextMenuStrip = this.contextMenuStrip1;
            this.templateListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.templateListView.LabelEdit = true;
            this.templateListView.Location = new System.Drawing.Point(3, 15);
            this.templateListView.Name = "templateListView";
            this.templateListView.Size = new System.Drawing.Size(513, 86);
            this.templateListView.TabIndex = 1;
            this.templateListView.UseCompatibleStateImageBehavior = false;
            this.templateListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.templateListView_AfterLabelEdit);
            this.templateListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.templateListView_BeforeLabelEdit);
            this.templateListView.SelectedIndexChanged += new System.EventHandler(this.templateListView_SelectedIndexChanged);
            this.templateListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.templateListView_KeyUp);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.renameToolStripMenuItem,
            this.removeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(117, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.addToolStripMenuItem.Text = "&New";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addNewToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.renameToolStripMenuItem.Text = "&Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.removeToolStripMenuItem.Text = "&Remove";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // columnSelectorForm1
            // 
            this.columnSelectorForm1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.columnSelectorForm1.Location = new System.Drawing.Point(0, 0);
            this.columnSelectorForm1.Name = "columnSelectorForm1";
            this.columnSelectorForm1.OutputColumns = new string[0];
            this.columnSelectorForm1.Size = new System.Drawing.Size(647, 380);
            this.columnSelectorForm1.TabIndex = 1;
            // 
            // SettingCsvFormat
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainContainer);
            this.Name = "SettingCsvFormat";
            this.Size = new System.Drawing.Size(647, 488);
            this.mainContainer.Panel1.ResumeLayout(false);
            this.mainContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainContainer)).EndInit();
            this.mainContainer.ResumeLayout(false);
            this.topContainer.Panel1.ResumeLayout(false);
            this.topContainer.Panel1.PerformLayout();
            this.topContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.topContainer)).EndInit();
            this.topContainer.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
