/*
 * Runs frmCapIt as the application's main form, on the STA thread that Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace capit {
	static class Program {
		[STAThread]
		static void Main() {
			Application.Run(new frmCapIt());
		}
	}
}
