/*
 * The text box itself holds all three values, because OpFont and OpColor read and set its Font and
 * ForeColor. The text therefore shows in the chosen style while it is typed. Font... and Color...
 * open their dialogs preset to the current value and change it only on OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// Text dialog of a text box shape: the text, its font and its colour. The text box shows
	/// the chosen font and colour.
	/// </summary>
	public class frmPropText : Form {
		private TextBox txtText;
		private Button btnFont;
		private Button btnColor;
		private Button btnOK;
		private Button btnCancel;
		private FontDialog frmFontDialog;
		private ColorDialog frmColorDialog;

		public string OpText {
			get { return txtText.Text; }
			set { txtText.Text = value; }
		}

		public Font OpFont {
			get { return txtText.Font; }
			set { txtText.Font = value; }
		}

		public Color OpColor {
			get { return txtText.ForeColor; }
			set { txtText.ForeColor = value; }
		}

		public frmPropText() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.txtText = new System.Windows.Forms.TextBox();
			this.btnFont = new System.Windows.Forms.Button();
			this.btnColor = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.frmFontDialog = new System.Windows.Forms.FontDialog();
			this.frmColorDialog = new System.Windows.Forms.ColorDialog();
			this.SuspendLayout();
			// 
			// txtText
			// 
			this.txtText.AcceptsReturn = true;
			this.txtText.Location = new System.Drawing.Point(8, 8);
			this.txtText.Multiline = true;
			this.txtText.Name = "txtText";
			this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtText.Size = new System.Drawing.Size(304, 120);
			this.txtText.TabIndex = 0;
			// 
			// btnFont
			// 
			this.btnFont.Location = new System.Drawing.Point(8, 136);
			this.btnFont.Name = "btnFont";
			this.btnFont.Size = new System.Drawing.Size(70, 23);
			this.btnFont.TabIndex = 1;
			this.btnFont.Text = "Font...";
			this.btnFont.Click += new System.EventHandler(this.btnFont_Click);
			// 
			// btnColor
			// 
			this.btnColor.Location = new System.Drawing.Point(84, 136);
			this.btnColor.Name = "btnColor";
			this.btnColor.Size = new System.Drawing.Size(70, 23);
			this.btnColor.TabIndex = 2;
			this.btnColor.Text = "Color...";
			this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(166, 136);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(70, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(242, 136);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(70, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// frmPropText
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 167);
			this.Controls.Add(this.txtText);
			this.Controls.Add(this.btnFont);
			this.Controls.Add(this.btnColor);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmPropText";
			this.ShowInTaskbar = false;
			this.Text = "Text";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// If the font dialog is cancelled, the text box keeps its font.
		/// </summary>
		private void btnFont_Click(object sender, EventArgs e) {
			frmFontDialog.Font = OpFont;
			if (frmFontDialog.ShowDialog() == DialogResult.OK) {
				OpFont = frmFontDialog.Font;
			}
		}

		private void btnColor_Click(object sender, EventArgs e) {
			frmColorDialog.Color = OpColor;
			if (frmColorDialog.ShowDialog() == DialogResult.OK) {
				OpColor = frmColorDialog.Color;
			}
		}
	}
}
