/*
 * Shows the assembly's name in bold above the read-only text the caller puts in Description. The
 * one OK button serves as both accept and cancel.
 */
using System;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// Shows the program's name and the local version text.
	/// </summary>
	public class frmAbout : Form {
		private Label lblName;
		private TextBox txtDescription;
		private Button btnOK;

		public string Description {
			get { return txtDescription.Text; }
			set { txtDescription.Text = value; }
		}

		public frmAbout() {
			InitializeComponent();
			lblName.Text = typeof(frmAbout).Assembly.GetName().Name;
		}

		private void InitializeComponent() {
			this.lblName = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblName.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(8, 8);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(304, 24);
			this.txtDescription.Location = new System.Drawing.Point(8, 40);
			this.txtDescription.Multiline = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtDescription.Size = new System.Drawing.Size(304, 100);
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(242, 148);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(70, 23);
			this.btnOK.Text = "OK";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(320, 179);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
