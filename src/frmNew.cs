/*
 * frmNew edits an imageProp in place. The constructor copies the size into the spin boxes, and
 * only the OK click writes the values back, so Cancel leaves the imageProp unchanged.
 */
using System;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// Size of a new image, edited by frmNew.
	/// </summary>
	public class imageProp {
		public decimal Width { get; set; }
		public decimal Height { get; set; }
	}

	/// <summary>
	/// Asks for the size of a new image; OK writes it back into the imageProp it was given.
	/// </summary>
	public class frmNew : Form {
		private imageProp prop;
		private Label lblWidth;
		private Label lblHeight;
		private NumericUpDown numWidth;
		private NumericUpDown numHeight;
		private Button btnOK;
		private Button btnCancel;

		public frmNew(imageProp ip) {
			InitializeComponent();
			prop = ip;
			// The boxes accept 1 to 10000, so an incoming size outside that range makes setting
			// Value throw.
			numWidth.Value = ip.Width;
			numHeight.Value = ip.Height;
		}

		private void InitializeComponent() {
			this.lblWidth = new System.Windows.Forms.Label();
			this.lblHeight = new System.Windows.Forms.Label();
			this.numWidth = new System.Windows.Forms.NumericUpDown();
			this.numHeight = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblWidth.Location = new System.Drawing.Point(8, 10);
			this.lblWidth.Name = "lblWidth";
			this.lblWidth.Size = new System.Drawing.Size(60, 20);
			this.lblWidth.Text = "Width:";
			this.lblHeight.Location = new System.Drawing.Point(8, 38);
			this.lblHeight.Name = "lblHeight";
			this.lblHeight.Size = new System.Drawing.Size(60, 20);
			this.lblHeight.Text = "Height:";
			this.numWidth.Location = new System.Drawing.Point(72, 8);
			this.numWidth.Maximum = new decimal(10000);
			this.numWidth.Minimum = new decimal(1);
			this.numWidth.Name = "numWidth";
			this.numWidth.Size = new System.Drawing.Size(80, 20);
			this.numWidth.TabIndex = 0;
			this.numHeight.Location = new System.Drawing.Point(72, 36);
			this.numHeight.Maximum = new decimal(10000);
			this.numHeight.Minimum = new decimal(1);
			this.numHeight.Name = "numHeight";
			this.numHeight.Size = new System.Drawing.Size(80, 20);
			this.numHeight.TabIndex = 1;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(8, 68);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(70, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(84, 68);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(70, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(162, 99);
			this.Controls.Add(this.lblWidth);
			this.Controls.Add(this.lblHeight);
			this.Controls.Add(this.numWidth);
			this.Controls.Add(this.numHeight);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New image";
			this.ResumeLayout(false);
		}

		private void btnOK_Click(object sender, EventArgs e) {
			prop.Width = numWidth.Value;
			prop.Height = numHeight.Value;
		}
	}
}
