/*
 * Implements the text drawing operation: while dragging it shows a translucent selection box, and
 * when drawn it paints the text at StartPoint, optionally over a filled or bordered box spanning
 * both points. Draw also records the measured text bounds, which Hit uses for area hits, so hit
 * testing reflects the last paint. Finishing a new text operation opens a dialog that edits text,
 * colour and font.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace capit
{
	public class GraphOpText : GraphOp
	{
		/// <summary>
		/// Stays empty until the first Draw, so before that Hit only detects the two endpoints.
		/// </summary>
		Rectangle currentRect = Rectangle.Empty;
		public GraphOpText()
		{
			Text = "";
			
			Pen.Font = new Font("Segoe UI", 14, FontStyle.Bold, GraphicsUnit.Point);
			Op = eGraphOp.text;
		}


		//==========================================   Draw
		public static Brush BrushSel = new SolidBrush(Color.FromArgb(160, Color.LightGray));
		public override void DrawDrag(Graphics gr, DrawingPanel panel)
		{
			Rectangle rect = cE.Rectangle(StartPoint, EndPoint);
			gr.FillRectangle(BrushSel, rect);
			gr.DrawRectangle(Pen.PenSel, rect);
		}

		public override void Draw(Graphics gr, DrawingPanel panel)
		{
			if (Filled || Border)
			{
				// Min and max order the corners; start (50,20) and end (10,40) give x 10, y 20,
				// width 40, height 20.
				int x = Math.Min(StartPoint.X, EndPoint.X);
				int y = Math.Min(StartPoint.Y, EndPoint.Y);
				int xe = Math.Max(StartPoint.X, EndPoint.X);
				int ye = Math.Max(StartPoint.Y, EndPoint.Y);
				Rectangle rect = cE.Normalize(x, y, xe - x, ye - y);
				if (Filled)
					gr.FillRectangle(Pen.GetBackgroundBrush(), rect);
				if (Border)
					gr.DrawRectangle(Pen.GetBorderPen(), rect);

			}
			gr.DrawString(Text, Pen.Font, Pen.GetBrush(), StartPoint.X, StartPoint.Y);
			currentRect = new Rectangle(StartPoint, gr.MeasureString(Text, Pen.Font).ToSize());
			// Grows the hit area by 3 pixels on every side.
			currentRect.Inflate(3, 3);
		}

		//==========================================  Hit test
		public override HitType Hit(Point p)
		{
			bool hit = false;
			// Endpoints are tested first, so a click near a corner returns a handle even inside
			// the text area.
			if (cE.IsNear(StartPoint, p, 3, 3))
				return HitType.ObjectStart;
			if (cE.IsNear(EndPoint, p, 3, 3))
				return HitType.ObjectEnd;

			hit = currentRect.Contains(p);
			if (!hit)
				return HitType.none;


			return HitType.ObjectArea;
		}

		//==========================================   actions
		public override void FinishDrawing(DrawingPanel panel)
		{
			
			if (panel.CurrentOp.Op == eGraphOp.text)
				PropertyEditor(EndPoint);
		}
		public override void PropertyEditor(Point location)
		{
			frmPropText frm = new frmPropText();
			frm.OpColor		= Pen.color;
			frm.OpFont		= Pen.Font;
			frm.OpText		= Text;
			frm.Location	= location;
			frm.StartPosition = FormStartPosition.Manual;
			
			
			// On Cancel the op keeps its old text, colour and font; the form is disposed either
			// way.
			if (frm.ShowDialog() == DialogResult.OK)
			{
				Text		= frm.OpText;
				Pen.color	= frm.OpColor;
				Pen.Font	= frm.OpFont;
			}
			frm.Dispose();
		}
	}
}
