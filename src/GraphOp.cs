/*
 * Base drawing operation: a kind (Op), two corner points and a DrawPen, with the color and arrow
 * properties forwarding to that pen. The GraphOpCreate factories map a kind to its subclass.
 * Subclasses override Draw and Hit, and inherit the selection markers, the Dragging flag that
 * InitDrawing sets and FinishDrawing clears, and the shadow offset helper.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace capit {
	public class GraphOp {
		/// <summary>
		/// Pen color saved by a backup call of adjustShadePoints; a restore call must follow one.
		/// </summary>
		private Color bakColor;
		[Browsable(false)]
		public eGraphOp Op { get; set; }
		public Point StartPoint { get; set; }
		public Point EndPoint { get; set; }
		[XmlIgnore()]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point StartPointSave { get; set; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore()]
		public Point EndPointSave { get; set; }
		[Browsable(false)]
		public virtual DrawPen Pen { get; set; }

		/// <summary>
		/// Kept out of XML so the color is serialized once, through Pen.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore()]
		public Color ForegroundColor { 
			get {return Pen.color;}
			set { Pen.color = value;}
		}

		[XmlIgnore()]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color BackgroundColor {
			get { return Pen.backgroundColor; }
			set { Pen.backgroundColor = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlIgnore()]
		public Arrows Arrows {
			get { return Pen.arrows; }
			set { Pen.arrows = value; }
		}
		[Browsable(false)]
		[XmlIgnore()]
		public virtual object CustomPen { get; set; }

		[XmlIgnore()]
		[Browsable(false)]
		public bool Selected { get; set; }
		public string Text { get; set; }
		[XmlIgnore()]
		[Browsable(false)]
		public bool Dragging { get; set; }
		[XmlIgnore()]
		public static GraphOp None = new GraphOp() { Op = eGraphOp.none };

		[Browsable(false)]
		[XmlIgnore()]
		public bool Removed { get; set; }

		public bool Filled { get; set; }
		public bool Border { get; set; }
		public GraphOp() {
			// New operations start with a solid blue pen one unit wide.
			Pen = new DrawPen() { color = Color.Blue, style = System.Drawing.Drawing2D.PenType.SolidColor, width=1 };
		}
		[Browsable(false)]
		public bool Drawable {
			// Tool modes such as hit, crop, resize, selection and move, and none, produce
			// no drawn output.
			get {
				return (Op != eGraphOp.hit &&
					(Op != eGraphOp.crop) &&
					Op != eGraphOp.resize && Op != eGraphOp.selection &&
					Op != eGraphOp.none && Op != eGraphOp.move);
			}
		}

		/// <summary>
		/// Corner tests come before the area test, so a point matching a corner reports ObjectStart
		/// or ObjectEnd even when it is inside the area.
		/// </summary>
		public virtual HitType Hit(Point p) {
			bool inside = false;
			if(cE.IsNear(StartPoint,p,3,3)) {
				return HitType.ObjectStart;
			}
			if(cE.IsNear(EndPoint,p,3,3)) {
				return HitType.ObjectEnd;
			}
			inside = cE.Rectangle(StartPoint,EndPoint).Contains(p);
			if(!inside) {
				return HitType.none;
			}

			return HitType.ObjectArea;
		}
		public virtual void InitDrawing(DrawingPanel panel) {
			Dragging = true;
		}
		public virtual void FinishDrawing(DrawingPanel panel) {
			Dragging = false;

		}
		/// <summary>
		/// The location argument is unused; Dispose runs after the modal dialog closes.
		/// </summary>
		public virtual void PropertyEditor(Point location) {
			frmProperties frm = new frmProperties();
			frm.SelectedObject = this;
			frm.ShowDialog();
			frm.Dispose();
		}
		/// <summary>
		/// Draws nothing, so kinds built by the factory's default branch leave no mark.
		/// </summary>
		public virtual void Draw(Graphics gr,DrawingPanel panel) {
			return;
		}
		public virtual void DrawDrag(Graphics gr,DrawingPanel panel) {
			Draw(gr, panel);
			return;
		}
		public virtual void DrawSelected(Graphics gr) {
			if(!Selected) {
				return;
			}
			// Subtracting half the size centres each handle on its point: StartPoint (100,50)
			// gives the square (96,46,8,8).
			int markerSize = 8;
			Point p = StartPoint;
			gr.DrawRectangle(Pen.PenSel,cE.Rectangle(StartPoint,EndPoint));
			p.Offset(-markerSize / 2,-markerSize / 2);
			gr.FillRectangle(Brushes.LightGreen,new Rectangle(p.X,p.Y,markerSize,markerSize));
			gr.DrawRectangle(Pens.Black,new Rectangle(p.X,p.Y,markerSize,markerSize));
			p = EndPoint;
			p.Offset(-markerSize / 2,-markerSize / 2);
			gr.FillRectangle(Brushes.LightGreen,new Rectangle(p.X,p.Y,markerSize,markerSize));
			gr.DrawRectangle(Pens.Blue,new Rectangle(p.X,p.Y,markerSize,markerSize));

		}

		/// <summary>
		/// Unlisted kinds fall through to a plain GraphOp carrying that kind.
		/// </summary>
		public static GraphOp GraphOpCreate(eGraphOp op ) {
			switch ( op ) {
			case eGraphOp.selection:
				return new GraphOpSelection();
			case eGraphOp.rectangleFill:
				return new GraphOpRectangle() {
					Filled = true
				};
			case eGraphOp.rectangle:
				return new GraphOpRectangle();
			case eGraphOp.ellipse:
				return new GraphOpEllipse();
			case eGraphOp.line:
				return new GraphOpLine();
			case eGraphOp.text:
				return new GraphOpText();
			case eGraphOp.shade:
				return new GraphOpEffect(GraphOpEffect.EffectType.Blur);
			case eGraphOp.BW:
				return new GraphOpEffect(GraphOpEffect.EffectType.BW);
			default:
				return new GraphOp() { Op = op };
			}
		}
		/// <summary>
		/// Only the kind and, unless Empty, the points are copied; pen, text and flags keep the new
		/// instance's defaults.
		/// </summary>
		public static GraphOp GraphOpCreate(GraphOp op,bool Empty) {
			GraphOp newOp = GraphOpCreate(op.Op);
			if(!Empty) {
				newOp.StartPoint = op.StartPoint;
				newOp.EndPoint = op.EndPoint;
			} else {
				newOp.StartPoint = Point.Empty;
				newOp.EndPoint = Point.Empty;
			}

			return newOp;
		}
		/// <summary>
		/// Shifts both points by pen width times offset toward the shadow, with left beating right
		/// and top beating bottom: width 3, offset 2 and left|bottom give dx -6 and dy 6. Backup
		/// shifts the points and swaps in shadeColor; restore reverses both, and with both true
		/// they cancel. Returns false, changing nothing, when no flag applies.
		/// </summary>
		protected bool adjustShadePoints(bool restore, bool backup=true,int offset=2)  {
			int dx = 0, dy = 0;
			if(Pen.shadow.HasFlag(Shadow.left)) {
				dx = -(int)Pen.width * offset;
			} else
				if(Pen.shadow.HasFlag(Shadow.right)) {
					dx = (int)Pen.width * offset;
				}
			if(Pen.shadow.HasFlag(Shadow.top)) {
				dy = -(int)Pen.width * offset;
			} else
				if(Pen.shadow.HasFlag(Shadow.bottom)) {
					dy = (int)Pen.width * offset;
				}
			if(dx != 0 || dy != 0) { 
				if(backup) {
					StartPoint = cE.OffsetNewPt(StartPoint,dx,dy);
					EndPoint = cE.OffsetNewPt(EndPoint,dx,dy);
					bakColor = Pen.color;
					Pen.color = Pen.shadeColor;
				}
				if(restore) {
					StartPoint = cE.OffsetNewPt(StartPoint, -dx, -dy);
					EndPoint = cE.OffsetNewPt(EndPoint, -dx, -dy);
					Pen.color = bakColor;
				}
				return true;
			}
			return false;
		}
	}
}
