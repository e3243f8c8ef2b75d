/*
 * Shows a frameless window that stays on top, sits centred on screen and is kept off the taskbar.
 * It holds an icon and one line of status text, which the installer changes between its blocking
 * steps. With no frame, OnPaint draws its raised edge, and setting Message repaints the window at
 * once.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Infralution.VirtualData.Installer
{
    /// <summary>
    /// Displays a small display-only form containing a message
    /// </summary>
    public class MessageForm : Form
    {
        private Label _label;
        private PictureBox _iconBox;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// constructor
        /// </summary>
        public MessageForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Message used to display progress messages
        /// </summary>
        public string Message
        {
            get { return _label.Text; }
            set
            {
                // Refresh repaints at once instead of waiting for a paint message, so each new
                // message shows although the caller goes straight into long blocking work.
                Refresh();
                _label.Text = value;
                _label.Refresh();
                _iconBox.Refresh();
            }
        }
        /// <summary>
        /// Draw a raised border around the form
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // FormBorderStyle is None, so this 3D edge, drawn over the whole form, is the window's
            // only border.
            ControlPaint.DrawBorder3D(e.Graphics, 0, 0, Width, Height, Border3DStyle.Raised);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageForm));
            this._label = new System.Windows.Forms.Label();
            this._iconBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _label
            // 
            this._label.Location = new System.Drawing.Point(64, 8);
            this._label.Name = "_label";
            this._label.Size = new System.Drawing.Size(208, 48);
            this._label.TabIndex = 3;
            this._label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _iconBox
            // 
            this._iconBox.Image = ((System.Drawing.Image)(resources.GetObject("_iconBox.Image")));
            this._iconBox.Location = new System.Drawing.Point(16, 16);
            this._iconBox.Name = "_iconBox";
            this._iconBox.Size = new System.Drawing.Size(32, 32);
            this._iconBox.TabIndex = 2;
            this._iconBox.TabStop = false;
            // 
            // MessageForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(288, 64);
            this.ControlBox = false;
            this.Controls.Add(this._label);
            this.Controls.Add(this._iconBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MessageForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Virtual Data Installer";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this._iconBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
