using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace capit {
	/// <summary>
	/// Capture overlay: a borderless, topmost, full-screen window showing the screen as it was,
	/// over which the user drags the area (or clicks the window) to capture.
	/// </summary>
	public class frmCapture : Form {
		public enum eCaptureMode {
			region,
			window
		}

		public event EventHandler CaptureDone;
		public Point ptStart { get; set; }
		public Point ptEnd { get; set; }

		public frmCapture() {
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Cursor = Cursors.Cross;
		}

		/// <summary>
		/// Tracks one drag on the desktop; Escape hides the overlay without raising CaptureDone.
		/// </summary>
		public void ShowCapture(eCaptureMode mode) {
			// Lets the main window leave the screen before the screen is taken.
			Application.DoEvents();
			Rectangle bounds = new Rectangle(0, 0, WinAPI.GetSystemMetrics(WinAPI.SystemMetric.SM_CXSCREEN), WinAPI.GetSystemMetrics(WinAPI.SystemMetric.SM_CYSCREEN));
			Bitmap screen = new Bitmap(bounds.Width, bounds.Height);
			using (Graphics g = Graphics.FromImage(screen)) {
				g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
			}
			this.BackgroundImage = screen;
			this.Bounds = bounds;
			Show();
			Refresh();

			RectTracker tracker = new RectTracker();
			bool done = tracker.TrackRubberBand(null, Cursor.Position, true, drawBand);

			Hide();
			this.BackgroundImage = null;
			screen.Dispose();
			// The overlay must be gone from the screen, and the windows under it repainted,
			// before the capture is taken.
			for (int i = 0; i < 5; i++) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			if (!done) {
				return;
			}
			ptStart = tracker.Rect.Location;
			ptEnd = tracker.Rect.Location + tracker.Rect.Size;
			if (CaptureDone != null) {
				CaptureDone(this, EventArgs.Empty);
			}
		}

		private void drawBand(Point From, Point To, RectTracker.DrawMode mode) {
			Rectangle rect = cE.Rectangle(PointToClient(From), PointToClient(To));
			using (Graphics g = CreateGraphics()) {
				if (mode == RectTracker.DrawMode.clear) {
					rect.Inflate(1, 1);
					g.DrawImage(BackgroundImage, rect, rect, GraphicsUnit.Pixel);
				} else if (mode == RectTracker.DrawMode.draw) {
					g.DrawRectangle(Pens.Red, rect);
				}
			}
		}
	}
}
