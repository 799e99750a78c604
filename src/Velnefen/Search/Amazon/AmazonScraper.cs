/*
 * Provides a WinForms control whose five toggle buttons let a user pick countries: each
 * CheckedChanged event recolors the button and adds or removes the matching Nation in a list that
 * SelectedArea exposes. The button's Text is the key into a code-to-Nation table. A small MailBox
 * type holds an input string, an output string and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace MiroLix.Search.Amazon
{
    internal class MailBox
    {
        public string input;
        public string output;
        public CancellationToken token;
    }

    public class SelectionForm : UserControl
    {
        private IContainer components;
        private SplitContainer baseForm;
        private GroupBox grpFilter;
        private GroupBox grpArea;
        private CheckBox chkCA;
        private CheckBox chkFR;
        private CheckBox chkDE;
        private CheckBox chkUK;
        private CheckBox chkUS;
        List<Nation> _selectedArea = new List<Nation>();
        /// <summary>
        /// Keys must equal the checkbox Text values exactly; a box whose text is absent here still
        /// recolors but changes no selection.
        /// </summary>
        IDictionary<string, Nation> _dicArea = new Dictionary<string, Nation>
        {
            { "US", Nation.UnitedStates },
            { "UK", Nation.UnitedKingdom },
            { "DE", Nation.Germany },
            { "FR", Nation.France },
            { "CA", Nation.Canada }
        };

        public SelectionForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void _CheckedChanged(object sender, EventArgs e)
        {
            var c = sender as CheckBox;
            // The Contains checks keep the list free of duplicates, so checking US twice still
            // leaves one UnitedStates entry.
            if (c.CheckState == CheckState.Checked)
            {
                c.BackColor = Color.Blue;
                c.ForeColor = Color.Yellow;
                if (_dicArea.ContainsKey(c.Text) && !_selectedArea.Contains(_dicArea[c.Text]))
                    _selectedArea.Add(_dicArea[c.Text]);
            }
            else
            {
                c.BackColor = SystemColors.Control;
                c.ForeColor = Color.Black;
                if (_dicArea.ContainsKey(c.Text) && _selectedArea.Contains(_dicArea[c.Text]))
                    _selectedArea.Remove(_dicArea[c.Text]);
            }
        }

        /// <summary>
        /// Returns the field itself rather than a copy, so callers see later toggles and any change
        /// they make alters this control's selection.
        /// </summary>
        public List<Nation> SelectedArea
        {
            get
            {
                return _selectedArea;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.baseForm = new System.Windows.Forms.SplitContainer();
            this.grpFilter = new System.Windows.Forms.GroupBox();
            this.grpArea = new System.Windows.Forms.GroupBox();
            this.chkCA = new System.Windows.Forms.CheckBox();
            this.chkFR = new System.Windows.Forms.CheckBox();
            this.chkDE = new System.Windows.Forms.CheckBox();
            this.chkUK = new System.Windows.Forms.CheckBox();
            this.chkUS = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.baseForm)).BeginInit();
            this.baseForm.Panel1.SuspendLayout();
            this.baseForm.Panel2.SuspendLayout();
            this.baseForm.SuspendLayout();
            this.grpArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // baseForm
            // 
            this.baseForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.baseForm.Location = new System.Drawing.Point(0, 0);
            this.baseForm.Name = "baseForm";
            this.baseForm.Panel1.Controls.Add(this.grpFilter);
            this.baseForm.Panel2.Controls.Add(this.grpArea);
            this.baseForm.Size = new System.Drawing.Size(629, 141);
            this.baseForm.SplitterDistance = 491;
            this.baseForm.TabIndex = 1;
            // 
            // grpFilter
            // 
            this.grpFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpFilter.Location = new System.Drawing.Point(0, 0);
            this.grpFilter.Name = "grpFilter";
            this.grpFilter.Size = new System.Drawing.Size(491, 141);
            this.grpFilter.TabIndex = 0;
            this.grpFilter.TabStop = false;
            this.grpFilter.Text = "Filter";
            // 
            // grpArea
            // 
            this.grpArea.Controls.Add(this.chkCA);
            this.grpArea.Controls.Add(this.chkFR);
            this.grpArea.Controls.Add(this.chkDE);
            this.grpArea.Controls.Add(this.chkUK);
            this.grpArea.Controls.Add(this.chkUS);
            this.grpArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpArea.Location = new System.Drawing.Point(0, 0);
            this.grpArea.Name = "grpArea";
            this.grpArea.Size = new System.Drawing.Size(134, 141);
            this.grpArea.TabIndex = 0;
            this.grpArea.TabStop = false;
            this.grpArea.Text = "Area Seletion";
            // 
            // chkCA
            // 
            this.chkCA.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkCA.AutoSize = true;
            this.chkCA.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkCA.Location = new System.Drawing.Point(6, 113);
            this.chkCA.Name = "chkCA";
            this.chkCA.Size = new System.Drawing.Size(31, 22);
            this.chkCA.TabIndex = 1;
            this.chkCA.Text = "CA";
            this.chkCA.UseVisualStyleBackColor = true;
            this.chkCA.CheckedChanged += new System.EventHandler(this._CheckedChanged);
            // 
            // chkFR
            // 
            this.chkFR.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkFR.AutoSize = true;
            this.chkFR.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkFR.Location = new System.Drawing.Point(6, 89);
            this.chkFR.Name = "chkFR";
            this.chkFR.Size = new System.Drawing.Size(30, 22);
            this.chkFR.TabIndex = 1;
            this.chkFR.Text = "FR";
            this.chkFR.UseVisualStyleBackColor = true;
            this.chkFR.CheckedChanged += new System.EventHandler(this._CheckedChanged);
            // 
            // chkDE
            // 
            this.chkDE.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkDE.AutoSize = true;
            this.chkDE.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkDE.Location = new System.Drawing.Point(6, 65);
            this.chkDE.Name = "chkDE";
            this.chkDE.Size = new System.Drawing.Size(30, 22);
            this.chkDE.TabIndex = 1;
            this.chkDE.Text = "DE";
            this.chkDE.UseVisualStyleBackColor = true;
            this.chkDE.CheckedChanged += new System.EventHandler(this._CheckedChanged);
            // 
            // chkUK
            // 
            this.chkUK.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkUK.AutoSize = true;
            this.chkUK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkUK.Location = new System.Drawing.Point(6, 41);
            this.chkUK.Name = "chkUK";
            this.chkUK.Size = new System.Drawing.Size(30, 22);
            this.chkUK.TabIndex = 1;
            this.chkUK.Text = "UK";
            this.chkUK.UseVisualStyleBackColor = true;
            this.chkUK.CheckedChanged += new System.EventHandler(this._CheckedChanged);
            // 
            // chkUS
            // 
            this.chkUS.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkUS.AutoSize = true;
            this.chkUS.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkUS.Location = new System.Drawing.Point(6, 17);
            this.chkUS.Name = "chkUS";
            this.chkUS.Size = new System.Drawing.Size(30, 22);
            this.chkUS.TabIndex = 0;
            this.chkUS.Text = "US";
            this.chkUS.UseVisualStyleBackColor = true;
            this.chkUS.CheckedChanged += new System.EventHandler(this._CheckedChanged);
            // 
            // SelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.baseForm);
            this.Name = "SelectionForm";
            this.Size = new System.Drawing.Size(629, 141);
            this.baseForm.Panel1.ResumeLayout(false);
            this.baseForm.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.baseForm)).EndInit();
            this.baseForm.ResumeLayout(false);
            this.grpArea.ResumeLayout(false);
            this.grpArea.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
