using System;
using System.Windows.Forms;
using System.Security.Policy;
using System.Security.Principal;
using Microsoft.Win32;

using System.Reflection;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// OBDELIXWizUI.
	/// </summary>
	internal class OBDELIXWizUI : System.Windows.Forms.Form {
		private Panel panel1;
		private Button btnBack;
		private Button btnCancel;
		private Button btnNext;
		private Panel panel2;
		private PictureBox pictureBox1;
		private Panel panel3;
		public RadioButton VB;
		public RadioButton CSharp;
		public RadioButton CPP;
		public RadioButton JSharp;
		private Label lbWelcome;
		public Label LbNote;
		public RadioButton Chrome;
		private GroupBox groupBox2;
		private Splitter splitter1;
		private Splitter splitter2;
		private int pageNumber;
		private string vsVersion = string.Empty;
		private ADXNewProjectType projectType = ADXNewProjectType.IECommand;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public OBDELIXWizUI(string vsVersion)
		{
			InitializeComponent();
			this.vsVersion = vsVersion;
		}

		public OBDELIXWizUI() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OBDELIXWizUI));
			this.panel1 = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.Chk2000 = new System.Windows.Forms.CheckBox();
			this.ChkUAC = new System.Windows.Forms.CheckBox();
			this.ChkUser = new System.Windows.Forms.CheckBox();
			this.ChkSetup = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.Chrome = new System.Windows.Forms.RadioButton();
			this.JSharp = new System.Windows.Forms.RadioButton();
			this.CPP = new System.Windows.Forms.RadioButton();
			this.VB = new System.Windows.Forms.RadioButton();
			this.CSharp = new System.Windows.Forms.RadioButton();
			this.LbNote = new System.Windows.Forms.Label();
			this.lbWelcome = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.splitter2);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnNext);
			this.panel1.Controls.Add(this.btnBack);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 380);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(538, 70);
			this.panel1.TabIndex = 0;
			// 
			// splitter2
			// 
			this.splitter2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Enabled = false;
			this.splitter2.Location = new System.Drawing.Point(0, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(538, 2);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// btnCancel
			// 
			this.btnCancel.AutoSize = true;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(448, 24);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// btnNext
			// 
			this.btnNext.AutoSize = true;
			this.btnNext.Location = new System.Drawing.Point(336, 24);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 1;
			this.btnNext.Text = "&Finish >";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnBack
			// 
			this.btnBack.AutoSize = true;
			this.btnBack.Location = new System.Drawing.Point(256, 24);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.TabIndex = 0;
			this.btnBack.Text = "< &Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Controls.Add(this.splitter1);
			this.panel2.Controls.Add(this.pictureBox1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(538, 380);
			this.panel2.TabIndex = 1;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.Window;
			this.panel3.Controls.Add(this.Chk2000);
			this.panel3.Controls.Add(this.ChkUAC);
			this.panel3.Controls.Add(this.ChkUser);
			this.panel3.Controls.Add(this.ChkSetup);
			this.panel3.Controls.Add(this.groupBox2);
			this.panel3.Controls.Add(this.LbNote);
			this.panel3.Controls.Add(this.lbWelcome);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(162, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(376, 380);
			this.panel3.TabIndex = 1;
			// 
			// Chk2000
			// 
			this.Chk2000.AutoSize = true;
			this.Chk2000.Location = new System.Drawing.Point(40, 329);
			this.Chk2000.Name = "Chk2000";
			this.Chk2000.Size = new System.Drawing.Size(202, 17);
			this.Chk2000.TabIndex = 12;
			this.Chk2000.Text = "Use IE6 Compatible Interop Assembly";
			// 
			// ChkUAC
			// 
			this.ChkUAC.AutoSize = true;
			this.ChkUAC.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ChkUAC.Location = new System.Drawing.Point(279, 168);
			this.ChkUAC.Name = "ChkUAC";
			this.ChkUAC.Size = new System.Drawing.Size(183, 17);
			this.ChkUAC.TabIndex = 9;
			this.ChkUAC.Text = "Enable UAC for the setup in Vista";
			this.ChkUAC.Visible = false;
			// 
			// ChkUser
			// 
			this.ChkUser.AutoSize = true;
			this.ChkUser.Checked = true;
			this.ChkUser.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ChkUser.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ChkUser.Location = new System.Drawing.Point(279, 138);
			this.ChkUser.Name = "ChkUser";
			this.ChkUser.Size = new System.Drawing.Size(218, 17);
			this.ChkUser.TabIndex = 8;
			this.ChkUser.Text = "Configure the setup for the standard user";
			this.ChkUser.Visible = false;
			this.ChkUser.CheckedChanged += new System.EventHandler(this.ChkUser_CheckedChanged);
			// 
			// ChkSetup
			// 
			this.ChkSetup.AutoSize = true;
			this.ChkSetup.Checked = true;
			this.ChkSetup.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ChkSetup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ChkSetup.Location = new System.Drawing.Point(40, 305);
			this.ChkSetup.Name = "ChkSetup";
			this.ChkSetup.Size = new System.Drawing.Size(142, 17);
			this.ChkSetup.TabIndex = 4;
			this.ChkSetup.Text = "Create the Setup Project";
			this.ChkSetup.CheckedChanged += new System.EventHandler(this.ChkSetup_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.AutoSize = true;
			this.groupBox2.Controls.Add(this.Chrome);
			this.groupBox2.Controls.Add(this.JSharp);
			this.groupBox2.Controls.Add(this.CPP);
			this.groupBox2.Controls.Add(this.VB);
			this.groupBox2.Controls.Add(this.CSharp);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.groupBox2.Location = new System.Drawing.Point(16, 112);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(233, 159);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = " Project Types :";
			// 
			// Chrome
			// 
			this.Chrome.AutoSize = true;
			this.Chrome.Enabled = false;
			this.Chrome.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Chrome.Location = new System.Drawing.Point(24, 120);
			this.Chrome.Name = "Chrome";
			this.Chrome.Size = new System.Drawing.Size(119, 17);
			this.Chrome.TabIndex = 4;
			this.Chrome.Text = "Delphi Prism Project";
			// 
			// JSharp
			// 
			this.JSharp.AutoSize = true;
			this.JSharp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.JSharp.Location = new System.Drawing.Point(24, 96);
			this.JSharp.Name = "JSharp";
			this.JSharp.Size = new System.Drawing.Size(104, 17);
			this.JSharp.TabIndex = 3;
			this.JSharp.Text = "Visual J# Project";
			// 
			// CPP
			// 
			this.CPP.AutoSize = true;
			this.CPP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.CPP.Location = new System.Drawing.Point(24, 72);
			this.CPP.Name = "CPP";
			this.CPP.Size = new System.Drawing.Size(111, 17);
			this.CPP.TabIndex = 2;
			this.CPP.Text = "Visual C++ Project";
			// 
			// VB
			// 
			this.VB.AutoSize = true;
			this.VB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.VB.Location = new System.Drawing.Point(24, 48);
			this.VB.Name = "VB";
			this.VB.Size = new System.Drawing.Size(118, 17);
			this.VB.TabIndex = 1;
			this.VB.Text = "Visual Basic Project";
			// 
			// CSharp
			// 
			this.CSharp.AutoSize = true;
			this.CSharp.Checked = true;
			this.CSharp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.CSharp.Location = new System.Drawing.Point(24, 24);
			this.CSharp.Name = "CSharp";
			this.CSharp.Size = new System.Drawing.Size(106, 17);
			this.CSharp.TabIndex = 0;
			this.CSharp.TabStop = true;
			this.CSharp.Text = "Visual C# Project";
			// 
			// LbNote
			// 
			this.LbNote.AutoSize = true;
			this.LbNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.LbNote.Location = new System.Drawing.Point(8, 72);
			this.LbNote.Name = "LbNote";
			this.LbNote.Size = new System.Drawing.Size(307, 13);
			this.LbNote.TabIndex = 6;
			this.LbNote.Text = "This will create an add-on project for Microsoft Internet Explorer.";
			// 
			// lbWelcome
			// 
			this.lbWelcome.Dock = System.Windows.Forms.DockStyle.Top;
			this.lbWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lbWelcome.Location = new System.Drawing.Point(0, 0);
			this.lbWelcome.Name = "lbWelcome";
			this.lbWelcome.Size = new System.Drawing.Size(376, 64);
			this.lbWelcome.TabIndex = 0;
			this.lbWelcome.Text = "Welcome to the ObroVik 2009 for Microsoft Internet Explorer Wizard";
			this.lbWelcome.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter1.Enabled = false;
			this.splitter1.Location = new System.Drawing.Point(160, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(2, 380);
			this.splitter1.TabIndex = 3;
			this.splitter1.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(160, 380);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// OBDELIXWizUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(538, 450);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OBDELIXWizUI";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ObroVik 2009 for Microsoft Internet Explorer Wizard: New IE Add-on";
			this.Load += new System.EventHandler(this.OBDELIXWizUI_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void OBDELIXWizUI_Load(object sender, System.EventArgs e) {
			pageNumber = 1;
			btnNext.Select();
		}

		private void btnBack_Click(object sender, System.EventArgs e) {
			pageNumber--;
			if (pageNumber == 1) {
				btnNext.Text = "&Next >";
				btnNext.Enabled = true;
			}
			else {
				this.DialogResult = DialogResult.Retry;
				this.Close();
			}
		}

		private void btnNext_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		[System.ComponentModel.Browsable(false)]
		public string VSVersion {
			get { return vsVersion; }
			set { vsVersion = value; }
		}

		public ADXNewProjectType ProjectType {
			get { return projectType; }
			set { projectType = value; }
		}

		public CheckBox ChkSetup;
		public CheckBox Chk2000;
		public CheckBox ChkUser;
		public CheckBox ChkUAC;

		private void ChkSetup_CheckedChanged(object sender, System.EventArgs e) {
			ChkUser.Enabled = ChkSetup.Checked;
			if (ChkUser.Enabled)
				ChkUAC.Enabled = ChkUser.Checked;
			else
				ChkUAC.Enabled = false;
		}

		private void ChkUser_CheckedChanged(object sender, System.EventArgs e) {
			ChkUAC.Enabled = ChkUser.Checked;
		}

	}
}
