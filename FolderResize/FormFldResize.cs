/*
 * Batch-resizes and rotates images from one folder, or from a file selection, into a named
 * sub-folder under it. The user picks a folder or files, which sets tbxImagePath and
 * asSelectedFiles. HandleActivation enables Start once a base folder resolves and a sub-folder
 * name is given. Start runs ResizeSelectedImages on the UI thread: it builds one ImageResizer from
 * the controls, processes each image, optionally shows it in a FormImage review window, saves the
 * accepted ones and logs them to the list box. Load must fill the orientation and quality lists
 * before any run, because the run casts their selected items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using ZenraTra.Imaging;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace FolderResize
{
    /// <summary>
    /// Main window: it chooses the source images, gathers the options for ImageResizer, and runs
    /// the batch into a sub-folder.
    /// </summary>
    public class FormFldResize : Form
    {
        private System.Windows.Forms.CheckBox ckbxSuppressGPS;
        private System.Windows.Forms.CheckBox ckbxRemoveAll;
        private System.Windows.Forms.Button butnHelp;
        /// <summary>
        /// Set on Load to the assembly name and version, and passed to the resizer as the software
        /// tag text.
        /// </summary>
        protected string sSoftware;
        /// <summary>
        /// Applied to tbxSuffix on Load, replacing whatever text the control started with.
        /// </summary>
        protected static string sDefaultSuffix = "_RSZ";
        /// <summary>
        /// Applied to tbxFolder on Load, so the designer text "ResizedFldr" is never what the user
        /// first sees.
        /// </summary>
        protected static string sDefaultFolder = "ResizedFolder";
        /// <summary>
        /// Exists only during a run with review checked; ResizeSelectedImages creates it and also
        /// disposes it and sets it back to null.
        /// </summary>
        protected FormImage frmimg;
        /// <summary>
        /// Set by frmimg_FormClosing; ReviewImage and the end-of-run cleanup read it to tell that
        /// the user has already closed the review window.
        /// </summary>
        protected bool bFormImageClosed;
        /// <summary>
        /// Full paths from the file dialog; null means every usable image in the base folder. Set
        /// by SelectFiles, cleared by SelectFolder and by user edits of the path box.
        /// </summary>
        protected string[] asSelectedFiles;
        private System.Windows.Forms.Button butnFolder;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.TextBox tbxImagePath;
        private System.Windows.Forms.Button butnStart;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbxFolder;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button butnClose;
        private System.Windows.Forms.CheckBox ckbxOrient;
        private System.Windows.Forms.CheckBox ckbxResize;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ListBox lbxResults;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button butnOpenFolder;
        private System.Windows.Forms.CheckBox ckbxTag;
        private System.Windows.Forms.CheckBox ckbxReview;
        private System.Windows.Forms.CheckBox ckbxSuffix;
        private System.Windows.Forms.TextBox tbxSuffix;
        private System.Windows.Forms.Button butnFiles;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ComboBox cbxOrient;
        private System.Windows.Forms.Label lblOrient;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbxQuality;
        private System.Windows.Forms.Label label5;
        private System.ComponentModel.Container components = null;
        

        public FormFldResize()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the component container when one exists, then lets the base form dispose itself
        /// and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires the handlers. The width spinner runs from
        /// 100 to 10000 in steps of 100 and starts at 640, and Start begins disabled until
        /// HandleActivation enables it. Both combo boxes start empty, and Load fills them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFldResize));
            this.butnFolder = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.tbxImagePath = new System.Windows.Forms.TextBox();
            this.butnStart = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxFolder = new System.Windows.Forms.TextBox();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.butnClose = new System.Windows.Forms.Button();
            this.ckbxOrient = new System.Windows.Forms.CheckBox();
            this.ckbxResize = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbxResults = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.butnOpenFolder = new System.Windows.Forms.Button();
            this.ckbxTag = new System.Windows.Forms.CheckBox();
            this.ckbxReview = new System.Windows.Forms.CheckBox();
            this.ckbxSuffix = new System.Windows.Forms.CheckBox();
            this.tbxSuffix = new System.Windows.Forms.TextBox();
            this.butnFiles = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.cbxOrient = new System.Windows.Forms.ComboBox();
            this.lblOrient = new System.Windows.Forms.Label();
            this.ckbxSuppressGPS = new System.Windows.Forms.CheckBox();
            this.ckbxRemoveAll = new System.Windows.Forms.CheckBox();
            this.butnHelp = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.cbxQuality = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // butnFolder
            // 
            this.butnFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butnFolder.Location = new System.Drawing.Point(425, 6);
            this.butnFolder.Name = "butnFolder";
            this.butnFolder.Size = new System.Drawing.Size(117, 24);
            this.butnFolder.TabIndex = 0;
            this.butnFolder.Text = "Choose Folder";
            this.butnFolder.Click += new System.EventHandler(this.butnFolder_Click);
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // tbxImagePath
            // 
            this.tbxImagePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxImagePath.BackColor = System.Drawing.Color.LightGray;
            this.tbxImagePath.Location = new System.Drawing.Point(8, 40);
            this.tbxImagePath.Name = "tbxImagePath";
            this.tbxImagePath.Size = new System.Drawing.Size(562, 22);
            this.tbxImagePath.TabIndex = 1;
            this.tbxImagePath.TextChanged += new System.EventHandler(this.tbxImagePath_TextChanged);
            // 
            // butnStart
            // 
            this.butnStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butnStart.Enabled = false;
            this.butnStart.Location = new System.Drawing.Point(576, 6);
            this.butnStart.Name = "butnStart";
            this.butnStart.Size = new System.Drawing.Size(72, 24);
            this.butnStart.TabIndex = 2;
            this.butnStart.Text = "Start ";
            this.butnStart.Click += new System.EventHandler(this.butnStart_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(6, 218);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(591, 16);
            this.progressBar1.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 70);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(130, 16);
            this.label2.TabIndex = 5;
            this.label2.Text = "New sub-folder name:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxFolder
            // 
            this.tbxFolder.BackColor = System.Drawing.Color.LightGray;
            this.tbxFolder.Location = new System.Drawing.Point(144, 68);
            this.tbxFolder.Name = "tbxFolder";
            this.tbxFolder.Size = new System.Drawing.Size(265, 22);
            this.tbxFolder.TabIndex = 7;
            this.tbxFolder.Text = "ResizedFldr";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericUpDown1.Location = new System.Drawing.Point(161, 104);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(80, 22);
            this.numericUpDown1.TabIndex = 9;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numericUpDown1.Value = new decimal(new int[] {
            640,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(248, 18);
            this.label3.TabIndex = 10;
            this.label3.Text = "Folder containing images to resize:";
            // 
            // butnClose
            // 
            this.butnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butnClose.Location = new System.Drawing.Point(576, 38);
            this.butnClose.Name = "butnClose";
            this.butnClose.Size = new System.Drawing.Size(72, 24);
            this.butnClose.TabIndex = 11;
            this.butnClose.Text = "Close";
            this.butnClose.Click += new System.EventHandler(this.butnClose_Click);
            // 
            // ckbxOrient
            // 
            this.ckbxOrient.AutoSize = true;
            this.ckbxOrient.Checked = true;
            this.ckbxOrient.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbxOrient.Location = new System.Drawing.Point(473, 106);
            this.ckbxOrient.Name = "ckbxOrient";
            this.ckbxOrient.Size = new System.Drawing.Size(124, 18);
            this.ckbxOrient.TabIndex = 13;
            this.ckbxOrient.Text = "Repair Orientation";
            this.ckbxOrient.UseVisualStyleBackColor = true;
            this.ckbxOrient.CheckedChanged += new System.EventHandler(this.ckbxOrient_CheckedChanged);
            // 
            // ckbxResize
            // 
            this.ckbxResize.AutoSize = true;
            this.ckbxResize.Checked = true;
            this.ckbxResize.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbxResize.Location = new System.Drawing.Point(12, 106);
            this.ckbxResize.Name = "ckbxResize";
            this.ckbxResize.Size = new System.Drawing.Size(138, 18);
            this.ckbxResize.TabIndex = 14;
            this.ckbxResize.Text = "Resize to new width";
            this.ckbxResize.UseVisualStyleBackColor = true;
            this.ckbxResize.CheckedChanged += new System.EventHandler(this.ckbxResize_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panel1.Controls.Add(this.lbxResults);
            this.panel1.Location = new System.Drawing.Point(0, 240);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(656, 165);
            this.panel1.TabIndex = 15;
            // 
            // lbxResults
            // 
            this.lbxResults.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lbxResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxResults.FormattingEnabled = true;
            this.lbxResults.IntegralHeight = false;
            this.lbxResults.ItemHeight = 14;
            this.lbxResults.Location = new System.Drawing.Point(0, 0);
            this.lbxResults.Name = "lbxResults";
            this.lbxResults.Size = new System.Drawing.Size(656, 165);
            this.lbxResults.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 197);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(248, 18);
            this.label1.TabIndex = 16;
            this.label1.Text = "Resizing progress:";
            // 
            // butnOpenFolder
            // 
            this.butnOpenFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butnOpenFolder.Location = new System.Drawing.Point(225, 6);
            this.butnOpenFolder.Name = "butnOpenFolder";
            this.butnOpenFolder.Size = new System.Drawing.Size(94, 24);
            this.butnOpenFolder.TabIndex = 17;
            this.butnOpenFolder.Text = "Open Folder";
            this.butnOpenFolder.Click += new System.EventHandler(this.butnOpenFolder_Click);
            // 
            // ckbxTag
            // 
            this.ckbxTag.AutoSize = true;
            this.ckbxTag.Checked = true;
            this.ckbxTag.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbxTag.Location = new System.Drawing.Point(473, 131);
            this.ckbxTag.Name = "ckbxTag";
            this.ckbxTag.Size = new System.Drawing.Size(155, 18);
            this.ckbxTag.TabIndex = 18;
            this.ckbxTag.Text = "Add Software EXIF Tag";
            this.ckbxTag.UseVisualStyleBackColor = true;
            // 
            // ckbxReview
            // 
            this.ckbxReview.AutoSize = true;
            this.ckbxReview.Location = new System.Drawing.Point(473, 178);
            this.ckbxReview.Name = "ckbxReview";
            this.ckbxReview.Size = new System.Drawing.Size(149, 18);
            this.ckbxReview.TabIndex = 19;
            this.ckbxReview.Text = "Show Review Window";
            this.ckbxReview.UseVisualStyleBackColor = true;
            // 
            // ckbxSuffix
            // 
            this.ckbxSuffix.AutoSize = true;
            this.ckbxSuffix.Checked = true;
            this.ckbxSuffix.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbxSuffix.Location = new System.Drawing.Point(12, 141);
            this.ckbxSuffix.Name = "ckbxSuffix";
            this.ckbxSuffix.Size = new System.Drawing.Size(143, 18);
            this.ckbxSuffix.TabIndex = 21;
            this.ckbxSuffix.Text = "Apply suffix to names";
            this.ckbxSuffix.UseVisualStyleBackColor = true;
            this.ckbxSuffix.CheckedChanged += new System.EventHandler(this.ckbxSuffix_CheckedChanged);
            // 
            // tbxSuffix
            // 
            this.tbxSuffix.Location = new System.Drawing.Point(161, 139);
            this.tbxSuffix.Name = "tbxSuffix";
            this.tbxSuffix.Size = new System.Drawing.Size(100, 22);
            this.tbxSuffix.TabIndex = 22;
            // 
            // butnFiles
            // 
            this.butnFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butnFiles.Location = new System.Drawing.Point(325, 6);
            this.butnFiles.Name = "butnFiles";
            this.butnFiles.Size = new System.Drawing.Size(94, 24);
            this.butnFiles.TabIndex = 23;
            this.butnFiles.Text = "Select Files";
            this.butnFiles.Click += new System.EventHandler(this.butnFiles_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // cbxOrient
            // 
            this.cbxOrient.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxOrient.FormattingEnabled = true;
            this.cbxOrient.Location = new System.Drawing.Point(315, 136);
            this.cbxOrient.Name = "cbxOrient";
            this.cbxOrient.Size = new System.Drawing.Size(121, 22);
            this.cbxOrient.TabIndex = 24;
            // 
            // lblOrient
            // 
            this.lblOrient.Location = new System.Drawing.Point(316, 117);
            this.lblOrient.Name = "lblOrient";
            this.lblOrient.Size = new System.Drawing.Size(125, 18);
            this.lblOrient.TabIndex = 25;
            this.lblOrient.Text = "Orientation:";
            // 
            // ckbxSuppressGPS
            // 
            this.ckbxSuppressGPS.AutoSize = true;
            this.ckbxSuppressGPS.Location = new System.Drawing.Point(473, 155);
            this.ckbxSuppressGPS.Name = "ckbxSuppressGPS";
            this.ckbxSuppressGPS.Size = new System.Drawing.Size(126, 18);
            this.ckbxSuppressGPS.TabIndex = 26;
            this.ckbxSuppressGPS.Text = "Remove GPS Tags";
            this.ckbxSuppressGPS.UseVisualStyleBackColor = true;
            this.ckbxSuppressGPS.CheckedChanged += new System.EventHandler(this.ckbxSuppressGPS_CheckedChanged);
            // 
            // ckbxRemoveAll
            // 
            this.ckbxRemoveAll.AutoSize = true;
            this.ckbxRemoveAll.Location = new System.Drawing.Point(473, 81);
            this.ckbxRemoveAll.Name = "ckbxRemoveAll";
            this.ckbxRemoveAll.Size = new System.Drawing.Size(144, 18);
            this.ckbxRemoveAll.TabIndex = 27;
            this.ckbxRemoveAll.Text = "Remove All EXIF Tags";
            this.ckbxRemoveAll.UseVisualStyleBackColor = true;
            this.ckbxRemoveAll.CheckedChanged += new System.EventHandler(this.ckbxRemoveAll_CheckedChanged);
            // 
            // butnHelp
            // 
            this.butnHelp.Image = ((System.Drawing.Image)(resources.GetObject("butnHelp.Image")));
            this.butnHelp.Location = new System.Drawing.Point(612, 206);
            this.butnHelp.Name = "butnHelp";
            this.butnHelp.Size = new System.Drawing.Size(26, 28);
            this.butnHelp.TabIndex = 28;
            this.butnHelp.UseVisualStyleBackColor = true;
            this.butnHelp.Click += new System.EventHandler(this.butnHelp_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(312, 163);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(125, 18);
            this.label4.TabIndex = 29;
            this.label4.Text = "Quality:";
            // 
            // cbxQuality
            // 
            this.cbxQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxQuality.FormattingEnabled = true;
            this.cbxQuality.Location = new System.Drawing.Point(315, 183);
            this.cbxQuality.Name = "cbxQuality";
            this.cbxQuality.Size = new System.Drawing.Size(121, 22);
            this.cbxQuality.TabIndex = 30;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.Red;
            this.label5.Location = new System.Drawing.Point(316, 100);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(125, 14);
            this.label5.TabIndex = 31;
            this.label5.Text = "Clockwise Rotation";
            // 
            // FormFldResize
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.ClientSize = new System.Drawing.Size(646, 405);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cbxQuality);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.butnHelp);
            this.Controls.Add(this.ckbxRemoveAll);
            this.Controls.Add(this.ckbxSuppressGPS);
            this.Controls.Add(this.lblOrient);
            this.Controls.Add(this.cbxOrient);
            this.Controls.Add(this.butnFiles);
            this.Controls.Add(this.tbxSuffix);
            this.Controls.Add(this.ckbxSuffix);
            this.Controls.Add(this.ckbxReview);
            this.Controls.Add(this.ckbxTag);
            this.Controls.Add(this.butnOpenFolder);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ckbxResize);
            this.Controls.Add(this.ckbxOrient);
            this.Controls.Add(this.butnClose);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.tbxFolder);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.butnStart);
            this.Controls.Add(this.tbxImagePath);
            this.Controls.Add(this.butnFolder);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(10000, 10000);
            this.MinimumSize = new System.Drawing.Size(662, 387);
            this.Name = "FormFldResize";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Resize Images in Folder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormFldResize_FormClosing);
            this.Load += new System.EventHandler(this.FormFldResize_Load);
            this.Resize += new System.EventHandler(this.FormFldResize_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static string GetAssemblyVersion()
        {
            AssemblyName asmname = Assembly.GetExecutingAssembly().GetName();
            string sName = asmname.Name;

            return (String.Format("{0}: {1}.{2}.{3}.{4}", sName,
                asmname.Version.Major, asmname.Version.Minor, asmname.Version.Build,
                asmname.Version.Revision));
        }


        /// <summary>
        /// Pairs a file extension with the ImageFormat that matching files are read and written as.
        /// </summary>
        struct UsableImage
        {
            public ImageFormat imgfmt;
            public string sExt;

            public UsableImage(ImageFormat imgfmt, string sExt)
            {
                this.imgfmt = imgfmt;
                this.sExt = sExt;
            }
        }

        /// <summary>
        /// Both .jpg and .jpeg map to Jpeg. The extensions here must match the filter in
        /// SelectFiles.
        /// </summary>
        UsableImage[] aUsable = new UsableImage[]
        {
            new UsableImage(ImageFormat.Jpeg, ".jpg"),
            new UsableImage(ImageFormat.Jpeg, ".jpeg"),
            new UsableImage(ImageFormat.Bmp, ".bmp"),
            new UsableImage(ImageFormat.Gif, ".gif"),
        };

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Runs the message loop for the main form until it closes or Application.Exit is
            // called.
            Application.Run(new FormFldResize());
        }

        /// <summary>
        /// Returns the first aUsable index whose extension matches, ignoring case, or -1 if none
        /// matches. The index also chooses the ImageFormat used for the output.
        /// </summary>
        private int UsableIndex(string sImage)
        {
            int iRet = -1;
            // GetExtension keeps the dot; for example, "IMG1.JPG" gives ".JPG", which matches
            // ".jpg" at index 0 and so selects Jpeg. A name without an extension gives an empty
            // string and matches nothing.
            string sExt = Path.GetExtension(sImage);

            for (int i = 0; i < aUsable.Length; i++)
            {
                // The third argument makes the comparison ignore case.
                if (String.Compare(aUsable[i].sExt, sExt, true) == 0)
                {
                    iRet = i;
                    break;
                }
            }
            
            return iRet;
        }

        /// <summary>
        /// The suffix goes before the extension, e.g. "IMG1.jpg" with "_RSZ" gives "IMG1_RSZ.jpg".
        /// If it is unchecked or empty, the name is kept unchanged.
        /// </summary>
        private string ResizedImageName(string sImageName)
        {
            // With the suffix off, the output keeps the source name and differs only in its
            // folder.
            if (!ckbxSuffix.Checked || string.IsNullOrEmpty(tbxSuffix.Text))
                return sImageName;

            // Callers pass only a file name, so the result has no directory part and is combined
            // with the output folder afterward.
            return string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(sImageName),
                tbxSuffix.Text, Path.GetExtension(sImageName));
        }

        private string GetBaseFolderPathName()
        {
            // A path typed in the box wins. Otherwise the folder of the first selected file is
            // used, and all output goes under that one base folder.
            if (!string.IsNullOrEmpty(tbxImagePath.Text))
            {
                // A typed path that does not exist falls through to the folder of the selected
                // files, not to null.
                string sPath = tbxImagePath.Text.Trim();
                if (Directory.Exists(sPath))
                    return sPath;
            }

            if (asSelectedFiles != null && asSelectedFiles.Length > 0)
            {
                string sPath = Path.GetDirectoryName(asSelectedFiles[0]);
                if (Directory.Exists(sPath))
                    return sPath;
            }

            return null;
        }

        /// <summary>
        /// True exactly when GetBaseFolderPathName resolves a folder that exists at the time of the
        /// call.
        /// </summary>
        private bool BaseFolderExists()
        {
            string sPath = this.GetBaseFolderPathName();
            if (sPath == null)
                return false;

            return Directory.Exists(sPath);
        }

        /// <summary>
        /// Returns null when the sub-folder name is empty or no base folder resolves. For example,
        /// base C:\Pics with the name " Out " gives C:\Pics\Out.
        /// </summary>
        private string GetStorageFolderName()
        {
            if (string.IsNullOrEmpty(tbxFolder.Text))
                return null;

            string sPath = GetBaseFolderPathName();
            if (sPath == null)
                return null;

            // The name is trimmed and joined under the base folder. A rooted name would replace
            // the base path entirely, because Path.Combine works that way.
            return Path.Combine(sPath, tbxFolder.Text.Trim());
        }

        /// <summary>
        /// HandleActivation calls this to decide whether Start and Open Folder are enabled.
        /// </summary>
        public bool ReadyToResize()
        {
            if (string.IsNullOrEmpty(tbxFolder.Text))
                return false;

            // A folder name made only of spaces is treated as empty.
            return (tbxFolder.Text.Trim().Length > 0 && BaseFolderExists());
        }

        /// <summary>
        /// A null selection means every usable image in the base folder.
        /// </summary>
        private string[] GetImageFileNames()
        {
            // A non-null selection is returned as it is, even if it holds files with extensions
            // the run will skip.
            if (asSelectedFiles == null)
                return GetImagesInFolder();
            else
                return asSelectedFiles;
        }

        

        /// <summary>
        /// Directory.GetFiles lists only the folder itself and not its sub-folders, so files
        /// already in the output sub-folder are never picked up again.
        /// </summary>
        private string[] GetImagesInFolder()
        {
            List<string> lsts = new List<string>();
            string sPath = GetBaseFolderPathName();
            // Directory.Exists(null) is false, so an unresolved base folder gives null rather than
            // an empty array.
            if (!Directory.Exists(sPath))
                return null;

            string[] asFileNames = Directory.GetFiles(sPath);

            foreach (string sFilename in asFileNames)
            {
                string sName = Path.GetFileName(sFilename);
                // Only the extension is checked here; whether the file really is an image shows up
                // only when the resizer reads it.
                int iIndex = UsableIndex(sFilename);
                if (iIndex >= 0)
                    lsts.Add(sFilename);
            }

            return lsts.ToArray();
        }

        /// <summary>
        /// All options are read from the controls once, before the loop starts. The run then
        /// resolves and creates the output folder, gathers the image list, and processes each image
        /// in order. Any error shows one message box and ends the loop. After that, the review
        /// window is cleaned up, the bar is reset, and a summary message is shown in every case.
        /// </summary>
        private void ResizeSelectedImages()
        {
            lbxResults.Items.Clear();

            // A review window left from an earlier run is disposed first, so only one is ever
            // open.
            if (frmimg != null)
            {
                frmimg.Dispose();
                frmimg = null;
            }

            // The review window is modeless and owned by this form, so it stays in front of the
            // main window while the run continues.
            if (ckbxReview.Checked)
            {
                frmimg = new FormImage();
                bFormImageClosed = false;
                frmimg.FormClosing += new FormClosingEventHandler(frmimg_FormClosing);
                frmimg.Show(this);
            }


            ImageResizer ir = new ImageResizer();
            ir.Resize = ckbxResize.Checked;
            ir.AddSoftwareTag = this.ckbxTag.Checked;
            // With repair unchecked, the entry at index 1 of RotationChoices is used, so that list
            // needs at least two entries and its order matters.
            ImageResizer.RotateChoice rc = ckbxOrient.Checked ?
                (ImageResizer.RotateChoice)cbxOrient.SelectedItem :
                (ImageResizer.RotateChoice)cbxOrient.Items[1];
            // Only the rotation type is passed to the resizer; the result reports which rotation
            // was actually used in RotationUsed.
            ir.Rotation = rc.RotateType;
            ir.RemoveAllProperties = this.ckbxRemoveAll.Checked;
            ir.SuppressGPS = this.ckbxSuppressGPS.Checked;
            // -1 is passed as the width whenever resizing is off.
            ir.ResizedWidth = ir.Resize ? (float)numericUpDown1.Value : -1.0f;
            ir.SoftwareTagText = sSoftware;
            // This cast depends on LoadQualities having filled the list and selected an item; the
            // same applies to cbxOrient.
            ImageResizer.QualityHolder qh = (ImageResizer.QualityHolder)cbxQuality.SelectedItem;
            ir.Quality = qh.Quality;

            // Counts saved images only, so skipped, rejected and failed images are left out of the
            // summary.
            int iCountResized = 0;
            // Holds the folder of the last logged image, so that a folder header is added only
            // when the folder changes.
            string sOldFolder = String.Empty;
            string sStorageFolder = null;

            try
            {
                sStorageFolder = GetStorageFolderName();
                if (String.IsNullOrEmpty(sStorageFolder))
                    throw new ApplicationException("Unable to resolve destination output folder");

                // The output folder is created on demand, before the image list is checked, so it
                // can be left empty.
                if (!Directory.Exists(sStorageFolder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(sStorageFolder);
                    if (di == null || !Directory.Exists(sStorageFolder))
                        throw new ApplicationException("Unable to create output directory");
                }

                string[] asImages = GetImageFileNames();
                if (asImages == null || asImages.Length == 0)
                    throw new ApplicationException("No available images or none selected");
                
                this.progressBar1.Minimum = 0;
                // Maximum counts every name in the list, including the ones skipped for their
                // extension.
                this.progressBar1.Maximum = asImages.Length;

                foreach (string sImage in asImages)
                {
                    // A selection can hold names outside aUsable, so each name is checked again
                    // here.
                    int iUsableIndex = UsableIndex(sImage);
                    if (iUsableIndex < 0)
                        continue;

                    ImageFormat imgfmt = aUsable[iUsableIndex].imgfmt;
                    string sName = Path.GetFileName(sImage);
                    sName = ResizedImageName(sName);
                    // The output path is built from the sub-folder and the possibly suffixed name;
                    // for example, C:\Pics\IMG1.jpg becomes C:\Pics\ResizedFolder\IMG1_RSZ.jpg.
                    string sOutputImage = Path.Combine(sStorageFolder, sName);
                    // The existing output file is removed before processing, so it is gone even if
                    // this image is then skipped or fails.
                    if (File.Exists(sOutputImage))
                        File.Delete(sOutputImage);

                    // The using block disposes the result, with the images it holds, once the
                    // review and the save are done.
                    using (ImageResizer.Results rslt = ir.ResizeRotateImage(sImage, imgfmt))
                    {
                        Exception exCheck = rslt.Exception;
                        // A single failed image ends the whole batch; the catch below reports it,
                        // and later images are not processed.
                        if (!rslt.Success)
                            throw exCheck;

                        // With no review window, every image that resized successfully is
                        // accepted.
                        FormImage.EAction action = FormImage.EAction.Accept;
                        if (frmimg != null)
                            action = ReviewImage(sName, sOutputImage, rslt);

                        // Only Accept saves and counts the image; any other action skips it, and
                        // Stop also leaves the loop.
                        if (action == FormImage.EAction.Accept)
                        {
                            // The file is written before the log line is added, so every logged
                            // line stands for a saved file.
                            rslt.SaveNewImage(sOutputImage);
                            iCountResized++;

                            StringBuilder sb = new StringBuilder();
                            string sFolder = Path.GetDirectoryName(sImage);

                            // sOldFolder starts empty, so the first accepted image always gets a
                            // folder header line; the comparison ignores case.
                            if (String.Compare(sOldFolder, sFolder, true) != 0)
                            {
                                sb.AppendFormat("Folder '{0}'", sFolder);
                                lbxResults.Items.Add(sb.ToString());
                                sb.Length = 0;
                            }

                            sb.AppendFormat("{0}: original {1}x{2}, new {3}x{4}, orientation {5} ({6})",
                                sName, rslt.OldSize.Width, rslt.OldSize.Height,
                                rslt.NewSize.Width, rslt.NewSize.Height, rslt.OldOrientation,
                                rslt.RotationUsed.Description);

                            lbxResults.Items.Add(sb.ToString());

                            sOldFolder = sFolder;
                            // The loop never yields to the message pump, so the list box is
                            // redrawn by hand after each saved image.
                            lbxResults.Refresh();
                        }

                        if (action == FormImage.EAction.Stop)
                            break;
                    }

                    // Skipped extensions never reach this line, so the bar can stop short of
                    // Maximum; it is reset to 0 after the loop.
                    progressBar1.Value++;
                }
            }
            catch (Exception ex)
            {
                // After an error, the code still runs the cleanup and reports how many images were
                // saved before it.
                MessageBox.Show(this, "Error: " + ex.Message, "Application Error",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Close is skipped once the user has closed the window, because bFormImageClosed is
            // set in its FormClosing handler.
            if (frmimg != null)
            {
                if (!bFormImageClosed)
                    frmimg.Close();

                frmimg.Dispose();
                frmimg = null;
            }

            progressBar1.Value = 0;

            {
                // sStorageFolder may still be null after an early error, but it is only shown when
                // at least one image was saved.
                string sMsg = (iCountResized == 0) ?
                    "No images resized/rotated" :
                    string.Format("{0} images resized to {1}", iCountResized, sStorageFolder);
                // This message box has no owner window, unlike the error box above.
                MessageBox.Show(sMsg);
            }
        }

        /// <summary>
        /// Shows the old and new images with a description in the review window, then returns
        /// frmimg.Action once ShowImage returns; ResizeSelectedImages uses that action to save,
        /// skip or stop.
        /// </summary>
        private FormImage.EAction ReviewImage(string sInputImageName, string sOutputImageName,
            ImageResizer.Results rslt)
        {
            // A review window the user has closed counts as Stop, which ends the batch after this
            // image.
            if (frmimg == null || bFormImageClosed)
                return FormImage.EAction.Stop;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} --> {1}, original {2}x{3}, new {4}x{5}.  Orientation was {6}, rotation applied was {7}.",
                sInputImageName, sOutputImageName,
                rslt.OldSize.Width, rslt.OldSize.Height,
                rslt.NewSize.Width, rslt.NewSize.Height,
                rslt.OldOrientation, rslt.RotationUsed.Description);

            frmimg.ShowImage(rslt.ImageOld, rslt.ImageNew, sb.ToString());

            return frmimg.Action;
        }

        /// <summary>
        /// Only records the close; the close itself is not cancelled, and the window is disposed
        /// later by ResizeSelectedImages.
        /// </summary>
        private void frmimg_FormClosing(object sender, FormClosingEventArgs e)
        {
            bFormImageClosed = true;
        }

        private void butnStart_Click(object sender, EventArgs e)
        {
            // Processing runs on the UI thread. Disabling the form blocks a second start while it
            // runs, and the Refresh below redraws the list between images.
            this.Enabled = false;
            ResizeSelectedImages();
            this.Enabled = true;

            // Re-derives the enabled and visible state of the controls, since disabling and
            // re-enabling the form does not do so.
            HandleActivation();
        }

        /// <summary>
        /// Sets the enabled and visible state of the controls from the check boxes and from
        /// ReadyToResize. It runs after every option change, selection, load and run.
        /// </summary>
        private void HandleActivation()
        {
            numericUpDown1.Enabled = ckbxResize.Checked;
            numericUpDown1.Visible = ckbxResize.Checked;

            bool bReady = ReadyToResize();
            butnStart.Enabled = bReady;
            butnOpenFolder.Enabled = bReady;

            tbxSuffix.Visible = ckbxSuffix.Checked;

            // The chained assignment makes the orientation list both visible and enabled only
            // while repair is checked.
            cbxOrient.Visible = cbxOrient.Enabled = ckbxOrient.Checked;
            lblOrient.Visible = ckbxOrient.Checked;

            // Remove All disables these two options, but their Checked values are still passed to
            // the resizer.
            ckbxTag.Enabled = !ckbxRemoveAll.Checked;
            ckbxSuppressGPS.Enabled = !ckbxRemoveAll.Checked;
        }

        /// <summary>
        /// Greater than zero only while code itself is setting tbxImagePath.Text;
        /// tbxImagePath_TextChanged reads it.
        /// </summary>
        protected int cFiddle = 0;

        private void SelectFiles()
        {
            // When a base folder already resolves, the dialog opens there.
            if (this.BaseFolderExists())
                openFileDialog1.InitialDirectory = this.GetBaseFolderPathName();

            openFileDialog1.Multiselect = true;
            openFileDialog1.Filter = "JPG files (*.jpg)|*.jpg|JPEG Files (*.jpeg)|*.jpeg|BMP Files (*.bmp)|*.bmp|GIF Files (*.gif)|*.gif";
            openFileDialog1.FilterIndex = 0;
            // Clears the name left from the last use, so the dialog shows no file name.
            openFileDialog1.FileName = null;

            DialogResult dr = openFileDialog1.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // The counter stops tbxImagePath_TextChanged from clearing asSelectedFiles, which
                // was assigned just above.
                cFiddle++;
                asSelectedFiles = openFileDialog1.FileNames;
                // The selected files' folder replaces any folder already in the box.
                this.tbxImagePath.Text = Path.GetDirectoryName(asSelectedFiles[0]);
                cFiddle--;
            }

            HandleActivation();
        }

        private void SelectFolder()
        {
            if (this.BaseFolderExists())
            {
                // Starts the browser at the current base folder so the user can confirm it or move
                // from there.
                folderBrowserDialog1.SelectedPath = this.GetBaseFolderPathName();
            }
            else
            {
                // With no usable base folder, the browser starts from the desktop.
                folderBrowserDialog1.RootFolder = Environment.SpecialFolder.DesktopDirectory;
            }

            DialogResult dr = folderBrowserDialog1.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // Same guard as in SelectFiles; asSelectedFiles is cleared on purpose here, before
                // the text changes.
                cFiddle++;
                asSelectedFiles = null;
                this.tbxImagePath.Text = folderBrowserDialog1.SelectedPath;
                cFiddle--;
            }

            HandleActivation();
        }


        /// <summary>
        /// Loads the rotation choices and selects the first one. ResizeSelectedImages uses the
        /// entry at index 1 when repair is off, so the order of ImageResizer.RotationChoices
        /// matters.
        /// </summary>
        private void LoadRotateChoices()
        {
            cbxOrient.Items.Clear();
            cbxOrient.Items.AddRange(ImageResizer.RotationChoices);
            cbxOrient.SelectedIndex = 0;
            cbxOrient.Enabled = true;
            cbxOrient.Refresh();
        }

        /// <summary>
        /// Loads the quality options and selects the first, which is the default until the user
        /// picks another.
        /// </summary>
        private void LoadQualities()
        {
            cbxQuality.Items.Clear();
            cbxQuality.Items.AddRange(ImageResizer.QualityHolder.DefaultHolders());
            cbxQuality.SelectedIndex = 0;
            cbxQuality.Enabled = true;
            cbxQuality.Refresh();
        }




        private void FormFldResize_Load(object sender, EventArgs e)
        {
            try
            {
                // These values replace the designer defaults. If loading fails, the form is
                // closed, yet HandleActivation below still runs.
                sSoftware = GetAssemblyVersion();
                // Setting these texts after the lists are loaded keeps a failure in
                // GetAssemblyVersion from leaving the defaults half applied only in the later
                // steps.
                this.tbxSuffix.Text = sDefaultSuffix;
                this.tbxFolder.Text = sDefaultFolder;
                LoadRotateChoices();
                LoadQualities();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error: " + ex.Message, "Application Error",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }

            HandleActivation();
        }
  

        private void FormFldResize_Resize(object sender, EventArgs e)
        {

        }

        private void butnClose_Click(object sender, EventArgs e)
        {
            // Ends the whole application, including any open review window.
            Application.Exit();
        }

        /// <summary>
        /// Text set by code is bracketed by cFiddle++/--, so it returns early here; only user edits
        /// drop the file selection and fall back to processing the whole folder.
        /// </summary>
        private void tbxImagePath_TextChanged(object sender, EventArgs e)
        {
            if (cFiddle > 0)
                return;
            asSelectedFiles = null;
            HandleActivation();
        }

        /// <summary>
        /// This and the other check box handlers only re-run HandleActivation; the checked values
        /// themselves are read when Start runs.
        /// </summary>
        private void ckbxResize_CheckedChanged(object sender, EventArgs e)
        {
            HandleActivation();
        }

        /// <summary>
        /// The button is enabled only when ReadyToResize holds, but the folder can vanish after
        /// that, so it is checked again here.
        /// </summary>
        private void butnOpenFolder_Click(object sender, EventArgs e)
        {
            string sPath = GetBaseFolderPathName();
            if (string.IsNullOrEmpty(sPath))
                return;
            if (!Directory.Exists(sPath))
                return;

            // The path is quoted so that folders with spaces open correctly; this opens the base
            // folder, not the output sub-folder.
            System.Diagnostics.Process.Start("Explorer.exe",
                string.Format("\"{0}\"", sPath));
        }

        private void ckbxSuffix_CheckedChanged(object sender, EventArgs e)
        {
            HandleActivation();
        }

        private void butnFolder_Click(object sender, EventArgs e)
        {
            SelectFolder();
        }

        private void butnFiles_Click(object sender, EventArgs e)
        {
            SelectFiles();
        }

        private void ckbxOrient_CheckedChanged(object sender, EventArgs e)
        {
            HandleActivation();
        }

        private void ckbxRemoveAll_CheckedChanged(object sender, EventArgs e)
        {
            HandleActivation();
        }

        private void ckbxSuppressGPS_CheckedChanged(object sender, EventArgs e)
        {
            HandleActivation();
        }

        private void FormFldResize_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }

        /// <summary>
        /// The about box is modal with this form as owner, and using disposes it once it is closed.
        /// </summary>
        private void butnHelp_Click(object sender, EventArgs e)
        {
            using (FormAbout fa = new FormAbout())
            {
                fa.ShowDialog(this);
            }
        }
    }
}
