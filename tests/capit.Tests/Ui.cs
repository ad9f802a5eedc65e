using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace capit.Tests {
	/// <summary>
	/// Runs the program's forms on one UI thread with a message loop, as Program.Main does, and
	/// drives them from the test thread.
	/// </summary>
	public static class Ui {
		static readonly object gate = new object();
		static Control started;
		static Control ctx {
			get {
				lock (gate)
					return started ?? (started = Start());
			}
		}

		static Control Start() {
			Control c = null;
			var ready = new ManualResetEventSlim();
			var t = new Thread(() => {
				c = new Control();
				c.CreateControl();
				ready.Set();
				Application.Run();
			});
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground = true;
			t.Start();
			ready.Wait();
			return c;
		}

		public static T Run<T>(Func<T> f) {
			T result = default(T);
			Exception error = null;
			ctx.Invoke((Action)(() => { try { result = f(); } catch (Exception e) { error = e; } }));
			if (error != null)
				throw new Exception("on the UI thread", error);
			return result;
		}

		public static void Run(Action a) {
			Run(() => { a(); return 0; });
		}

		/// <summary>Starts an action that opens a modal dialog; wait on the returned event.</summary>
		public static ManualResetEventSlim Post(Action a) {
			var done = new ManualResetEventSlim();
			ctx.BeginInvoke((Action)(() => { try { a(); } finally { done.Set(); } }));
			return done;
		}

		public static void Wait(ManualResetEventSlim done) {
			Assert(done.Wait(20000), "the command did not end");
		}

		/// <summary>Waits for an open form that fits, on any thread of the program.</summary>
		public static Form WaitForm(Func<Form, bool> fits, int ms = 15000) {
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms) {
				Form f = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && fits(x)));
				if (f != null)
					return f;
				Thread.Sleep(50);
			}
			return null;
		}

		public static T WaitForm<T>() where T : Form {
			return (T)WaitForm(f => f is T);
		}

		/// <summary>Clicks the button with this text on a dialog (a message box, a common dialog).</summary>
		public static void Press(Form dialog, string text) {
			Run(() => {
				Button b = All(dialog).OfType<Button>().First(x => x.Text.Replace("&", "") == text);
				b.PerformClick();
			});
		}

		public static System.Collections.Generic.IEnumerable<Control> All(Control c) {
			foreach (Control child in c.Controls) {
				yield return child;
				foreach (Control d in All(child))
					yield return d;
			}
		}

		public static System.Collections.Generic.IEnumerable<GridItem> Items(GridItem g) {
			foreach (GridItem child in g.GridItems) {
				yield return child;
				foreach (GridItem d in Items(child))
					yield return d;
			}
		}

		public static void Assert(bool ok, string what) {
			if (!ok)
				throw new Xunit.Sdk.XunitException(what);
		}

		/// <summary>
		/// Starts the main window as Program.Main does (it goes to the tray), then opens it as a
		/// double-click on the tray icon does, with a white canvas of the given size.
		/// </summary>
		public static frmCapIt Open(int width = 300, int height = 200) {
			return Run(() => {
				var f = new frmCapIt();
				f.Visible = true;
				Call(f, "ctlNotify_DoubleClick", null, EventArgs.Empty);
				var bmp = new Bitmap(width, height);
				using (Graphics g = Graphics.FromImage(bmp))
					g.Clear(Color.White);
				DrawingPanel p = Panel(f);
				p.BackgroundImage = bmp;
				p.Size = bmp.Size;
				return f;
			});
		}

		public static void Close(frmCapIt f) {
			Run(() => { if (!f.IsDisposed) f.Command_Close(); });
		}

		public static DrawingPanel Panel(frmCapIt f) {
			return Get<DrawingPanel>(f, "ctlPanelDraw");
		}

		/// <summary>A key pressed with no modifier held, through the form's key handler.</summary>
		public static void Key(frmCapIt f, Keys key) {
			Run(() => Call(typeof(Control), f, "OnKeyDown", new KeyEventArgs(key)));
		}

		/// <summary>A toolbar button, through its toolbar's ItemClicked.</summary>
		public static void Tool(frmCapIt f, string button) {
			Run(() => {
				ToolStripItem item = Get<ToolStripItem>(f, button);
				Call(typeof(ToolStrip), item.Owner, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
			});
		}

		public static ManualResetEventSlim PostTool(frmCapIt f, string button) {
			ToolStripItem item = Get<ToolStripItem>(f, button);
			return Post(() => Call(typeof(ToolStrip), item.Owner, "OnItemClicked", new ToolStripItemClickedEventArgs(item)));
		}

		public static void Menu(frmCapIt f, string item) {
			Run(() => Get<ToolStripItem>(f, item).PerformClick());
		}

		static void mouse(frmCapIt f, string what, Point p) {
			Call(typeof(Control), Panel(f), what, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		/// <summary>A drag on the canvas, in canvas coordinates; a click when both points are one.</summary>
		public static void Drag(frmCapIt f, int x1, int y1, int x2, int y2) {
			Wait(PostDrag(f, x1, y1, x2, y2));
		}

		public static ManualResetEventSlim PostDrag(frmCapIt f, int x1, int y1, int x2, int y2) {
			Run(() => {
				mouse(f, "OnMouseDown", new Point(x1, y1));
				mouse(f, "OnMouseMove", new Point((x1 + x2) / 2, (y1 + y2) / 2));
				mouse(f, "OnMouseMove", new Point(x2, y2));
			});
			return Post(() => mouse(f, "OnMouseUp", new Point(x2, y2)));
		}

		/// <summary>The flattened drawing, as exported.</summary>
		public static Bitmap Export(frmCapIt f) {
			return Run(() => Panel(f).DrawToBitmap());
		}

		/// <summary>What the canvas shows on the screen now, after pending paints.</summary>
		public static Bitmap Screen(frmCapIt f) {
			return Run(() => {
				for (int i = 0; i < 3; i++) {
					Application.DoEvents();
					Thread.Sleep(30);
				}
				DrawingPanel p = Panel(f);
				var bmp = new Bitmap(p.Width, p.Height);
				using (Graphics g = Graphics.FromImage(bmp))
					g.CopyFromScreen(p.PointToScreen(Point.Empty), Point.Empty, p.Size);
				return bmp;
			});
		}

		public static bool Near(Color c, Color want, int tolerance = 60) {
			return Math.Abs(c.R - want.R) + Math.Abs(c.G - want.G) + Math.Abs(c.B - want.B) <= tolerance;
		}

		/// <summary>True when some pixel of the area is near the colour.</summary>
		public static bool Has(Bitmap b, Rectangle area, Color want, int tolerance = 60) {
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (Near(b.GetPixel(x, y), want, tolerance))
						return true;
			return false;
		}

		public static T Get<T>(object o, string name) {
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args) {
			MethodInfo m = o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.First(x => x.Name == name && x.GetParameters().Length == args.Length);
			return m.Invoke(o, args);
		}

		public static object Call(Type t, object o, string name, params object[] args) {
			return t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}
	}
}
