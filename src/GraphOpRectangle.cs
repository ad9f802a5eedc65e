/*
 * Draws a rectangle between two points, filled if requested, and reports whether a point hits its
 * start corner, end corner, interior or nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace capit
{
	public class GraphOpRectangle:GraphOp
	{
		
		public GraphOpRectangle()
			:base()
		{
			Op = eGraphOp.rectangle ;
		}
		
		public override void Draw(Graphics gr, DrawingPanel panel)
		{
			int x,y,x2,y2;
			// Min and Max let the rectangle be dragged in any direction without giving it a
			// negative width or height.
			x = Math.Min( StartPoint.X, EndPoint.X );
			y = Math.Min( StartPoint.Y, EndPoint.Y );
			x2 = Math.Max( StartPoint.X, EndPoint.X );
			y2 = Math.Max( StartPoint.Y, EndPoint.Y );
			
			 Rectangle rectangle = new Rectangle(x, y, x2-x, y2-y);
			
			// Filling first keeps the outline on top.
			if( Filled )
				gr.FillRectangle(Pen.GetBackgroundBrush(), rectangle);
			
			gr.DrawRectangle(Pen.GetPen(), rectangle);
		}
		
		public override HitType Hit(Point p)
		{
			
			bool rectHit = false;
			
			// Corners are tested before the area, so a point matching a corner reports that corner
			// rather than ObjectArea.
			if( cE.IsNear (StartPoint, p, 3, 3) )
				return HitType.ObjectStart;
			
			if( cE.IsNear(EndPoint, p, 3, 3) )
				return HitType.ObjectEnd;
			
			rectHit = cE.Rectangle( StartPoint, EndPoint ).Contains(p);
			
			if( !rectHit )
				return HitType.none;
			
			return HitType.ObjectArea;
		}
	}
}
