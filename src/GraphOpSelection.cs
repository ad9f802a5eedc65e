/*
 * A GraphOp whose Op is selection from construction: it paints the dragged area as a translucent
 * gray box with an outline, and it clears the panel's selection when a drag begins.
 */
using System.Drawing;

namespace capit
{
    public class GraphOpSelection : GraphOp
    {
        public GraphOpSelection()
        {
            this.Op = eGraphOp.selection;
        }

        /// <summary>
        /// Alpha 160 of 255 leaves the image under the box visible.
        /// </summary>
        public static Brush BrushSel = new System.Drawing.SolidBrush(
            System.Drawing.Color.FromArgb(160, System.Drawing.Color.LightGray));

        public override void Draw(Graphics gr, DrawingPanel panel)
        {
            // Ordered from the two corners, so it shows whichever way the drag went.
            Rectangle rect = cE.Rectangle(StartPoint, EndPoint);
            gr.FillRectangle(BrushSel, rect);
            gr.DrawRectangle(Pen.PenSel, rect);
        }

        public override void InitDrawing(DrawingPanel panel)
        {
            panel.RemoveSelection();
        }
    }
}
