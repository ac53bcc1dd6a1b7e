/*
 * Shows an original and a processed image side by side, then holds the caller in a message-pumping
 * loop until the user picks Accept, Skip or Stop or closes the window. ShowImage sets the pictures
 * and text, resets action to Stop and spins while bWaiting is true. The shared click handler and
 * the closing handler both set action and clear bWaiting, which ends the loop, and Action then
 * reports the choice.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FolderResize
{
    /// <summary>
    /// Review window: it shows an image before and after, and waits for Accept, Skip or Stop.
    /// </summary>
    public class FormImage : Form
    {
        public enum EAction
        {
            Accept,
            Skip,
            Stop
        }

        private System.Windows.Forms.PictureBox pbxOld;
        private System.Windows.Forms.PictureBox pbxNew;
        private System.Windows.Forms.Label lblText;
        private System.Windows.Forms.Button butnAccept;
        private System.Windows.Forms.Button butnSkip;
        private System.Windows.Forms.Button butnStop;
        /// <summary>
        /// Stop is the default, so a wait ended by anything but Accept or Skip reads as Stop.
        /// </summary>
        protected EAction action = EAction.Stop;
        protected bool bWaiting;

        public FormImage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.pbxOld = new System.Windows.Forms.PictureBox();
            this.pbxNew = new System.Windows.Forms.PictureBox();
            this.lblText = new System.Windows.Forms.Label();
            this.butnAccept = new System.Windows.Forms.Button();
            this.butnSkip = new System.Windows.Forms.Button();
            this.butnStop = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pbxOld
            // 
            this.pbxOld.Location = new System.Drawing.Point(8, 8);
            this.pbxOld.Name = "pbxOld";
            this.pbxOld.Size = new System.Drawing.Size(320, 320);
            this.pbxOld.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // pbxNew
            // 
            this.pbxNew.Location = new System.Drawing.Point(336, 8);
            this.pbxNew.Name = "pbxNew";
            this.pbxNew.Size = new System.Drawing.Size(320, 320);
            this.pbxNew.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // lblText
            // 
            this.lblText.Location = new System.Drawing.Point(8, 336);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(648, 36);
            // 
            // butnAccept
            // 
            this.butnAccept.Location = new System.Drawing.Point(424, 380);
            this.butnAccept.Name = "butnAccept";
            this.butnAccept.Size = new System.Drawing.Size(72, 24);
            this.butnAccept.Text = "Accept";
            this.butnAccept.Click += new System.EventHandler(this.butnAction_Click);
            // 
            // butnSkip
            // 
            this.butnSkip.Location = new System.Drawing.Point(504, 380);
            this.butnSkip.Name = "butnSkip";
            this.butnSkip.Size = new System.Drawing.Size(72, 24);
            this.butnSkip.Text = "Skip";
            this.butnSkip.Click += new System.EventHandler(this.butnAction_Click);
            // 
            // butnStop
            // 
            this.butnStop.Location = new System.Drawing.Point(584, 380);
            this.butnStop.Name = "butnStop";
            this.butnStop.Size = new System.Drawing.Size(72, 24);
            this.butnStop.Text = "Stop";
            this.butnStop.Click += new System.EventHandler(this.butnAction_Click);
            // 
            // FormImage
            // 
            this.ClientSize = new System.Drawing.Size(664, 412);
            this.Controls.Add(this.pbxOld);
            this.Controls.Add(this.pbxNew);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.butnAccept);
            this.Controls.Add(this.butnSkip);
            this.Controls.Add(this.butnStop);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormImage";
            this.Text = "Review Image";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormImage_FormClosing);
            this.ResumeLayout(false);
        }

        public EAction Action
        {
            get { return action; }
        }

        /// <summary>
        /// The batch runs on the UI thread, so this pumps messages until a button is pressed or
        /// the window is closed; closing counts as Stop. The caller keeps the images.
        /// </summary>
        public void ShowImage(Image imgOld, Image imgNew, string sText)
        {
            pbxOld.Image = imgOld;
            pbxNew.Image = imgNew;
            lblText.Text = sText;

            action = EAction.Stop;
            bWaiting = true;
            while (bWaiting)
            {
                // DoEvents lets the button and closing events run; the sleep keeps the loop from
                // spinning the processor.
                Application.DoEvents();
                Thread.Sleep(20);
            }

            // A close may already have disposed the form, so the picture boxes are cleared only if
            // it still exists; clearing them drops the form's hold on the caller's images.
            if (!IsDisposed)
            {
                pbxOld.Image = null;
                pbxNew.Image = null;
            }
        }

        private void butnAction_Click(object sender, EventArgs e)
        {
            if (sender == butnAccept)
                action = EAction.Accept;
            else if (sender == butnSkip)
                action = EAction.Skip;
            else
                action = EAction.Stop;
            bWaiting = false;
        }

        private void FormImage_FormClosing(object sender, FormClosingEventArgs e)
        {
            action = EAction.Stop;
            bWaiting = false;
        }
    }
}
