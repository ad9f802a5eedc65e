/*
 * Drives the real capture paths. A window of known colours is put on screen, xdotool moves the
 * real pointer once the capture overlay is up, and the captured canvas is then checked pixel by
 * pixel. Print Screen is fed straight into the keyboard hook's procedure, and the copy-data
 * message is delivered by calling WndProc on the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Utilities;
using Xunit;

namespace capit.Tests {
	/// <summary>Screen, region and window capture, the hotkeys, and files sent by WM_COPYDATA.</summary>
	public class CaptureTests {
		/// <summary>A window at the top left of the screen, red left of x = 200 and blue right of it.</summary>
		static Form colours() {
			// The window is 400 by 300 at the screen origin, blue, with a red panel 200 wide on
			// its left. Screen x 0 to 199 is therefore red and 200 to 399 blue. The loop pumps
			// events for about 200 ms so the window is painted before any capture.
			return Ui.Run(() => {
				var w = new Form() { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 400, 300), BackColor = Color.Blue, TopMost = true };
				w.Controls.Add(new Panel() { Bounds = new Rectangle(0, 0, 200, 300), BackColor = Color.Red });
				w.Show();
				for (int i = 0; i < 10; i++) {
					Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				return w;
			});
		}

		/// <summary>Real pointer and keys through xdotool, after the capture has started.</summary>
		static Process xdotool(string steps) {
			// bash first sleeps 1.5 s, so the steps run only after the capture overlay has taken
			// the screen. Process.Start returns at once, and the caller goes on to start the
			// capture.
			return Process.Start("bash", "-c \"sleep 1.5; " + steps + "\"");
		}

		static Process drag(int x1, int y1, int x2, int y2) {
			// The pointer passes through the midpoint before the end point, so the overlay sees
			// movement during the drag: from 100,100 to 300,250 the midpoint is 200,175. Format
			// slots 2 and 3 hold the end point, and 4 and 5 the midpoint.
			return xdotool(string.Format("xdotool mousemove {0} {1}; sleep 0.3; xdotool mousedown 1; sleep 0.3; xdotool mousemove {4} {5}; sleep 0.3; xdotool mousemove {2} {3}; sleep 0.3; xdotool mouseup 1", x1, y1, x2, y2, (x1 + x2) / 2, (y1 + y2) / 2));
		}

		/// <summary>Print Screen as the global hook reports it, with modifiers held before.</summary>
		static System.Threading.ManualResetEventSlim printScreen(frmCapIt f, params Keys[] held) {
			// Each held key and then Print Screen reach hookProc with the same message code, with
			// no key-up between them, so the modifiers count as held when Print Screen arrives.
			var gkh = Ui.Get<globalKeyboardHook>(f, "gkh");
			return Ui.Post(() => {
				foreach (Keys k in held) {
					var down = new globalKeyboardHook.keyboardHookStruct() { vkCode = (int)k };
					gkh.hookProc(0, 0x100, ref down);
				}
				var key = new globalKeyboardHook.keyboardHookStruct() { vkCode = (int)Keys.Snapshot };
				gkh.hookProc(0, 0x100, ref key);
			});
		}

		static Size screenSize() {
			return Ui.Run(() => Screen.PrimaryScreen.Bounds.Size);
		}

		[Fact]
		public void PrintScreenDragPutsExactlyThatPartOfTheScreenOnTheCanvas() {
			// The rectangle drawn here must be gone once the new image is captured.
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 10, 50, 50);
			Form w = colours();
			// The drag covers screen x 100 to 300 and y 100 to 250. The canvas must then be 200 by
			// 150: image x 0 to 99 comes from the red half (screen 100 to 199) and x 100 to 199
			// from the blue half.
			drag(100, 100, 300, 250);
			Ui.Wait(printScreen(f));
			Bitmap b = Ui.Run(() => (Bitmap)Ui.Panel(f).BackgroundImage.Clone());
			Assert.Equal(new Size(200, 150), b.Size);
			Assert.True(Ui.Near(b.GetPixel(0, 0), Color.Red, 0));
			Assert.True(Ui.Near(b.GetPixel(99, 149), Color.Red, 0));
			Assert.True(Ui.Near(b.GetPixel(100, 0), Color.Blue, 0));
			Assert.True(Ui.Near(b.GetPixel(199, 149), Color.Blue, 0));
			// A capture drops the shapes drawn on the old image and shows the main window again.
			Assert.Empty(Ui.Panel(f).operatorList);
			Assert.True(Ui.Run(() => f.Visible));
			Ui.Run(() => w.Close());
			Ui.Close(f);
		}

		[Fact]
		public void ClickWithoutDragOrEscapeKeepsTheOldImage() {
			var f = Ui.Open();
			Image before = Ui.Panel(f).BackgroundImage;
			// A press and release with no movement gives an empty area. That must leave the very
			// same image object on the panel, and so must Escape next.
			xdotool("xdotool mousemove 120 120; sleep 0.3; xdotool mousedown 1; sleep 0.3; xdotool mouseup 1");
			Ui.Wait(printScreen(f));
			Assert.Same(before, Ui.Panel(f).BackgroundImage);
			xdotool("xdotool keydown Escape; sleep 0.3; xdotool keyup Escape");
			Ui.Wait(printScreen(f));
			Assert.Same(before, Ui.Panel(f).BackgroundImage);
			Ui.Close(f);
		}

		[Fact]
		public void CaptureScreenTakesTheWholeScreen() {
			Form w = colours();
			var f = Ui.Open();
			// Hiding the main window keeps it out of the grab. The colours window sits at the
			// origin, so screen 100,100 is red and 300,100 blue in the image.
			Ui.Run(() => f.Hide());
			Ui.Tool(f, "mnuCapture");
			Bitmap b = Ui.Run(() => (Bitmap)Ui.Panel(f).BackgroundImage.Clone());
			Assert.Equal(screenSize(), b.Size);
			Assert.True(Ui.Near(b.GetPixel(100, 100), Color.Red, 0));
			Assert.True(Ui.Near(b.GetPixel(300, 100), Color.Blue, 0));
			Ui.Run(() => w.Close());
			Ui.Close(f);
		}

		[Fact]
		public void HotkeysPickFullScreenWithCtrlAndWindowWithCtrlShift() {
			var f = Ui.Open();
			// With Left Control held, Print Screen grabs the whole screen and skips the region
			// overlay.
			Ui.Wait(printScreen(f, Keys.LControlKey));
			Assert.Equal(screenSize(), Ui.Panel(f).BackgroundImage.Size);
			Image before = Ui.Panel(f).BackgroundImage;
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 10, 50, 50);
			xdotool("xdotool mousemove 150 150; sleep 0.3; xdotool mousedown 1; sleep 0.3; xdotool mouseup 1");
			// With key code 160 held, Print Screen takes the window clicked at 150,150. The image
			// object stays, but the shapes are still cleared.
			Ui.Wait(printScreen(f, (Keys)160));
			// The window branch: GDI is a plain stand-in, so the image stays and the shapes go.
			Assert.Same(before, Ui.Panel(f).BackgroundImage);
			Assert.Empty(Ui.Panel(f).operatorList);
			Ui.Close(f);
		}

		[Fact]
		public void CaptureWindowRunsTheWindowBranchAndShowsTheWindow() {
			var f = Ui.Open();
			Image before = Ui.Panel(f).BackgroundImage;
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 10, 50, 50);
			xdotool("xdotool mousemove 150 150; sleep 0.3; xdotool mousedown 1; sleep 0.3; xdotool mouseup 1");
			// The mnuWindow command runs while xdotool clicks at 150,150. As with the hotkey, the
			// image object stays, the shapes are cleared and the main window shows.
			Ui.Wait(Ui.PostTool(f, "mnuWindow"));
			Assert.Same(before, Ui.Panel(f).BackgroundImage);
			Assert.Empty(Ui.Panel(f).operatorList);
			Assert.True(Ui.Run(() => f.Visible));
			Ui.Close(f);
		}

		[Fact]
		public void CopyDataMessageLoadsAnExistingFileAndShowsTheWindow() {
			// A 64 by 48 PNG is written to the temp folder, so the message names a file that
			// exists.
			string png = Path.Combine(Path.GetTempPath(), "capit-copydata.png");
			new Bitmap(64, 48).Save(png);
			var f = Ui.Open();
			Ui.Run(() => f.Hide());
			Ui.Run(() => {
				IntPtr text = Marshal.StringToHGlobalUni(png);
				// cbData counts UTF-16 bytes including the terminator, so a 30-character path
				// gives 62.
				var cds = new Win32.CopyDataStruct() { cbData = (png.Length + 1) * 2, lpData = text };
				IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
				Marshal.StructureToPtr(cds, data, false);
				// lParam points to the marshalled struct, whose lpData holds the address of the
				// path text.
				var args = new object[] { Message.Create(f.Handle, 0x004A, IntPtr.Zero, data) };
				Ui.Call(typeof(frmCapIt), f, "WndProc", args);
			});
			// Loading the named file replaces the canvas with its 64 by 48 image and brings the
			// hidden window back.
			Assert.Equal(new Size(64, 48), Ui.Panel(f).BackgroundImage.Size);
			Assert.True(Ui.Run(() => f.Visible));
			Ui.Close(f);
		}
	}
}
