using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace capit {
	/// <summary>
	/// Helpers shared by the shapes, DrawingPanel and frmCapIt: geometry, message boxes, zip
	/// entries and the free-version watermark.
	/// </summary>
	public static class cE {
		/// <summary>
		/// The licence. There is no key, so the free-version watermark is always drawn.
		/// </summary>
		public static class cLic {
			public static bool valid { get { return false; } }
		}

		public static Font g_sf = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold, GraphicsUnit.Point);
		public static Brush g_sb = new SolidBrush(Color.FromArgb(160, Color.Gray));

		/// <summary>
		/// The rectangle spanning both points, with a non-negative size.
		/// </summary>
		public static Rectangle Rectangle(Point a, Point b) {
			return Normalize(a.X, a.Y, b.X - a.X, b.Y - a.Y);
		}

		public static Rectangle Normalize(int x, int y, int w, int h) {
			if (w < 0) {
				x += w;
				w = -w;
			}
			if (h < 0) {
				y += h;
				h = -h;
			}
			return new Rectangle(x, y, w, h);
		}

		public static bool IsNear(Point a, Point b, int dx, int dy) {
			return Math.Abs(a.X - b.X) <= dx && Math.Abs(a.Y - b.Y) <= dy;
		}

		public static Point OffsetNewPt(Point p, int dx, int dy) {
			return new Point(p.X + dx, p.Y + dy);
		}

		public static Point Diff(Point a, Point b) {
			return new Point(a.X - b.X, a.Y - b.Y);
		}

		public static Point Multiply(Point p, float f) {
			return new Point((int)(p.X * f), (int)(p.Y * f));
		}

		public static Rectangle Multiply(Rectangle r, float f) {
			return new Rectangle((int)(r.X * f), (int)(r.Y * f), (int)Math.Ceiling(r.Width * f), (int)Math.Ceiling(r.Height * f));
		}

		public static Rectangle Union(Rectangle a, Rectangle b) {
			return System.Drawing.Rectangle.Union(a, b);
		}

		public static Point LeftTop(Rectangle r) {
			return r.Location;
		}

		/// <summary>
		/// Strings have the form "shown text@KEY"; only the part before the '@' is shown.
		/// </summary>
		private static string shown(string s) {
			int at = s.IndexOf('@');
			return at < 0 ? s : s.Substring(0, at);
		}

		public static void Error(string text, string caption) {
			MessageBox.Show(shown(text), shown(caption), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void Info(string text, string caption) {
			MessageBox.Show(shown(text), shown(caption), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool Question(string text, string caption) {
			return MessageBox.Show(shown(text), shown(caption), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Adds the file at the archive root under its bare file name.
		/// </summary>
		public static void AddFile(ZipOutputStream zipStream, string path) {
			zipStream.PutNextEntry(new ZipEntry(Path.GetFileName(path)) { DateTime = File.GetLastWriteTime(path) });
			using (FileStream fs = File.OpenRead(path)) {
				fs.CopyTo(zipStream);
			}
			zipStream.CloseEntry();
		}
	}
}
