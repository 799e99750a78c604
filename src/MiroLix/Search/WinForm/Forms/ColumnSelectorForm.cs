/*
 * The right list is the output, in order, and items move between the lists with buttons or by
 * double-clicking. Setting AllColumns or OutputColumns rebuilds the left list as AllColumns minus
 * the output. An edited flag is set by moves and reordering and cleared by Save or by loading
 * OutputColumns. Loading over unsaved edits first raises CurrentTemplateWillBeLost. The host
 * assigns Key, and Save only reports it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MiroLix.AppExt.Base.Events;
using MiroLix.IO.Events;

namespace MiroLix.Search.WinForm.Forms
{
    /// <summary>
    /// 出力する列を選ぶ 2 つのリスト。左が使える列、右が出力する列（この順で出力）。
    /// Key は編集中のテンプレートのキー（"" は未保存）。
    /// </summary>
    public class ColumnSelectorForm : UserControl
    {
        /// <summary>
        /// Save が押されました。e.Object は Key
        /// </summary>
        public event TemplateIsSavedDelegate TemplateIsSaved;
        /// <summary>
        /// 保存していない編集が OutputColumns の入れ替えで失われます。e.Object は入れ替え前の Key
        /// </summary>
        public event TemplateIsSavedDelegate CurrentTemplateWillBeLost;

        /// <summary>
        /// The full list is kept so the left list can be rebuilt whenever the output list is
        /// replaced.
        /// </summary>
        private string[] _allColumns = new string[0];
        /// <summary>
        /// This is true after a move or reorder that has happened since the last load, Clear or
        /// Save.
        /// </summary>
        private bool _edited;

        public ColumnSelectorForm()
        {
            InitializeComponent();
            Key = "";
        }

        public string Key { get; set; }

        public string[] AllColumns
        {
            set
            {
                _allColumns = value ?? new string[0];
                fillAvailable();
            }
        }

        public string[] OutputColumns
        {
            get
            {
                return lstOutput.Items.Cast<string>().ToArray();
            }
            set
            {
                // The event is raised before the list is replaced, so a handler can still read the
                // old OutputColumns and Key and save them.
                if (_edited && CurrentTemplateWillBeLost != null)
                {
                    CurrentTemplateWillBeLost(this, new SimpleEventArgs() { Object = Key });
                }
                lstOutput.Items.Clear();
                lstOutput.Items.AddRange((value ?? new string[0]).Cast<object>().ToArray());
                fillAvailable();
                // The flag is reset after loading, so the loaded set itself counts as unedited.
                _edited = false;
            }
        }

        /// <summary>
        /// 出力列を空にし、未保存（Key = ""）に戻します
        /// </summary>
        public void Clear()
        {
            // The flag is cleared before the setter runs, so Clear never raises
            // CurrentTemplateWillBeLost.
            _edited = false;
            OutputColumns = new string[0];
            Key = "";
        }

        private void fillAvailable()
        {
            lstAll.Items.Clear();
            // The order of AllColumns is kept. Example: with AllColumns {A, B, C} and output {C},
            // the left list is {A, B}.
            lstAll.Items.AddRange(_allColumns.Where(c => !lstOutput.Items.Contains(c)).Cast<object>().ToArray());
        }

        private void move(ListBox from, ListBox to)
        {
            // The selection is copied first because removing items changes SelectedItems. Moved
            // items are appended, so a removed column goes to the end of the left list, not back
            // to its place in AllColumns.
            foreach (object item in from.SelectedItems.Cast<object>().ToArray())
            {
                from.Items.Remove(item);
                to.Items.Add(item);
                // This runs only inside the loop, so an empty selection leaves the flag unchanged.
                _edited = true;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            move(lstAll, lstOutput);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            move(lstOutput, lstAll);
        }

        private void btnUpDown_Click(object sender, EventArgs e)
        {
            int index = lstOutput.SelectedIndex;
            // Up and Down share this handler, and the sender sets the direction. Only the first
            // selected item moves. Example: Up at index 0 gives to = -1, so nothing happens.
            int to = index + (sender == btnUp ? -1 : 1);
            if (index < 0 || to < 0 || to >= lstOutput.Items.Count)
            {
                return;
            }
            object item = lstOutput.Items[index];
            lstOutput.Items.RemoveAt(index);
            lstOutput.Items.Insert(to, item);
            // The moved item is selected again, so repeated clicks keep moving it.
            lstOutput.SelectedIndex = to;
            _edited = true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The flag is cleared even when no handler is attached.
            _edited = false;
            if (TemplateIsSaved != null)
            {
                TemplateIsSaved(this, new SimpleEventArgs() { Object = Key });
            }
        }

        private ListBox lstAll;
        private ListBox lstOutput;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnUp;
        private Button btnDown;
        private Button btnSave;
        /// <summary>
        /// Double-clicking a list reuses the add and remove handlers, which move the current
        /// selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstAll = new ListBox() { Name = "lstAll", SelectionMode = SelectionMode.MultiExtended, Location = new System.Drawing.Point(3, 3), Size = new System.Drawing.Size(200, 150), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            this.lstOutput = new ListBox() { Name = "lstOutput", SelectionMode = SelectionMode.MultiExtended, Location = new System.Drawing.Point(260, 3), Size = new System.Drawing.Size(200, 150), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            this.btnAdd = new Button() { Name = "btnAdd", Text = ">", Location = new System.Drawing.Point(209, 20), Size = new System.Drawing.Size(45, 23) };
            this.btnRemove = new Button() { Name = "btnRemove", Text = "<", Location = new System.Drawing.Point(209, 49), Size = new System.Drawing.Size(45, 23) };
            this.btnUp = new Button() { Name = "btnUp", Text = "Up", Location = new System.Drawing.Point(466, 20), Size = new System.Drawing.Size(60, 23) };
            this.btnDown = new Button() { Name = "btnDown", Text = "Down", Location = new System.Drawing.Point(466, 49), Size = new System.Drawing.Size(60, 23) };
            this.btnSave = new Button() { Name = "btnSave", Text = "&Save", Location = new System.Drawing.Point(466, 130), Size = new System.Drawing.Size(60, 23) };
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            this.btnUp.Click += new EventHandler(this.btnUpDown_Click);
            this.btnDown.Click += new EventHandler(this.btnUpDown_Click);
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.lstAll.DoubleClick += new EventHandler(this.btnAdd_Click);
            this.lstOutput.DoubleClick += new EventHandler(this.btnRemove_Click);
            this.Controls.AddRange(new Control[] { lstAll, lstOutput, btnAdd, btnRemove, btnUp, btnDown, btnSave });
            this.Name = "ColumnSelectorForm";
            this.Size = new System.Drawing.Size(530, 160);
        }
    }
}
