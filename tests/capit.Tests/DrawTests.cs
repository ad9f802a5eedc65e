/*
 * Exercises each drawing tool through the main form's keys, menus and mouse handlers. Each test
 * then checks pixels of the exported image or the on-screen canvas, and the fields of the shapes
 * in operatorList. Coordinates are canvas pixels at zoom 1 unless a test zooms. red is the default
 * foreground colour as plain ARGB values. selectionGrey is the fill the canvas shows while a box
 * or a selection is dragged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace capit.Tests {
	/// <summary>The drawing tools, the selection and the shape properties.</summary>
	public class DrawTests {
		static readonly Color red = Color.FromArgb(255, 0, 0);
		static readonly Color selectionGrey = Color.FromArgb(227, 227, 227);

		[Fact]
		public void LineHasArrowHeadsAndShadowAsTheMenusSay() {
			var f = Ui.Open();
			// Arrow heads at both ends and a bottom shadow are chosen before anything is drawn, so
			// the new line takes them from the current pen.
			Ui.Key(f, Keys.L);
			Ui.Menu(f, "mnuArrowBoth");
			Ui.Menu(f, "bottomToolStripMenuItem");
			// While it is dragged, the line shows.
			Ui.Run(() => {
				// Down and move go straight to the panel's handlers, so the half-finished drag can
				// be checked before any mouse-up.
				Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 100, 0));
				Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 250, 100, 0));
			});
			Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(140, 99, 20, 3), red, 100));
			Ui.Run(() => Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 250, 100, 0)));
			// With the tool still chosen, no idle arrow head in the corner, on screen or exported.
			Assert.False(Ui.Has(Ui.Screen(f), new Rectangle(0, 0, 12, 12), red, 200));
			Bitmap b = Ui.Export(f);
			Assert.False(Ui.Has(b, new Rectangle(0, 0, 12, 12), red, 200));
			// The exported middle of the line, at 150,100, is the pen's red.
			Assert.True(Ui.Near(b.GetPixel(150, 100), red));
			// Arms of both heads, and the grey shadow 2 x width below.
			Assert.True(Ui.Has(b, new Rectangle(52, 94, 6, 4), red, 200));
			Assert.True(Ui.Has(b, new Rectangle(242, 94, 6, 4), red, 200));
			Assert.True(Ui.Has(b, new Rectangle(140, 103, 20, 3), Color.FromArgb(230, 230, 230), 30));

			// Choosing bottom a second time turns the bottom shadow off. The second line, at y
			// 150, therefore has neither heads nor shade.
			Ui.Menu(f, "mnuArrowNone");
			Ui.Menu(f, "bottomToolStripMenuItem");
			Ui.Drag(f, 50, 150, 250, 150);
			b = Ui.Export(f);
			Assert.False(Ui.Has(b, new Rectangle(240, 142, 8, 6), red, 200));
			Assert.False(Ui.Has(b, new Rectangle(140, 153, 20, 4), Color.FromArgb(230, 230, 230), 30));
			Ui.Close(f);
		}

		[Fact]
		public void TextDialogOkPutsTheTextInFontAndColourAndCancelLeavesItEmpty() {
			var f = Ui.Open();
			Ui.Key(f, Keys.T);
			// The mouse-up opens the modal text dialog, and the drag cannot finish while that
			// dialog is open. So done is waited on only after OK has been pressed.
			var done = Ui.PostDrag(f, 20, 20, 200, 80);
			var dlg = Ui.WaitForm<frmPropText>();
			Ui.Run(() => {
				dlg.OpText = "Hello";
				dlg.OpFont = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold);
				dlg.OpColor = Color.Blue;
			});
			Ui.Press(dlg, "OK");
			Ui.Wait(done);
			Ui.Key(f, Keys.T);
			// Dragged up and to the left, the box shows while it is dragged.
			Ui.Run(() => {
				Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 180, 0));
				Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 20, 120, 0));
			});
			// 100,150 is the middle of the box from 20,120 to 200,180. The normalised rectangle
			// shows the selection grey while it is dragged upwards and to the left.
			Assert.True(Ui.Near(Ui.Screen(f).GetPixel(100, 150), selectionGrey, 15));
			done = Ui.Post(() => Ui.Call(typeof(Control), Ui.Panel(f), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, 120, 0)));
			dlg = Ui.WaitForm<frmPropText>();
			Ui.Run(() => dlg.OpText = "Gone");
			// Cancel still adds the shape, with empty text, as the list check below shows.
			Ui.Press(dlg, "Cancel");
			Ui.Wait(done);

			var ops = Ui.Panel(f).operatorList.Cast<GraphOpText>().ToList();
			Assert.Equal(new[] { "Hello", "" }, ops.Select(o => o.Text));
			// The first box keeps the 20-point font chosen in the dialog.
			Assert.Equal(20, ops[0].Pen.Font.Size);
			// The pen's font is built once, not again on each read.
			Assert.Same(Ui.Panel(f).CurrentPen.Font, Ui.Panel(f).CurrentPen.Font);
			Bitmap b = Ui.Export(f);
			// The blue text lands inside the first box, 180 by 40 at 20,20. The cancelled box at
			// 20,120 shows none.
			Assert.True(Ui.Has(b, new Rectangle(20, 20, 180, 40), Color.Blue, 30));
			Assert.False(Ui.Has(b, new Rectangle(20, 120, 180, 40), Color.Blue, 150));
			Ui.Close(f);
		}

		[Fact]
		public void RectanglesAndCircleFollowTheDragWhicheverWay() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			// Dragged from bottom right to top left, the outline still spans 20 to 140 by 20 to
			// 90. At y 55 both side edges are red and the middle, 80,55, stays white.
			Ui.Drag(f, 140, 90, 20, 20);
			// Command_RectangleFill switches to the filled rectangle. The background colour set
			// next fills the second rectangle, whose middle is 220,55.
			Ui.Run(() => Ui.Call(f, "invokeHandler", "Command_RectangleFill"));
			Ui.Run(() => Ui.Panel(f).CurrentPen.backgroundColor = Color.Lime);
			Ui.Drag(f, 160, 20, 280, 90);
			Ui.Tool(f, "mnuCircle");
			// The circle's box is 20 to 120 by 110 to 190. Its leftmost edge is near 20,150, and
			// the corner point 25,115 lies outside the circle.
			Ui.Drag(f, 120, 190, 20, 110);
			Bitmap b = Ui.Export(f);
			Assert.True(Ui.Near(b.GetPixel(20, 55), red, 150));
			Assert.True(Ui.Near(b.GetPixel(140, 55), red, 150));
			Assert.True(Ui.Near(b.GetPixel(80, 55), Color.White, 0));
			Assert.True(Ui.Near(b.GetPixel(220, 55), Color.Lime, 0));
			Assert.True(Ui.Has(b, new Rectangle(19, 148, 3, 5), red, 150));
			Assert.True(Ui.Near(b.GetPixel(25, 115), Color.White, 0));
			// Of the three shapes, only the filled rectangle reports Filled.
			Assert.Equal(new[] { false, true, false }, Ui.Panel(f).operatorList.Select(o => o.Filled));
			Ui.Close(f);
		}

		[Fact]
		public void ShadeBlursAndBlackAndWhiteGreysOnlyTheArea() {
			var f = Ui.Open();
			// Black fills 0 to 149 by 0 to 99, and red fills 200 to 279 by 120 to 179. The shaded
			// area therefore straddles the black edge at x 150, and the grey area sits wholly
			// inside the red.
			Ui.Run(() => {
				using (Graphics g = Graphics.FromImage(Ui.Panel(f).BackgroundImage)) {
					g.FillRectangle(Brushes.Black, 0, 0, 150, 100);
					g.FillRectangle(Brushes.Red, 200, 120, 80, 60);
				}
			});
			Ui.Tool(f, "mnuShading");
			Ui.Drag(f, 110, 20, 190, 80);
			Ui.Tool(f, "mnuBW");
			Ui.Drag(f, 210, 130, 270, 170);
			foreach (Bitmap b in new[] { Ui.Export(f), Ui.Screen(f) }) {
				// 150,50 is the first white column inside the shaded area. The blur mixes it with
				// the black to its left, so its red channel must lie between 30 and 225.
				Color edge = b.GetPixel(150, 50);
				Assert.InRange(edge.R, 30, 225);
				// 100,50 lies left of the shaded area, which starts at x 110. 149,90 and 150,90
				// lie below the area, so they keep pure black and pure white.
				Assert.True(Ui.Near(b.GetPixel(100, 50), Color.Black, 0));
				Assert.True(Ui.Near(b.GetPixel(149, 90), Color.Black, 0));
				Assert.True(Ui.Near(b.GetPixel(150, 90), Color.White, 0));
				Color grey = b.GetPixel(240, 150);
				// Inside the black and white area all three channels are equal.
				Assert.True(grey.R == grey.G && grey.G == grey.B, grey.ToString());
				// 205,125 lies above and to the left of the grey area, so it stays red.
				Assert.True(Ui.Near(b.GetPixel(205, 125), Color.Red, 0));
				// Right of and below the grey area the red stays.
				Assert.True(Ui.Near(b.GetPixel(275, 150), Color.Red, 0));
				Assert.True(Ui.Near(b.GetPixel(240, 174), Color.Red, 0));
			}
			Ui.Close(f);
		}

		[Fact]
		public void CropCutsTheImageToTheSelectedAreaAndShiftsTheShapes() {
			var f = Ui.Open();
			// A blue pixel at 50,40 marks where the crop's top-left corner will fall.
			Ui.Run(() => ((Bitmap)Ui.Panel(f).BackgroundImage).SetPixel(50, 40, Color.Blue));
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 60, 50, 100, 90);
			Ui.Key(f, Keys.S);
			// The selection is dragged backwards from 150,120 to 50,40 and normalised. The crop is
			// therefore 100 by 80, and the blue pixel ends up at 0,0.
			Ui.Drag(f, 150, 120, 50, 40);
			Assert.True(Ui.Near(Ui.Screen(f).GetPixel(130, 100), selectionGrey, 15));
			Ui.Key(f, Keys.C);
			DrawingPanel p = Ui.Panel(f);
			Assert.Equal(new Size(100, 80), p.BackgroundImage.Size);
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)p.BackgroundImage).GetPixel(0, 0).ToArgb());
			// With the crop, the rectangle from 60,50 to 100,90 moves by -50,-40.
			Assert.Equal(new Point(10, 10), p.operatorList[0].StartPoint);
			Assert.Equal(new Point(50, 50), p.operatorList[0].EndPoint);
			Ui.Close(f);
		}

		[Fact]
		public void CropWithoutAnAreaKeepsTheImage() {
			var f = Ui.Open();
			Image before = Ui.Panel(f).BackgroundImage;
			// Cropping before any selection, and again after a zero-width selection from 50,40 to
			// 50,120, leaves the same image object.
			Ui.Key(f, Keys.C);
			Ui.Key(f, Keys.S);
			Ui.Drag(f, 50, 40, 50, 120);
			Ui.Key(f, Keys.C);
			Assert.Same(before, Ui.Panel(f).BackgroundImage);
			Ui.Close(f);
		}

		[Fact]
		public void PointerSelectsCyclesStackedShapesAndResizesByAHandle() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 20, 20, 120, 120);
			Ui.Drag(f, 40, 40, 140, 140);
			DrawingPanel p = Ui.Panel(f);
			GraphOp first = p.operatorList[0], second = p.operatorList[1];
			Ui.Key(f, Keys.P);
			// A click with no movement at 80,80 lies inside both rectangles. This first click
			// picks the first shape in the list and draws its handles, one of them around its
			// corner at 20,20.
			Ui.Drag(f, 80, 80, 80, 80);
			Assert.True(first.Selected && !second.Selected);
			Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(14, 14, 4, 4), Color.LightGreen, 10));
			// Clicking the same spot again passes the selection to the next shape under the
			// pointer.
			Ui.Drag(f, 80, 80, 80, 80);
			Assert.True(second.Selected && !first.Selected);
			// A press on the selected shape's end handle at 140,140 drags only that corner, so
			// StartPoint stays at 40,40.
			Ui.Drag(f, 140, 140, 180, 170);
			Assert.Equal(new Point(180, 170), second.EndPoint);
			Assert.Equal(new Point(40, 40), second.StartPoint);
			Ui.Close(f);
		}

		[Fact]
		public void PointerSelectsTheShapeUnderEachClickAtOnceAndALineOnlyAlongItsLength() {
			var f = Ui.Open();
			Ui.Key(f, Keys.L);
			// In drawing order the shapes get indexes 0 to 4: flat line, vertical line, sloped
			// line from 150,20 to 200,70, rectangle from 190,130 to 280,190, and circle.
			Ui.Drag(f, 20, 150, 100, 150);
			Ui.Drag(f, 250, 20, 250, 120);
			Ui.Drag(f, 150, 20, 200, 70);
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 190, 130, 280, 190);
			Ui.Tool(f, "mnuCircle");
			Ui.Drag(f, 20, 20, 80, 80);
			DrawingPanel p = Ui.Panel(f);
			Ui.Key(f, Keys.P);
			// 100 px past the flat line's end lies the rectangle; then the circle, the vertical
			// line's middle and the sloped line's middle, each at the first click.
			var clicks = new[] { new Point(200, 150), new Point(50, 50), new Point(250, 70), new Point(175, 45) };
			var shapes = new[] { 3, 4, 1, 2 };
			for (int i = 0; i < clicks.Length; i++) {
				Ui.Drag(f, clicks[i].X, clicks[i].Y, clicks[i].X, clicks[i].Y);
				// After each click exactly one shape is selected, the expected one. 175,45 lies on
				// the sloped line because both coordinates are 25 past its start.
				Assert.Equal(new[] { shapes[i] }, Enumerable.Range(0, 5).Where(n => p.operatorList[n].Selected));
			}
			// With nothing selected, a double-click selects the shape under the pointer.
			Ui.Key(f, Keys.L);
			Ui.Key(f, Keys.P);
			Ui.Run(() => {
				// OnDoubleClick gets EventArgs.Empty, which carries no coordinates, so the real
				// pointer is first placed over 50,50 on the panel.
				Cursor.Position = p.PointToScreen(new Point(50, 50));
				Ui.Call(typeof(Control), p, "OnDoubleClick", EventArgs.Empty);
			});
			Assert.Equal(new[] { 4 }, Enumerable.Range(0, 5).Where(n => p.operatorList[n].Selected));
			Ui.Close(f);
		}

		[Fact]
		public void MoveShiftsTheShapeUnderThePressSelectedOrNot() {
			var f = Ui.Open();
			Ui.Key(f, Keys.L);
			Ui.Drag(f, 50, 50, 150, 100);
			Ui.Drag(f, 50, 150, 150, 150);
			DrawingPanel p = Ui.Panel(f);
			GraphOp sloped = p.operatorList[0], flat = p.operatorList[1];
			Ui.Key(f, Keys.M);
			// The flat line is selected (just drawn); the sloped one is moved.
			Ui.Drag(f, 100, 75, 140, 105);
			Assert.Equal(new Point(90, 80), sloped.StartPoint);
			Assert.Equal(new Point(190, 130), sloped.EndPoint);
			Assert.Equal(new Point(50, 150), flat.StartPoint);
			// The press at 100,150 lies on the flat line, and a drag by 10,10 shifts both of its
			// ends.
			Ui.Drag(f, 100, 150, 110, 160);
			Assert.Equal(new Point(60, 160), flat.StartPoint);
			Assert.Equal(new Point(160, 160), flat.EndPoint);
			Ui.Close(f);
		}

		[Fact]
		public void DeleteRemovesTheSelectedShapeElseAsksAndClearsAll() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 20, 20, 60, 60);
			Ui.Drag(f, 80, 80, 120, 120);
			DrawingPanel p = Ui.Panel(f);
			GraphOp first = p.operatorList[0];
			// The second rectangle, just drawn, is the selected one, so Delete removes only it.
			Ui.Key(f, Keys.Delete);
			Assert.Equal(new[] { first }, p.operatorList);
			// With nothing selected, Delete first asks. The key-down cannot finish while the modal
			// Question box is open, so Yes is pressed before waiting.
			var done = Ui.Post(() => Ui.Call(typeof(Control), f, "OnKeyDown", new KeyEventArgs(Keys.Delete)));
			Ui.Press(Ui.WaitForm(x => x.Text == "Question"), "Yes");
			Ui.Wait(done);
			Assert.Empty(p.operatorList);
			Ui.Close(f);
		}

		[Fact]
		public void UndoRemovesTheLastShape() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 20, 20, 60, 60);
			Ui.Drag(f, 80, 80, 120, 120);
			GraphOp first = Ui.Panel(f).operatorList[0];
			// Undo drops the shape that was drawn last.
			Ui.Tool(f, "mnuUndo");
			Assert.Equal(new[] { first }, Ui.Panel(f).operatorList);
			Ui.Close(f);
		}

		[Fact]
		public void ZoomScalesTheCanvasAndDrawingStillHitsImagePixels() {
			var f = Ui.Open(200, 100);
			// One zoom-in step scales the 200 by 100 canvas by 1.25, to 250 by 125.
			Ui.Tool(f, "mnuZoomIn");
			DrawingPanel p = Ui.Panel(f);
			Assert.Equal(new Size(250, 125), p.Size);
			Ui.Key(f, Keys.R);
			// Panel points are divided by the zoom to give image points: 125,75 becomes 100,60 and
			// 200,100 becomes 160,80.
			Ui.Drag(f, 125, 75, 200, 100);
			Assert.Equal(new Point(100, 60), p.operatorList[0].StartPoint);
			Assert.Equal(new Point(160, 80), p.operatorList[0].EndPoint);
			Ui.Tool(f, "mnuZoomOut");
			Assert.Equal(1f, p.Zoom);
			Ui.Tool(f, "mnuZoomOut");
			// Zooming out from 1 gives 0.8, which is a float and so is compared to three decimal
			// places.
			Assert.Equal(0.8f, p.Zoom, 3);
			Ui.Close(f);
		}

		static void pickColour(frmCapIt f, string button, Color c) {
			// The form's colour dialog is preset first, so pressing OK in it hands that colour to
			// the menu command.
			Ui.Run(() => Ui.Get<ColorDialog>(f, "frmColorDialog").Color = c);
			var done = Ui.PostTool(f, button);
			Ui.Press(Ui.WaitForm(x => x.Text == "Color"), "OK");
			Ui.Wait(done);
		}

		[Fact]
		public void ColoursGoToTheSelectedShapeAndTheShapesAfterIt() {
			var f = Ui.Open();
			Ui.Run(() => Ui.Call(f, "invokeHandler", "Command_RectangleFill"));
			Ui.Drag(f, 20, 20, 100, 100);
			// The filled rectangle just drawn is selected, so both colours go to it. The pen then
			// keeps them for the next rectangle.
			pickColour(f, "mnuBackColor", Color.Blue);
			pickColour(f, "mnuForeColor", Color.Green);
			Ui.Drag(f, 120, 20, 200, 100);
			Bitmap b = Ui.Export(f);
			Assert.True(Ui.Near(b.GetPixel(60, 60), Color.Blue, 0));
			Assert.True(Ui.Near(b.GetPixel(160, 60), Color.Blue, 0));
			// The pixels at x 20 and x 120 are the green outlines, while the interiors at 60 and
			// 160 show the blue fill.
			Assert.True(Ui.Near(b.GetPixel(20, 60), Color.Green, 120));
			Assert.True(Ui.Near(b.GetPixel(120, 60), Color.Green, 120));
			Ui.Close(f);
		}

		[Fact]
		public void WidthArrowAndShadowMenusRepaintTheSelectedLineAtOnce() {
			var f = Ui.Open();
			Ui.Key(f, Keys.L);
			Ui.Drag(f, 40, 100, 260, 100);
			GraphOp line = Ui.Panel(f).operatorList[0];
			Ui.Screen(f);
			Ui.Menu(f, "mnuWidth5pt");
			Assert.Equal(5, line.Pen.width);
			// At width 5 the line spans y 98 to 102, so 150,102 turns red on screen at once.
			Assert.True(Ui.Near(Ui.Screen(f).GetPixel(150, 102), red, 100));
			Ui.Menu(f, "mnuArrowBoth");
			Assert.Equal(Arrows.startend, line.Pen.arrows);
			// After mnuArrowBoth, the head at the left end shows arms above the line near x 44 to
			// 52.
			Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(44, 94, 8, 3), red, 200));

			var box = Ui.Get<ToolStripTextBox>(f, "mnuWidthCust");
			// Enter in the custom width box applies a numeric text. A text that is not a number,
			// applied by a click, leaves the width at 7.
			Ui.Run(() => { box.Text = "7"; Ui.Call(typeof(ToolStripControlHost), box, "OnKeyDown", new KeyEventArgs(Keys.Enter)); });
			Assert.Equal(7, line.Pen.width);
			Ui.Run(() => { box.Text = "seven"; Ui.Call(typeof(ToolStripControlHost), box, "OnClick", EventArgs.Empty); });
			Assert.Equal(7, line.Pen.width);
			Ui.Menu(f, "topToolStripMenuItem");
			Assert.Equal(Shadow.top, line.Pen.shadow);
			// Sides combine: with right too, the shade lies above and to the right.
			Ui.Menu(f, "rightToolStripMenuItem");
			Assert.Equal(Shadow.top | Shadow.right, line.Pen.shadow);
			// The shade of the right end at 260,100 appears above it and to its right, near 266 to
			// 272 by 82 to 88.
			Assert.True(Ui.Has(Ui.Screen(f), new Rectangle(266, 82, 6, 6), Color.FromArgb(230, 230, 230), 30));
			Ui.Close(f);
		}

		[Fact]
		public void PropertyPanelShowsTheSelectedShapeAndAnEditRepaintsIt() {
			var f = Ui.Open();
			Ui.Key(f, Keys.R);
			Ui.Drag(f, 40, 40, 200, 150);
			GraphOp rect = Ui.Panel(f).operatorList[0];
			var ppg = Ui.Get<ctlOpProperties>(f, "ctlPpg");
			// A freshly drawn rectangle becomes the property panel's selected object.
			Assert.Same(rect, Ui.Run(() => ppg.SelectedObject));
			Ui.Screen(f);
			Ui.Run(() => {
				var grid = Ui.All(ppg).OfType<PropertyGrid>().Single();
				// To reach every grid item, the test walks up from the selected item to the root
				// and then searches for ForegroundColor.
				GridItem root = grid.SelectedGridItem;
				while (root.Parent != null)
					root = root.Parent;
				GridItem item = Ui.Items(root).First(i => i.Label == "ForegroundColor");
				item.PropertyDescriptor.SetValue(rect, Color.Lime);
				// Setting the value through the descriptor raises no grid event, so
				// OnPropertyValueChanged is called with the old red. The panel must then repaint
				// the rectangle's top edge at 120,40 in lime.
				Ui.Call(typeof(PropertyGrid), grid, "OnPropertyValueChanged", new PropertyValueChangedEventArgs(item, red));
			});
			Assert.True(Ui.Near(Ui.Screen(f).GetPixel(120, 40), Color.Lime, 100));
			Ui.Close(f);
		}

		[Fact]
		public void PropertyEditorOpensAGridOnTheShape() {
			var f = Ui.Open();
			var op = new GraphOpRectangle();
			// PropertyEditor shows frmProperties modally, so its call cannot finish until the
			// dialog has been checked and closed.
			var done = Ui.Post(() => op.PropertyEditor(Point.Empty));
			var dlg = Ui.WaitForm<frmProperties>();
			Assert.Same(op, Ui.Run(() => dlg.SelectedObject));
			Ui.Run(() => dlg.Close());
			Ui.Wait(done);
			Ui.Close(f);
		}

		[Fact]
		public void ImageComboDrawsEachItemWithItsImageAndText() {
			Bitmap b = Ui.Run(() => {
				var combo = new ctlImageCombo();
				var red16 = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(red16))
					g.Clear(Color.Red);
				// Only one image is added, so the second item has no image of its own.
				combo.Images.Images.Add(red16);
				combo.Items.AddRange(new object[] { "Alpha", "Beta" });
				var bmp = new Bitmap(120, 40);
				using (Graphics g = Graphics.FromImage(bmp)) {
					Ui.Call(typeof(ComboBox), combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, 120, 20), 0, DrawItemState.None));
					Ui.Call(typeof(ComboBox), combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 20, 120, 20), 1, DrawItemState.None));
				}
				return bmp;
			});
			// The first item's image fills x 0 to 15. Its text starts at x 19 or later, which
			// leaves 16 to 18 blank.
			Assert.True(Ui.Near(b.GetPixel(8, 8), Color.Red, 0));
			Assert.False(Ui.Has(b, new Rectangle(16, 0, 3, 20), Color.Black, 300));
			Assert.True(Ui.Has(b, new Rectangle(19, 0, 40, 20), Color.Black, 300));
			// The second item has no image, and its text is expected within the first 6 pixels of
			// its row.
			Assert.True(Ui.Has(b, new Rectangle(0, 20, 6, 20), Color.Black, 300));
		}
	}
}
