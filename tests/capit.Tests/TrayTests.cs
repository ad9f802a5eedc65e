/*
 * Checks the tray icon, the hiding and closing keys, About, the version check and the status bar.
 * Private fields and handlers are reached by reflection through Ui.Get and Ui.Call. The window
 * manager test starts jwm and waits on timed sleeps. The version check tests point updateUri at a
 * local HttpListener that returns fixed text, or at a port with no listener.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace capit.Tests {
	/// <summary>The tray, closing and minimising, About, the version check and the status bar.</summary>
	public class TrayTests {
		[Fact]
		public void StartsInTheTrayAndTheIconOpensTheWindow() {
			// The form is built by hand rather than with Ui.Open, so no tray double-click has
			// happened yet; it stays hidden even after Visible is set to true.
			var f = Ui.Run(() => {
				var x = new frmCapIt();
				x.Visible = true;
				return x;
			});
			Assert.False(Ui.Run(() => f.Visible));
			Assert.True(Ui.Get<NotifyIcon>(f, "ctlNotify").Visible);
			Assert.False(Ui.Get<bool>(f, "showNotifyTooltip"));
			Ui.Run(() => Ui.Call(f, "ctlNotify_DoubleClick", null, EventArgs.Empty));
			Assert.True(Ui.Run(() => f.Visible));
			Ui.Close(f);
		}

		/// <summary>
		/// Under a window manager (jwm on this display for the test), each minimise goes to the tray
		/// and each tray double-click shows the window again, taking input.
		/// </summary>
		[Fact]
		public void UnderAWindowManagerMinimiseAndReopenShowTheWindowEachTime() {
			string rc = Path.Combine(Path.GetTempPath(), "capit-jwmrc");
			// The config holds a single desktop.
			File.WriteAllText(rc, "<JWM><Desktops width=\"1\" height=\"1\"/></JWM>");
			Process jwm = Process.Start("jwm", "-f " + rc);
			try {
				// The sleeps give jwm time to start and to handle each hide and show; two rounds
				// check that reopening still works a second time.
				Thread.Sleep(1000);
				var f = Ui.Open();
				for (int i = 0; i < 2; i++) {
					Thread.Sleep(1000);
					Ui.Key(f, Keys.Escape);
					Thread.Sleep(1000);
					Assert.False(Ui.Run(() => f.Visible));
					Ui.Run(() => Ui.Call(f, "ctlNotify_DoubleClick", null, EventArgs.Empty));
					Thread.Sleep(1000);
					Assert.True(Ui.Run(() => f.Visible));
				}
				Ui.Key(f, Keys.L);
				Ui.Drag(f, 50, 100, 250, 100);
				// The line at y = 100 spans x 50 to 250; finding red at its middle shows the
				// window takes input after being reopened.
				Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(140, 98, 20, 4), Color.Red, 100));
				Ui.Close(f);
			} finally {
				// jwm is killed even when an assertion fails, so the tests that follow run without
				// a window manager.
				jwm.Kill();
				jwm.WaitForExit();
			}
		}

		[Fact]
		public void EscapeDropsTheSelectionThenOnlyMinimisesAsTheCloseBoxDoesCtrlAltF4Exits() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 10, 10, 50, 50);
			Ui.Key(f, Keys.Escape);
			// The first Escape only clears the selection, and the window stays visible.
			Assert.Equal(eGraphOp.none, Ui.Panel(f).CurrentSelection.Op);
			Assert.True(Ui.Run(() => f.Visible));
			// Without a selection, Escape and the close box only minimise (with no window manager
			// here, the minimised state itself can't be read back).
			Ui.Key(f, Keys.Escape);
			Assert.False(Ui.Run(() => f.IsDisposed));
			Ui.Run(() => f.Close());
			Assert.False(Ui.Run(() => f.IsDisposed));
			// Only Ctrl+Alt+F4 disposes the form.
			Ui.Key(f, Keys.F4 | Keys.Control | Keys.Alt);
			Assert.True(Ui.Run(() => f.IsDisposed));
		}

		[Fact]
		public void AboutShowsTheNameAndTheLocalVersionText() {
			var f = Ui.Open();
			Ui.Run(() => f.htmlVersion = "version 1.2.3");
			var done = Ui.PostTool(f, "mnuAbout");
			frmAbout about = Ui.WaitForm<frmAbout>();
			var texts = Ui.Run(() => Ui.All(about).Select(c => c.Text).ToList());
			Assert.Contains("capit", texts);
			Assert.Contains("version 1.2.3", texts);
			Ui.Press(about, "OK");
			Ui.Wait(done);
			Ui.Close(f);
		}

		static int freePort() {
			// Port 0 lets the system pick a free port; the listener is stopped at once so the port
			// can be served on, or left empty as a failing address.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Serves the given text at every address, until the test ends.</summary>
		static string serve(string text) {
			int port = freePort();
			var http = new HttpListener();
			http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			http.Start();
			// A background thread answers every request with the same body and never stops the
			// listener; IsBackground keeps it from holding the test process open.
			new Thread(() => {
				while (true) {
					HttpListenerContext c = http.GetContext();
					byte[] body = Encoding.UTF8.GetBytes(text);
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return string.Format("http://127.0.0.1:{0}/", port);
		}

		static frmCapIt checking(string uri) {
			var f = Ui.Open();
			Ui.Run(() => {
				f.htmlVersion = "1.0";
				f.updateUri = uri;
			});
			return f;
		}

		[Fact]
		public void VersionCheckTellsOfANewVersion() {
			// The served "2.0" differs from the local "1.0", so the notice box must appear.
			var f = checking(serve("2.0"));
			Form box = Ui.WaitForm(x => x.Text == "New version available");
			Assert.NotNull(box);
			Ui.Press(box, "OK");
			Ui.Close(f);
		}

		[Fact]
		public void VersionCheckIsSilentForTheSameVersionOrAFailedDownload() {
			var same = checking(serve("1.0"));
			// Nothing listens on this fresh port, so the download fails.
			var down = checking(string.Format("http://127.0.0.1:{0}/", freePort()));
			// This waits 9 seconds for either window to show the notice; null means neither did.
			Assert.Null(Ui.WaitForm(x => x.Text == "New version available", 9000));
			Ui.Close(same);
			Ui.Close(down);
		}

		[Fact]
		public void StatusBarShowsImageSizeAndPointerInImagePixels() {
			var f = Ui.Open(200, 100);
			Ui.Tool(f, "mnuZoomIn");
			DrawingPanel p = Ui.Panel(f);
			Ui.Run(() => {
				Cursor.Position = p.PointToScreen(new Point(50, 25));
				Application.DoEvents();
				// The cursor position and the event carry the same point. After the zoom in, (50,
				// 25) on the panel is reported as [40, 20], which is a scale of 1.25.
				Ui.Call(typeof(Control), p, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 25, 0));
			});
			Assert.Equal("200x100px", Ui.Get<ToolStripStatusLabel>(f, "ctlBitmapSize").Text);
			Assert.Equal("[40, 20]px", Ui.Get<ToolStripStatusLabel>(f, "ctlBitmapPosition").Text);
			Ui.Close(f);
		}
	}
}
