/*
 * Draws a straight line between StartPoint and EndPoint, with optional arrowheads at either end,
 * and hit-tests points against it. Draw calls internalDraw, which takes its pen and its arrow
 * choice from the inherited Pen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace capit
{
	public class GraphOpLine : GraphOp
	{
		/// <summary>
		/// The setter replaces this field only with a DrawPenLine; it ignores any other value, null
		/// included, and keeps the old pen.
		/// </summary>
		private DrawPenLine m_custPen = null;

		public override object CustomPen
		{
			get
			{
				return m_custPen;
			}
			set
			{
				if (value is DrawPenLine)
					m_custPen = (DrawPenLine)value;
			}
		}

		public GraphOpLine()
		{
			m_custPen = new DrawPenLine();
			this.Op = capit.eGraphOp.line;
		}

		public class DrawPenLine
		{
		}

		void internalDraw(Graphics gr, DrawingPanel panel)
		{
			Pen pen = Pen.GetPen();
            gr.DrawLine(pen, this.StartPoint, this.EndPoint);
            // This is the angle from start to end in radians. Each arrowhead leg is a 10-pixel
            // segment at this angle plus or minus 30 degrees.
            double slope = Math.Atan2(EndPoint.Y-StartPoint.Y,EndPoint.X-StartPoint.X);
            if (Pen.arrows==Arrows.start || Pen.arrows == Arrows.startend)
            {
                double arrowAngle = Math.PI/6;
                // For a left-to-right line the slope is 0, so x = (int)8.66 = 8 and y = (int)-5 =
                // -5, and the leg runs from (Start.X+8, Start.Y-5) to StartPoint.
                int x = (int)(10*Math.Cos(slope-arrowAngle));
                int y = (int)(10*Math.Sin(slope-arrowAngle));
                gr.DrawLine(pen, new Point(StartPoint.X+x, StartPoint.Y+y), StartPoint);

                x = (int)(10 * Math.Cos(slope + arrowAngle));
                y = (int)(10 * Math.Sin(slope + arrowAngle));
                gr.DrawLine(pen, new Point(StartPoint.X + x, StartPoint.Y + y), StartPoint);
            }
            if (Pen.arrows == Arrows.end || Pen.arrows == Arrows.startend)
            {
                double arrowAngle = Math.PI / 6;
                int x = (int)(10 * Math.Cos(slope - arrowAngle));
                int y = (int)(10 * Math.Sin(slope - arrowAngle));
                // Subtracting the offsets puts the legs behind EndPoint, the mirror of the start
                // arrow, so both heads point outward.
                gr.DrawLine(pen, new Point(EndPoint.X-x,EndPoint.Y-y), EndPoint);

                x = (int)(10 * Math.Cos(slope + arrowAngle));
                y = (int)(10 * Math.Sin(slope + arrowAngle));
                gr.DrawLine(pen, new Point(EndPoint.X-x, EndPoint.Y-y), EndPoint);
            }
		}

		public override void Draw(Graphics gr, DrawingPanel panel)
		{
            // When adjustShadePoints returns true, the line is drawn twice, with a second
            // adjustShadePoints call between the two draws. Otherwise it is drawn once.
            bool res = this.adjustShadePoints(false, true, 2);
            if(res)
            {
              this.internalDraw(gr, panel);
              this.adjustShadePoints(true,false, 2);      
            }            
            this.internalDraw(gr, panel);	
		}

        public override HitType Hit(System.Drawing.Point p)
        {
            bool retVal = false;

            double slope = 0;

            // The ends are tested before the body, so a point near an end reports that end rather
            // than ObjectArea.
            if (capit.cE.IsNear(StartPoint, p, 3, 3))
            {
                return HitType.ObjectStart;
            }
            if (capit.cE.IsNear(EndPoint, p, 3, 3))
            {
                return HitType.ObjectEnd;
            }
            // Only the box of the two ends, grown by the pen width and 3 pixels, can hit, so a
            // point past either end does not; a vertical line is hit anywhere in it.
            Rectangle box = cE.Rectangle(StartPoint, EndPoint);
            box.Inflate((int)Pen.width + 3, (int)Pen.width + 3);
            if (!box.Contains(p))
                return HitType.none;
            if (EndPoint.X != StartPoint.X)
                slope = (double)(EndPoint.Y - StartPoint.Y) / (double)(EndPoint.X - StartPoint.X);
            else return HitType.ObjectArea;
            double deltaX = p.X - StartPoint.X;
            // For a line from (0,0) to (10,5), the slope is 0.5, and p = (4,3) gives y = 2. The
            // gap of 1 is within Pen.width+3, so the point hits.
            double y = deltaX * slope + StartPoint.Y;
            // Within the box, the test is the vertical distance to the line through both points.
            retVal = (Math.Abs(p.Y-y) <= Pen.width+3);
            if (retVal)
                return HitType.ObjectArea;
            return HitType.none;
        }
	}
}
