/*
 * About box whose label shows the running assembly's name and version; OK, also pressed by Enter,
 * closes it with DialogResult.OK.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace FolderResize
{
    /// <summary>
    /// About dialog: the program's name and version, and an OK button.
    /// </summary>
    public class FormAbout : Form
    {
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Button butnOK;

        public FormAbout()
        {
            InitializeComponent();

            // Read only after InitializeComponent, which creates lblName.
            AssemblyName asmname = Assembly.GetExecutingAssembly().GetName();
            lblName.Text = String.Format("{0}\r\nVersion {1}", asmname.Name, asmname.Version);
        }

        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.butnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(12, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(256, 40);
            // 
            // butnOK
            // 
            this.butnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butnOK.Location = new System.Drawing.Point(196, 60);
            this.butnOK.Name = "butnOK";
            this.butnOK.Size = new System.Drawing.Size(72, 24);
            this.butnOK.Text = "OK";
            // 
            // FormAbout
            // 
            this.AcceptButton = this.butnOK;
            this.ClientSize = new System.Drawing.Size(280, 96);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.butnOK);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Resize Images in Folder";
            this.ResumeLayout(false);
        }
    }
}
