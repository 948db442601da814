/*
 * A small fixed dialog, centred and without a control box or taskbar button, shows a label above a
 * bar whose Maximum of 2 gives two steps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Shown while a project is being registered or unregistered; the package moves the bar once
	/// the build begins and once it is done.
	/// </summary>
	internal class ProgressForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label ProgressLabel;
		public System.Windows.Forms.ProgressBar Progress;

		public ProgressForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ProgressLabel = new System.Windows.Forms.Label();
			this.Progress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// ProgressLabel
			// 
			this.ProgressLabel.Location = new System.Drawing.Point(12, 12);
			this.ProgressLabel.Name = "ProgressLabel";
			this.ProgressLabel.Size = new System.Drawing.Size(360, 20);
			// 
			// Progress
			// 
			this.Progress.Location = new System.Drawing.Point(12, 40);
			this.Progress.Maximum = 2;
			this.Progress.Name = "Progress";
			this.Progress.Size = new System.Drawing.Size(360, 20);
			// 
			// ProgressForm
			// 
			this.ClientSize = new System.Drawing.Size(384, 72);
			this.Controls.Add(this.Progress);
			this.Controls.Add(this.ProgressLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ObroVik";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
