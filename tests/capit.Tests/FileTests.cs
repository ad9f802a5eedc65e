/*
 * Drives the main window through its keys, toolbar and canvas mouse handlers, then checks the
 * files it writes and reads, the clipboard and the watermark. Commands that open a modal dialog
 * are started with PostTool, which returns an event. fileDialog then finds the dialog by its
 * title, fills it in and presses its button, and Ui.Wait blocks until the command returns. The
 * drawing is compared before and after a .cap round trip as a list of describe strings. Pixels are
 * checked in flat exports and in screen captures, with colour tolerances.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace capit.Tests {
	/// <summary>New image, open, save, the clipboard and the watermark in exports.</summary>
	public class FileTests {
		/// <summary>
		/// Every test file goes in one shared folder under the system temp path; CreateDirectory
		/// does nothing when the folder already exists.
		/// </summary>
		static string temp(string name) {
			string dir = Path.Combine(Path.GetTempPath(), "capit-tests");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		/// <summary>Types the path into the open or save dialog and presses its button.</summary>
		static void fileDialog(string title, string path, string button) {
			Form dlg = Ui.WaitForm(x => x.Text == title);
			// The file name box is taken to be the combo box that is empty or ends in ".cap";
			// First throws when there is none, and Run rethrows that on the test thread.
			Ui.Run(() => Ui.All(dlg).OfType<ComboBox>().First(c => c.Text == "" || c.Text.EndsWith(".cap")).Text = path);
			Ui.Press(dlg, button);
		}

		static void open(frmCapIt f, string path) {
			// PostTool is used rather than Tool because the Open dialog is modal and would block
			// Run's Invoke until it closed.
			var done = Ui.PostTool(f, "mnuLoad");
			fileDialog("Open", path, "Open");
			Ui.Wait(done);
		}

		static void save(frmCapIt f, string path) {
			// Deleting first means the file checked afterwards is the one this save wrote, and the
			// dialog finds no existing file at that path.
			File.Delete(path);
			var done = Ui.PostTool(f, "mnuSave");
			fileDialog("Save As", path, "Save");
			Ui.Wait(done);
		}

		/// <summary>A line, a text, a rectangle, a circle, a blurred and a grey area.</summary>
		static void drawEveryShape(frmCapIt f) {
			Ui.Key(f, Keys.L);
			Ui.Drag(f, 10, 10, 100, 60);
			Ui.Key(f, Keys.T);
			// The text tool opens frmPropText when the mouse is released, so the drag is posted,
			// the dialog is filled and confirmed, and only then is the drag waited on.
			var done = Ui.PostDrag(f, 120, 10, 200, 40);
			var dlg = Ui.WaitForm<frmPropText>();
			Ui.Run(() => dlg.OpText = "Note");
			Ui.Press(dlg, "OK");
			Ui.Wait(done);
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 80, 60, 120);
			Ui.Tool(f, "mnuCircle");
			Ui.Drag(f, 80, 80, 130, 120);
			Ui.Tool(f, "mnuShading");
			Ui.Drag(f, 150, 80, 190, 120);
			Ui.Tool(f, "mnuBW");
			Ui.Drag(f, 210, 80, 250, 120);
		}

		static string describe(GraphOp o) {
			var e = o as GraphOpEffect;
			// Gives one string per operator, with its type name, op, points, text, pen ARGB and
			// width, plus the effect for a GraphOpEffect (empty otherwise), so equal lists mean
			// all these fields match.
			return string.Join(" ", o.GetType().Name, o.Op, o.StartPoint, o.EndPoint, o.Text, o.Pen.color.ToArgb(), o.Pen.width, e == null ? "" : e.Effect.ToString());
		}

		[Fact]
		public void SaveWritesACapThatReopensTheSameAndAFlatPng() {
			var f = Ui.Open();
			// A single blue pixel away from every shape shows whether the background image itself
			// travels in the .cap.
			Ui.Run(() => ((Bitmap)Ui.Panel(f).BackgroundImage).SetPixel(5, 150, Color.Blue));
			drawEveryShape(f);
			var before = Ui.Panel(f).operatorList.Select(describe).ToList();
			string cap = temp("drawing.cap");
			save(f, cap);
			// Names are sorted, so the entry order inside the zip does not matter, but the entry
			// count must be exactly two.
			using (var zip = new ZipFile(cap))
				Assert.Equal(new[] { "drawing.xml", "drawing_001.png" }, zip.Cast<ZipEntry>().Select(z => z.Name).OrderBy(n => n));
			Assert.False(File.Exists(temp("drawing.xml")));
			Assert.False(Ui.Run(() => f.FileDirty));

			// The second window starts at 50x50, so GetPixel(5, 150) only succeeds if opening the
			// .cap replaced its canvas with the saved 300x200 one.
			var g = Ui.Open(50, 50);
			open(g, cap);
			Assert.Equal(before, Ui.Panel(g).operatorList.Select(describe));
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)Ui.Panel(g).BackgroundImage).GetPixel(5, 150).ToArgb());

			string png = temp("drawing.png");
			save(f, png);
			using (var flat = new Bitmap(png)) {
				Assert.Equal(new Size(300, 200), flat.Size);
				// The line from (10,10) to (100,60) passes near (30,21), which lies inside this
				// area.
				Assert.True(Ui.Has(flat, new Rectangle(20, 15, 20, 15), Color.Red, 150));
				// The free-version watermark is in every export.
				Assert.True(Ui.Has(flat, new Rectangle(0, 0, 300, 30), Color.FromArgb(175, 175, 175), 9));
			}
			Ui.Close(g);
			Ui.Close(f);
		}

		/// <summary>The watermark's grey over a background colour.</summary>
		static Color mark(Color under) {
			// This is a weighted average of grey 128 and the colour under it, with weights 160 and
			// 95 out of 255; over white it gives (20480 + 24225) / 255 = 175, the grey the export
			// and canvas tests look for.
			Func<int, int> blend = c => (160 * 128 + 95 * c) / 255;
			return Color.FromArgb(blend(under.R), blend(under.G), blend(under.B));
		}

		/// <summary>True when the canvas on the screen shows the colour and the watermark over it.</summary>
		static bool showsWithWatermark(frmCapIt f, Color colour) {
			Bitmap b = Ui.Screen(f);
			// Checks the centre pixel and the 30-pixel bands at the top and the bottom of a
			// 300x200 canvas.
			return Ui.Near(b.GetPixel(150, 100), colour) && Ui.Has(b, new Rectangle(0, 0, 300, 30), mark(colour), 20)
				&& Ui.Has(b, new Rectangle(0, 170, 300, 30), mark(colour), 20);
		}

		[Fact]
		public void OpenTakesAPictureAsBackgroundAndReportsABadFile() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 10, 50, 50);
			// A 24-bit PNG and a JPEG show their pixels and the watermark.
			var picture = new Bitmap(300, 200, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(picture))
				g.Clear(Color.SkyBlue);
			foreach (string name in new[] { "picture.png", "picture.jpg" }) {
				string file = temp(name);
				// The extension picks the format, so one loop covers both the PNG and the JPEG
				// loader.
				picture.Save(file, name.EndsWith("png") ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
				open(f, file);
				Assert.Equal(new Size(300, 200), Ui.Panel(f).BackgroundImage.Size);
				// Opening a picture drops the rectangle drawn before it.
				Assert.Empty(Ui.Panel(f).operatorList);
				Assert.True(showsWithWatermark(f, Color.SkyBlue));
			}

			string bad = temp("bad.png");
			// A text file with a .png name must raise the Error box; the command's event is only
			// set after that box is dismissed.
			File.WriteAllText(bad, "not a picture");
			var done = Ui.PostTool(f, "mnuLoad");
			fileDialog("Open", bad, "Open");
			Ui.Press(Ui.WaitForm(x => x.Text == "Error"), "OK");
			Ui.Wait(done);
			Ui.Close(f);
		}

		[Fact]
		public void ACapWhoseEntriesClimbOutOfTheFolderWritesNothingOutsideIt() {
			string cap = temp("climb.cap");
			// This is the path that the entry "../climb.xml" points to from the capit-tests
			// folder; it is deleted first so a leftover file cannot fail the test.
			string outside = Path.Combine(Path.GetTempPath(), "climb.xml");
			File.Delete(outside);
			using (var zip = new ZipOutputStream(File.Create(cap))) {
				zip.PutNextEntry(new ZipEntry("../climb.xml"));
				zip.Write(new byte[] { 60, 97, 47, 62 }, 0, 4);
				zip.CloseEntry();
			}
			var f = Ui.Open();
			var done = Ui.PostTool(f, "mnuLoad");
			fileDialog("Open", cap, "Open");
			Ui.Press(Ui.WaitForm(x => x.Text == "Error"), "OK");
			Ui.Wait(done);
			Assert.False(File.Exists(outside));
			Ui.Close(f);
		}

		[Fact]
		public void NewAsksToSaveUnsavedWorkThenGivesAWhiteCanvasOfTheEnteredSize() {
			var f = Ui.Open();
			Ui.Key(f, Keys.L);
			Ui.Drag(f, 10, 10, 50, 50);
			var done = Ui.PostTool(f, "mnuNew");
			frmNew dlg = Ui.WaitForm<frmNew>();
			Ui.Run(() => {
				var sizes = Ui.All(dlg).OfType<NumericUpDown>().ToList();
				// The New dialog starts at 100 by 100 before the test changes both values.
				Assert.Equal(new[] { 100m, 100m }, sizes.Select(n => n.Value));
				sizes[0].Value = 300;
				sizes[1].Value = 200;
			});
			Ui.Press(dlg, "OK");
			// The unsaved line makes a Save File prompt appear after OK; answering No discards it.
			Ui.Press(Ui.WaitForm(x => x.Text == "Save File"), "No");
			Ui.Wait(done);
			DrawingPanel p = Ui.Panel(f);
			Assert.Equal(new Size(300, 200), p.BackgroundImage.Size);
			Assert.Equal(Color.White.ToArgb(), ((Bitmap)p.BackgroundImage).GetPixel(150, 100).ToArgb());
			Assert.Empty(p.operatorList);
			Assert.True(showsWithWatermark(f, Color.White));
			// The line drawn before, selected then, is gone from the screen too.
			Assert.False(Ui.Has(Ui.Screen(f), new Rectangle(10, 10, 41, 41), Color.Red, 100));
			Ui.Key(f, Keys.L);
			Ui.Drag(f, 20, 60, 280, 60);
			// The horizontal line at y = 60 spans x 20 to 280, so this area covers its middle.
			Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(140, 58, 20, 4), Color.Red, 100));
			// Saved as a .cap, it reopens and shows.
			string cap = temp("new.cap");
			save(f, cap);
			var g = Ui.Open(50, 50);
			open(g, cap);
			Assert.True(showsWithWatermark(g, Color.White));
			Ui.Close(g);
			Ui.Close(f);
		}

		[Fact]
		public void CopyPutsTheDrawingOnTheClipboard() {
			var f = Ui.Open();
			Ui.Run(() => Clipboard.Clear());
			Ui.Tool(f, "mnuCopyToClip");
			// xclip lists the clipboard's target names; the test passes when PIXMAP is among them.
			var xclip = Process.Start(new ProcessStartInfo("xclip", "-selection clipboard -t TARGETS -o") { RedirectStandardOutput = true, UseShellExecute = false });
			string targets = xclip.StandardOutput.ReadToEnd();
			Assert.Contains("PIXMAP", targets);
			Ui.Close(f);
		}

		[Fact]
		public void WatermarkIsOnTheCanvas() {
			var f = Ui.Open();
			Bitmap b = Ui.Screen(f);
			Color mark = Color.FromArgb(175, 175, 175);
			Assert.True(Ui.Has(b, new Rectangle(0, 0, 300, 30), mark, 9));
			Assert.True(Ui.Has(b, new Rectangle(0, 170, 300, 30), mark, 9));
			// The middle band, from y 60 to 140, must not contain the watermark grey.
			Assert.False(Ui.Has(b, new Rectangle(0, 60, 300, 80), mark, 9));
			Ui.Close(f);
		}
	}
}
