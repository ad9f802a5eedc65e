/*
 * Draws an ellipse operation inside the box spanned by its two points, optionally filled with the
 * pen's background brush.
 */
using System;
using System.Drawing;
using System.Linq;

namespace capit {
	public class GraphOpEllipse:GraphOp {

		public GraphOpEllipse() {
			Op = eGraphOp.ellipse;
		}
		/// <summary>
		/// Min and max normalise the corners so a drag up and to the left still gives a positive
		/// size: (50,40) to (10,10) yields (10,10,40,30). Filling comes before the outline so the
		/// outline stays visible.
		/// </summary>
		public override void Draw(Graphics gr,DrawingPanel panel) {
			int left, top, right, bottom;
			left = Math.Min(StartPoint.X,EndPoint.X);
			top = Math.Min(StartPoint.Y,EndPoint.Y);
			right = Math.Max(StartPoint.X,EndPoint.X);
			bottom = Math.Max(StartPoint.Y,EndPoint.Y);

			Rectangle rect = new Rectangle(left,top,right-left,bottom-top);
			if(Filled) {
				gr.FillEllipse(Pen.GetBackgroundBrush(),rect);
			}
			gr.DrawEllipse(Pen.GetPen(),rect);
		}
		public override HitType Hit(Point p) {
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
	}
}
