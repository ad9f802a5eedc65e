/*
 * A resizable tool window, centred on its parent, whose grid edits the object in SelectedObject
 * directly.
 */
using System;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// Dialog with a property grid on one shape.
	/// </summary>
	public class frmProperties : Form {
		private PropertyGrid ctlGrid;

		public object SelectedObject {
			get { return ctlGrid.SelectedObject; }
			set { ctlGrid.SelectedObject = value; }
		}

		public frmProperties() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.ctlGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			this.ctlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlGrid.Name = "ctlGrid";
			this.ClientSize = new System.Drawing.Size(300, 400);
			this.Controls.Add(this.ctlGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "frmProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.ResumeLayout(false);
		}
	}
}
