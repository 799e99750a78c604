/*
 * Polls a web endpoint on a timer and shows a blinking button whose color and text depend on the
 * response. Start stores the endpoint and key, shows the button and enables polling. Each poll
 * downloads the response on a worker thread, wraps it in a SecureXml with the key, and asks
 * ShouldShowMsgFunc whether to flag it and what text to show. A separate timer, enabled at
 * construction, drives the blink from those two fields.
 */
namespace MiroLix.WinForm
{
    using MiroLix.Events;
    using MiroLix.IO;
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class ServerContact : UserControl
    {
        private int animateTimerCnt;
        private IContainer components;
        private SplitContainer baseForm;
        private Timer myTimer;
        private Button btnMsg;
        private Timer animateTimer;
        private string _showMsg = string.Empty;
        private string _secKey = string.Empty;
        private Uri _serviceEndpoint;
        private bool _shouldShowMsg;
        private ShouldShowMsg _shouldShowMsgFunc;
        /// <summary>
        /// Set while a poll is in flight, so ticks that arrive meanwhile are skipped instead of
        /// overlapping.
        /// </summary>
        private bool _polling;

        public ServerContact()
        {
            this.InitializeComponent();
            this.btnMsg.Visible = false;
            // Overrides the 10 s set in InitializeComponent, so the first poll comes about 1 s
            // after Start.
            this.myTimer.Interval = 0x3e8;
        }

        private void animateTimer_Tick(object sender, EventArgs e)
        {
            // Even ticks show red with _showMsg when a message is flagged, otherwise green and
            // blank. Odd ticks restore the default look. One blink cycle lasts 2 s.
            if (this.animateTimerCnt == 0)
            {
                this.btnMsg.BackColor = this._shouldShowMsg ? System.Drawing.Color.Red : System.Drawing.Color.GreenYellow;
                this.btnMsg.Text = this._shouldShowMsg ? this._showMsg : string.Empty;
            }
            else
            {
                this.btnMsg.BackColor = System.Drawing.SystemColors.Control;
                this.btnMsg.Text = string.Empty;
            }
            this.animateTimerCnt = (this.animateTimerCnt + 1) % 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.baseForm = new SplitContainer();
            this.btnMsg = new Button();
            this.myTimer = new Timer(this.components);
            this.animateTimer = new Timer(this.components);
            this.baseForm.BeginInit();
            this.baseForm.Panel2.SuspendLayout();
            this.baseForm.SuspendLayout();
            base.SuspendLayout();
            this.baseForm.Dock = DockStyle.Fill;
            this.baseForm.FixedPanel = FixedPanel.Panel2;
            this.baseForm.IsSplitterFixed = true;
            this.baseForm.Location = new System.Drawing.Point(0, 0);
            this.baseForm.Margin = new Padding(4);
            this.baseForm.Name = "baseForm";
            this.baseForm.Panel2.Controls.Add(this.btnMsg);
            this.baseForm.Size = new System.Drawing.Size(0x3c7, 0x27);
            this.baseForm.SplitterDistance = 0x33f;
            this.baseForm.SplitterWidth = 5;
            this.baseForm.TabIndex = 0;
            this.btnMsg.Dock = DockStyle.Fill;
            this.btnMsg.FlatStyle = FlatStyle.Popup;
            this.btnMsg.Font = new System.Drawing.Font("MS UI Gothic", 7.5f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0x80);
            this.btnMsg.Location = new System.Drawing.Point(0, 0);
            this.btnMsg.Margin = new Padding(4);
            this.btnMsg.Name = "btnMsg";
            this.btnMsg.Size = new System.Drawing.Size(0x83, 0x27);
            this.btnMsg.TabIndex = 0;
            this.btnMsg.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnMsg.UseVisualStyleBackColor = true;
            this.myTimer.Interval = 0x2710;
            this.myTimer.Tick += new EventHandler(this.myTimer_Tick);
            this.animateTimer.Enabled = true;
            this.animateTimer.Interval = 0x3e8;
            this.animateTimer.Tick += new EventHandler(this.animateTimer_Tick);
            base.AutoScaleDimensions = new System.Drawing.SizeF(8f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.baseForm);
            this.Margin = new Padding(4);
            base.Name = "ServerContact";
            base.Size = new System.Drawing.Size(0x3c7, 0x27);
            this.baseForm.Panel2.ResumeLayout(false);
            this.baseForm.EndInit();
            this.baseForm.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private async void myTimer_Tick(object sender, EventArgs e)
        {
            if (this._polling)
            {
                return;
            }
            this._polling = true;
            try
            {
                // Fields are copied to locals so the worker thread uses this tick's values even if
                // Start changes them meanwhile.
                Uri endpoint = this._serviceEndpoint;
                string secKey = this._secKey;
                SecureXml xml = await Task.Run(() =>
                {
                    WebRequest request = WebRequest.Create(endpoint);
                    // 0x1b7740 ms is 30 minutes. The request runs on a worker thread, so the
                    // control stays responsive while it waits that long at most.
                    request.Timeout = 0x1b7740;
                    request.UseDefaultCredentials = true;
                    request.Proxy.Credentials = request.Credentials;
                    using (WebResponse response = request.GetResponse())
                    {
                        return new SecureXml(BinaryEditor.ReadBinaryData(response.GetResponseStream()), secKey);
                    }
                });
                // Runs on the UI thread after the await. The delegate writes the display text
                // straight into _showMsg.
                this._shouldShowMsg = this.ShouldShowMsgFunc(xml, out this._showMsg);
                // After the first successful poll the interval becomes 3,600,000 ms, which is one
                // hour. A failed poll keeps the current interval and retries at it.
                this.myTimer.Interval = 0x36ee80;
            }
            catch (Exception)
            {
            }
            finally
            {
                this._polling = false;
            }
        }

        public void Start(Uri endpoint, string secKey = "")
        {
            this._serviceEndpoint = endpoint;
            this._secKey = secKey;
            this.btnMsg.Visible = true;
            this.myTimer.Enabled = true;
        }

        public void Stop()
        {
            // Only polling stops. The button stays visible, and the blink timer keeps running with
            // the last result.
            this.myTimer.Enabled = false;
        }

        public ShouldShowMsg ShouldShowMsgFunc
        {
            get => 
                this._shouldShowMsgFunc;
            set => 
                this._shouldShowMsgFunc = value;
        }
    }
}
