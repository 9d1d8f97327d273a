/*
 * Main application window: a File menu with Exit, a Help menu with About, a status bar, and a
 * StandardModeUserControl that fills the rest. Both constructors give the user control the form's
 * status label and show the ready text. When a controller is present, it is shared with the
 * control. Exit asks for confirmation only while that controller reports an upload in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelriVia.Properties;


namespace SelriVia
{
    public partial class StandardWindow : System.Windows.Forms.Form
    {
        #region Properties

        /// <summary>
        /// Controller shared with standardModeUserControl1; it is null after the parameterless
        /// constructor unless DesignMode was true, which ExitMenu_Click allows for.
        /// </summary>
        private ApexController ApexControllerInstance { get; set; }

        #endregion Properties

        #region Constructors

        public StandardWindow()
            : base()
        {
            this.InitializeComponent();

            // Only in this case does the window create its own controller; otherwise the user
            // control is left without one.
            if (this.DesignMode == true)
            {
                this.ApexControllerInstance = new ApexController();
                this.standardModeUserControl1.ApexControllerInstance = this.ApexControllerInstance;
            }

            this.standardModeUserControl1.StatusStrip = this.toolStripStatusLabel1;
            this.toolStripStatusLabel1.Text = Resources.ReadyStatusText;
        }

        public StandardWindow(ApexController controller)
            : base()
        {
            // Stored before InitializeComponent, but handed to the user control only after it,
            // because standardModeUserControl1 is created inside InitializeComponent and is still
            // null here.
            this.ApexControllerInstance = controller;

            this.InitializeComponent();
            this.standardModeUserControl1.ApexControllerInstance = this.ApexControllerInstance;

            this.standardModeUserControl1.StatusStrip = this.toolStripStatusLabel1;
            this.toolStripStatusLabel1.Text = Resources.ReadyStatusText;
        }

        #endregion Constructors

        #region Event Handlers

        private void ExitMenu_Click(object sender, EventArgs e)
        {
            // A null controller or an idle upload closes at once; during an upload, answering No
            // leaves the window open.
            if (this.ApexControllerInstance != null && this.ApexControllerInstance.UploadInProgress == true)
            {
                if (MessageForm.Show(Resources.CloseConfirmation, Resources.CloseConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return;
                }
            }

            this.Close();
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The using block disposes the About form once the modal ShowDialog returns.
            using (About about = new About())
            {
                about.ShowDialog();
            }
        }


        #endregion Event Handlers

        #region Member Functions

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, when disposing is true, and
            // never from the finalizer path.
            if (disposing == true && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardWindow));
            this.MainMenu1 = new System.Windows.Forms.MenuStrip();
            this.FileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.ExitMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.HelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.standardModeUserControl1 = new global::SelriVia.StandardModeUserControl();
            this.MainMenu1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu1
            // 
            this.MainMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileMenu,
            this.HelpToolStripMenuItem});
            resources.ApplyResources(this.MainMenu1, "MainMenu1");
            this.MainMenu1.Name = "MainMenu1";
            // 
            // FileMenu
            // 
            this.FileMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.FileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ExitMenu});
            this.FileMenu.Name = "FileMenu";
            resources.ApplyResources(this.FileMenu, "FileMenu");
            // 
            // ExitMenu
            // 
            this.ExitMenu.Name = "ExitMenu";
            resources.ApplyResources(this.ExitMenu, "ExitMenu");
            this.ExitMenu.Click += new System.EventHandler(this.ExitMenu_Click);
            // 
            // HelpToolStripMenuItem
            // 
            this.HelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AboutToolStripMenuItem});
            this.HelpToolStripMenuItem.Name = "HelpToolStripMenuItem";
            resources.ApplyResources(this.HelpToolStripMenuItem, "HelpToolStripMenuItem");
            // 
            // AboutToolStripMenuItem
            // 
            this.AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            resources.ApplyResources(this.AboutToolStripMenuItem, "AboutToolStripMenuItem");
            this.AboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // standardModeUserControl1
            // 
            resources.ApplyResources(this.standardModeUserControl1, "standardModeUserControl1");
            this.standardModeUserControl1.Name = "standardModeUserControl1";
            // 
            // StandardWindow
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.standardModeUserControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.MainMenu1);
            this.Name = "StandardWindow";
            this.MainMenu1.ResumeLayout(false);
            this.MainMenu1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Member Functions

        #region Fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip MainMenu1;
        private System.Windows.Forms.ToolStripMenuItem FileMenu;
        private System.Windows.Forms.ToolStripMenuItem ExitMenu;
        private System.Windows.Forms.ToolStripMenuItem HelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private StandardModeUserControl standardModeUserControl1;

        #endregion Fields
    }
}
