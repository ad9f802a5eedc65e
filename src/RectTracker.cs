/*
 * Runs a modal drag loop that captures the mouse, reads window messages itself and reports the
 * press, each move and the end to a DrawSelectiondelegate callback. The loop stops on any button
 * release or on Escape, and Escape makes TrackRubberBand return false. Afterwards Rect holds the
 * dragged rectangle, in the control's client coordinates when a control was given.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

namespace capit
{
    public class RectTracker
    {
        /// <summary>
        /// Win32 mouse message numbers as offsets from WM_MOUSEFIRST; the loop acts on key-down,
        /// the left press, the three button releases and mouse moves.
        /// </summary>
        private const uint WM_MOUSEFIRST = 0x0200;
        private const uint WM_MOUSEMOVE = WM_MOUSEFIRST + 0x0000;
        private const uint WM_LBUTTONDOWN = WM_MOUSEFIRST + 0x0001;
        private const uint WM_LBUTTONUP = WM_MOUSEFIRST + 0x0002;
        private const uint WM_LBUTTONDBLCLK = WM_MOUSEFIRST + 0x0003;
        private const uint WM_RBUTTONDOWN = WM_MOUSEFIRST + 0x0004;
        private const uint WM_RBUTTONUP = WM_MOUSEFIRST + 0x0005;
        private const uint WM_RBUTTONDBLCLK = WM_MOUSEFIRST + 0x0006;
        private const uint WM_MBUTTONDOWN = WM_MOUSEFIRST + 0x0007;
        private const uint WM_MBUTTONUP = WM_MOUSEFIRST + 0x0008;
        private const uint WM_MBUTTONDBLCLK = WM_MOUSEFIRST + 0x0009;

        private const uint WM_KEYDOWN = 0x0100;
        private const uint VK_ESCAPE = 27;
        /// <summary>
        /// Result of the last TrackRubberBand.
        /// </summary>
        private Rectangle rect = new Rectangle();
        private Size minSize = new Size(10, 10);

        public Rectangle Rect
        {
            get { return rect; }
        }

        public Size MinSize
        {
            get
            {
                return minSize;
            }
            set
            {
                Size size = value;
                // Stored as absolute values: (-5, 8) is kept as (5, 8).
                minSize = new Size(Math.Abs(size.Width), Math.Abs(size.Height));
            }
        }

        /// <summary>
        /// Passed to the callback: start on the left press, then clear with the old end and draw
        /// with the new one on each move after it, and end once when the loop stops, even after
        /// Escape.
        /// </summary>
        public enum DrawMode
        {
            start = 1,
            clear = 2,
            draw = 3,
            end = 4
        }

        public delegate void DrawSelectiondelegate(Point From, Point To, DrawMode mode);

        /// <summary>
        /// Captures the mouse to control, or to the desktop window when control is null, and reads
        /// the thread's messages itself until a release or Escape; messages read here are not
        /// dispatched.
        /// </summary>
        public bool TrackRubberBand(Control control, Point point, bool allowInvert, DrawSelectiondelegate drawFunc)
        {
            bool retval = true;

            rect = new Rectangle(point.X, point.Y, 0, 0);

            // Set control and desktop DCs and convert point
            //

            Graphics dc = null;
            Point ptFrom;
            if (control != null)
            {
                dc = control.CreateGraphics();
                ptFrom = control.PointToScreen(point);
            }
            else
            {
                ptFrom = point;
            }
            Point ptTo = ptFrom;

            IntPtr hwnd = IntPtr.Zero;
            if (control != null)
            {
                WinAPI.SetCapture(control.Handle);
            }
            else
            {
                hwnd = WinAPI.GetDesktopWindow();
                WinAPI.SetCapture(hwnd);
            }

            // 0 until the left press, 1 after it, 2 after the first move; moves before a press are
            // ignored.
            int mode = 0;

            MSG msg = new MSG();

            bool done = false;
            while (!done)
            {
                WinAPI.GetMessage(msg, IntPtr.Zero, 0, 0);
                switch (msg.message)
                {
                    case WM_KEYDOWN:
                        if (msg.wParam == VK_ESCAPE)
                        {
                            retval = false;
                            done = true;
                        }
                        break;

                    case WM_LBUTTONDOWN:
                        mode = 1;
                        ptFrom.X = msg.x;
                        ptFrom.Y = msg.y;
                        ptTo = ptFrom;
                        drawFunc(ptFrom, ptTo, DrawMode.start);
                        break;

                    case WM_LBUTTONUP:
                    case WM_RBUTTONUP:
                    case WM_MBUTTONUP:
                        done = true;
                        break;

                    case WM_MOUSEMOVE:
                        if (mode == 1 || mode == 2)
                        {
                            drawFunc(ptFrom, ptTo, DrawMode.clear);
                            ptTo = new Point(msg.x, msg.y);
                            drawFunc(ptFrom, ptTo, DrawMode.draw);
                            mode = 2;
                        }
                        break;
                }
            }
            // Called before capture is released, whatever ended the loop.
            drawFunc(ptFrom, ptTo, DrawMode.end);
            WinAPI.ReleaseCapture();
            if (control != null)
            {
                dc.Dispose();
                // Converted back to client coordinates, as the start point was converted to screen
                // coordinates above.
                ptFrom = control.PointToClient(ptFrom);
                ptTo = control.PointToClient(ptTo);
            }
            if (retval)
            {
                // Width and height keep their sign: a drag from (50, 40) to (20, 60) gives width
                // -30 and height 20. On Escape, rect stays the empty rectangle at point.
                rect = new Rectangle(ptFrom, new Size(ptTo.X - ptFrom.X, ptTo.Y - ptFrom.Y));
            }
            return retval;
        }

        private Point AdjustPt2(Point pt1, Point pt2)
        {
            int nWidth = pt2.X - pt1.X;
            int nHeight = pt2.Y - pt1.Y;

            if (Math.Abs(nWidth) < minSize.Width)
            {
                if (nWidth < 0)
                    nWidth = -minSize.Width;
                else
                    nWidth = minSize.Width;
            }

            if (Math.Abs(nHeight) < minSize.Height)
            {
                if (nHeight < 0)
                    nHeight = -minSize.Height;
                else
                    nHeight = minSize.Height;
            }

            Size sz = new Size(nWidth, nHeight);

            pt2 = pt1 + sz;
            return pt2;
        }

        private void DrawRectangle(Point pt1, Point pt2)
        {
            Rectangle rc = new Rectangle(pt1, new Size(pt2.X - pt1.X, pt2.Y - pt1.Y));
            ControlPaint.DrawReversibleFrame(rc, Color.Black, FrameStyle.Dashed);
        }
    }
}
