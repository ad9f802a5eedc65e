/*
 * Wraps a PropertyGrid that fills the control, with its help pane and toolbar hidden. Each edit
 * made in the grid is forwarded as OnValueChanged with the grid's own event arguments, so the
 * owner can repaint whatever object it set as SelectedObject.
 */
using System;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// The property panel: shows the selected shape's properties for editing and tells when one
	/// has changed.
	/// </summary>
	public class ctlOpProperties : UserControl {
		private PropertyGrid ctlGrid;

		public event EventHandler OnValueChanged;

		public DrawingPanel DrawPanel { get; set; }

		public object SelectedObject {
			get { return ctlGrid.SelectedObject; }
			set { ctlGrid.SelectedObject = value; }
		}

		public ctlOpProperties() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.ctlGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			this.ctlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlGrid.HelpVisible = false;
			this.ctlGrid.ToolbarVisible = false;
			this.ctlGrid.Name = "ctlGrid";
			this.ctlGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.ctlGrid_PropertyValueChanged);
			this.Controls.Add(this.ctlGrid);
			this.Name = "ctlOpProperties";
			this.ResumeLayout(false);
		}

		private void ctlGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			if (OnValueChanged != null) {
				OnValueChanged(this, e);
			}
		}
	}
}
