/*
 * Implements a WinForms Panel that shows a background bitmap with a list of GraphOp drawing
 * operations painted on top, scaled by a zoom factor. Mouse drags reach it through DrawToolRect,
 * which expects one start call, any number of draw calls and one end call. Depending on
 * CurrentOp's Op value, those calls create, move or resize ops, or set the selection.
 * operatorList, CurrentOp and CurrentSelection are the state that painting, hit testing, undo,
 * crop and saving all share. Documents are saved as a zip holding an XML list of the ops and a PNG
 * of the background, and are loaded back through a temp folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using System.Drawing.Drawing2D;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;
using System.Reflection;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml.Schema;
using System.Drawing.Design;

namespace capit
{
    public class DrawingPanel : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Raised with null event data after RemoveSelection, DetectHit and SetHitted, so handlers
        /// must read the new state from the panel itself.
        /// </summary>
        public event EventHandler OnObjectSelected;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawPen CurrentPen { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawPen CurrentBgPen { get; set; }

        /// <summary>
        /// Set by DetectEndpointHit and DetectHit; during a resize drag it decides which end of the
        /// selection follows the pointer.
        /// </summary>
        public HitType CurrentHit { get; set; }

        /// <summary>
        /// Ops in paint order, so later ones cover earlier ones; RemoveLast takes from the end, and
        /// the whole list is what SaveSerialized writes.
        /// </summary>
        public List<GraphOp> operatorList = new List<GraphOp>();

        /// <summary>
        /// The op being dragged; its Op value chooses what DrawToolRect does, and after each drag
        /// it is replaced so the finished object is not reused. Setting Op to none hides its drag
        /// preview.
        /// </summary>
        public GraphOp CurrentOp;
        /// <summary>
        /// Either an op from operatorList picked by a hit, or the selection rectangle itself; a
        /// placeholder with Op none means nothing is selected. Crop and DetectHit read its two
        /// corners.
        /// </summary>
        public GraphOp CurrentSelection;

        /// <summary>
        /// Press point of a move drag; each draw step measures from here and applies the result to
        /// the corners saved at the press, so the position does not depend on how many moves came
        /// in between.
        /// </summary>
        public System.Drawing.Point CurrentMovePos = Point.Empty;

        private Dictionary<Color, Brush> brushes = new Dictionary<Color, Brush>();
        private List<DrawPen> pens = new List<DrawPen>();
        private Pen penBlue;

        /// <summary>
        /// Area repainted by the previous DrawToolRect call; it is joined to the next area so the
        /// old drag preview is erased.
        /// </summary>
        private Rectangle lastInvalidateRect = Rectangle.Empty;

        /// <summary>
        /// Ops taken off by RemoveLast, newest at the end, at most 20.
        /// </summary>
        private List<GraphOp> redoList = new List<GraphOp>();

        public DrawingPanel()
            : base()
        {
            penBlue = new Pen(Brushes.Blue, 1);
            // Both start with Op none, so nothing is painted or selected for them until a tool is
            // set.
            CurrentOp = new GraphOp() { Op = eGraphOp.none, StartPoint = Point.Empty, EndPoint = Point.Empty };
            CurrentSelection = new GraphOp() { Op = eGraphOp.none, StartPoint = Point.Empty, EndPoint = Point.Empty };
            CurrentPen = new DrawPen()
            {
                color = Color.Red,
                style = PenType.SolidColor,
                width = 2,
                shadow = Shadow.bottomright,
                arrows = Arrows.end,
            };
            // CurrentOp shares CurrentPen until the first drag start, where DrawToolRect gives it
            // a clone.
            CurrentOp.Pen = CurrentPen;
            CurrentBgPen = new DrawPen()
            {
                color = Color.Black,
                style = PenType.SolidColor,
                width = 1,
            };

            // Double buffering with all painting done inside WM_PAINT puts the background and the
            // ops into one buffer, so redraws during a drag do not flicker.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected void TickHandler(object sender, EventArgs e)
        {

        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                return cp;
            }
        }

        /// <summary>
        /// With a background image it scales by zoom, picks fast or high-quality settings by
        /// HighQualityDraw, fills white and draws the image; without one, the default background is
        /// painted.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.BackgroundImage != null)
            {
                Graphics gr = e.Graphics;
                if (zoom != 1) gr.ScaleTransform(zoom, zoom);

                if (!HighQualityDraw)
                {
                    gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
                }
                else
                {
                    gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                    gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                }

                Panel parentp = this.Parent as Panel;
                // The same rectangle is used as source and destination, so image pixels stay at
                // their own coordinates and enlargement comes only from the ScaleTransform above.
                Rectangle rect = new Rectangle(parentp.AutoScrollOffset.X, parentp.AutoScrollOffset.Y, this.Size.Width, this.Size.Height);
                // Transparent parts of the background show white.
                gr.FillRectangle(Brushes.White, 0, 0, this.Size.Width, this.Size.Height);
                gr.DrawImage(this.BackgroundImage, rect, rect, GraphicsUnit.Pixel);

                // Removes the zoom scale so it does not stay on the Graphics for later drawing;
                // OnPaint applies its own.
                gr.ResetTransform();
            }
            else
                base.OnPaintBackground(e);
        }

        private void drawOp(GraphOp op, Graphics gr)
        {

        }

        /// <summary>
        /// Index, among the ops under one spot, of the op the next DetectHit click selects;
        /// repeated clicks at the same spot walk down through overlapping objects.
        /// </summary>
        private int hitOrder = 0;

        /// <summary>
        /// Where the last click for DetectHit was; a click elsewhere starts the count again.
        /// </summary>
        private Point hitSpot = Point.Empty;

        /// <summary>
        /// Paints every op and its selection marks in list order, then, with Selection true, the
        /// live drag preview and the current selection; callers set any zoom transform first.
        /// </summary>
        public void DrawToGraphics(Graphics gr, bool HighSpeed, double Quality, bool Selection = false, PaintEventArgs e = null)
        {
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            foreach (GraphOp gro in operatorList)
            {
                gro.Draw(gr, this);
                gro.DrawSelected(gr);
            }
            if (Selection)
            {
                // An op that was set to none, when its drag ended or for an export, or a selection
                // that was dropped, is not drawn.
                if (CurrentOp.Op != eGraphOp.none)
                    CurrentOp.DrawDrag(gr, this);
                if (CurrentSelection.Op != eGraphOp.none)
                    CurrentSelection.Draw(gr, this);
            }

            // Watermark
            if (!cE.cLic.valid)
            {
                string sText = "Captureka! Free version";
                SizeF textSize2 = gr.MeasureString(sText, cE.g_sf);
                // Centered horizontally: with a width of 800 and text 200 wide it starts at x 300,
                // 5 px from the top; the second line uses the same x and sits 5 px above the
                // bottom.
                gr.DrawString(sText, cE.g_sf, cE.g_sb, (this.Size.Width - textSize2.Width) / 2, 5);
                sText = "www.imagetools.example";
                gr.DrawString(sText, cE.g_sf, cE.g_sb, (this.Size.Width - textSize2.Width) / 2, this.Size.Height - textSize2.Height - 5);
            }
        }

        /// <summary>
        /// Renders the committed ops over the background at zoom 1. The selection and the live drag
        /// are cleared first so they are not captured, and the zoom is restored afterwards.
        /// </summary>
        public System.Drawing.Bitmap DrawToBitmap()
        {
            RemoveSelection();
            CurrentOp.Op = eGraphOp.none;

            float zoom = this.Zoom;
            HighQualityDraw = true;
            // Setting Zoom to 1 runs applyZoom, which sizes the panel to the background image when
            // one is set, so the bitmap gets the image's pixel size.
            this.Zoom = 1;
            Bitmap bmp = new System.Drawing.Bitmap(this.Size.Width, this.Size.Height);
            // The base Control.DrawToBitmap goes through the paint handlers, OnPaintBackground and
            // OnPaint, into bmp.
            base.DrawToBitmap(bmp, new Rectangle(0, 0, this.Size.Width, this.Size.Height));
            this.Zoom = zoom;
            HighQualityDraw = false;
            return bmp;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (zoom != 1) e.Graphics.ScaleTransform(zoom, zoom);
            // Passes Selection true so the drag preview and selection are painted; DrawToBitmap
            // keeps them out by setting both to none first.
            DrawToGraphics(e.Graphics, !HighQualityDraw, 0.9, true, e);
            e.Graphics.ResetTransform();
        }

        public GraphOp GetLastSelection()
        {
            return CurrentSelection;
        }

        /// <summary>
        /// Replaces the selection with a placeholder instead of null, so code reading
        /// CurrentSelection.Op keeps working, and clears every op's Selected flag.
        /// </summary>
        public void RemoveSelection()
        {
            CurrentSelection = new GraphOp() { Op = eGraphOp.none, StartPoint = Point.Empty, EndPoint = Point.Empty };
            foreach (GraphOp go in operatorList)
                go.Selected = false;
            this.Invalidate();
            if (OnObjectSelected != null) OnObjectSelected(this, null);
        }

        /// <summary>
        /// Copies the selected area of the background at 1:1 pixels into a new 32-bit ARGB bitmap
        /// and shifts every op by the area's top-left, so ops stay over the same content. Cropping
        /// at (100, 50) moves a point at (130, 70) to (30, 20). The panel is then resized by
        /// applyZoom.
        /// </summary>
        public void Crop()
        {
            GraphOp last = GetLastSelection();
            if (last == null)
                return;

            Rectangle rect = cE.Rectangle(last.StartPoint, last.EndPoint);
            // An empty or inverted area leaves everything unchanged.
            if (rect.Height <= 0 || rect.Width <= 0 || rect.IsEmpty)
                return;

            Bitmap bmpCrop = new System.Drawing.Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (Graphics grCrop = Graphics.FromImage(bmpCrop))
            {
                grCrop.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grCrop.DrawImage(BackgroundImage, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }

            foreach (GraphOp go in operatorList)
            {
                Point pt = go.EndPoint;
                pt.Offset(-rect.X, -rect.Y);
                go.EndPoint = pt;
                pt = go.StartPoint;
                pt.Offset(-rect.X, -rect.Y);
                go.StartPoint = pt;
            }

            BackgroundImage = bmpCrop;
            RemoveSelection();
            applyZoom();
        }

        /// <summary>
        /// Tests the press point, CurrentOp.StartPoint, against the current selection. It returns
        /// true only when the press lands on the start or end handle, and leaves the hit in
        /// CurrentHit for the resize drag.
        /// </summary>
        public bool DetectEndpointHit()
        {
            GraphOp last = GetLastSelection();
            if (last == null) return false;
            CurrentHit = HitType.none;
            if (CurrentOp != null && CurrentSelection != null && CurrentSelection.Op != eGraphOp.none)
            {
                CurrentHit = CurrentSelection.Hit(CurrentOp.StartPoint);
            }
            return CurrentHit.HasFlag(HitType.ObjectStart) || CurrentHit.HasFlag(HitType.ObjectEnd);
        }

        /// <summary>
        /// Selects one of the drawable ops under the selection's start point, cycling on repeated
        /// clicks. With A, B and C under a spot, the first click selects A and sets hitOrder to 1,
        /// the second skips A and selects B, and the third selects C. The fourth finds no fourth
        /// op, selects nothing and resets hitOrder to 0, so the next click starts at A again.
        /// </summary>
        public void DetectHit()
        {
            GraphOp last = GetLastSelection();
            if (last == null)
                return;

            int objIndex = 0;
            bool found = false;
            CurrentHit = HitType.none;
            // A click away from the previous spot, by cE.IsNear with 3 and 3, restarts the cycle
            // at the first op.
            if (!cE.IsNear(hitSpot, last.StartPoint, 3, 3))
                hitOrder = 0;
            hitSpot = last.StartPoint;
            // In Object Detection
            foreach (GraphOp gro in operatorList)
            {
                if (gro.Drawable)
                {
                    // Every drawable op is unselected first, so at most one ends up selected.
                    gro.Selected = false;
                    if (!found)
                        if (gro.Hit(last.StartPoint) != HitType.none)
                        {
                            gro.Selected = (hitOrder == objIndex);
                            // CurrentSelection follows each op hit on the way, so when none gets
                            // selected it is left at the last op under the spot.
                            CurrentSelection = gro;
                            found = gro.Selected;
                            objIndex++;
                        }
                }
            }
            if (OnObjectSelected != null) OnObjectSelected(this, null);
            hitOrder = found ? hitOrder + 1 : 0;
            this.Invalidate();
        }

        /// <summary>
        /// Selects the given op directly and restarts hit cycling.
        /// </summary>
        public void SetHitted(GraphOp op)
        {
            hitOrder = 0;
            foreach (GraphOp gro in operatorList)
                gro.Selected = false;
            CurrentSelection = op;
            op.Selected = true;
            if (OnObjectSelected != null) OnObjectSelected(this, null);
            this.Invalidate();
        }

        /// <summary>
        /// Returns the first op in list order with Selected set, or null.
        /// </summary>
        public GraphOp Hitted()
        {
            foreach (GraphOp gro in operatorList)
            {
                if (gro.Selected)
                    return gro;
            }
            return null;
        }

        /// <summary>
        /// Writes the background as '&lt;name&gt;_001.png' and the ops as '&lt;name&gt;.xml' beside
        /// filePath, zips both into filePath and then deletes them. Saving 'd/shot.cap' uses
        /// 'd/shot_001.png' and 'd/shot.xml'. LoadSerialized looks for the same names, derived from
        /// its own path.
        /// </summary>
        public void SaveSerialized(string filePath)
        {
            string sDir = Path.GetDirectoryName(filePath);
            string sFileImg = Path.GetFileNameWithoutExtension(filePath) + "_001.png";
            string sFileData = Path.GetFileNameWithoutExtension(filePath) + ".xml";
            string bmpPath = Path.Combine(sDir, sFileImg);
            string dataPath = Path.Combine(sDir, sFileData);
            BackgroundImage.Save(bmpPath);

            // The extra types let the serializer write the GraphOp subclasses held in the list;
            // LoadSerialized passes the same list, and the two must change together.
            XmlSerializer xs = new XmlSerializer(operatorList.GetType(),
                new Type[] { typeof(GraphOpLine), typeof(GraphOp), typeof(GraphOpText), typeof(GraphOpEffect), typeof(GraphOpRectangle), typeof(GraphOpEllipse), typeof(DrawPen),typeof(GraphOpLine.DrawPenLine) });
            StreamWriter wr = File.CreateText(dataPath);
            xs.Serialize(wr, operatorList);
            wr.Flush();
            wr.Close();

            using (FileStream fs = File.Create(filePath))
            {
                using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fs))
                {
                    cE.AddFile(zipStream, dataPath);
                    cE.AddFile(zipStream, bmpPath);
                    zipStream.Finish();
                    zipStream.Close();
                }
            }
            // The temporary files are removed only after the archive is finished and closed.
            File.Delete(dataPath);
            File.Delete(bmpPath);
            GC.Collect();
        }

        public void LoadBackground(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                // A copy in 32 bits: under Mono a 24-bit image draws nothing on the double-buffered
                // canvas.
                this.BackgroundImage = new Bitmap(System.Drawing.Image.FromStream(fs));
            }
            // The panel takes the image's size without zoom applied.
            Size = BackgroundImage.Size;
            this.Invalidate();
        }

        /// <summary>
        /// Clears all ops, unzips filePath into a fixed folder under the temp path and reads back
        /// the two files named after filePath, so an archive renamed after saving no longer finds
        /// its XML. XML the serializer can't read, or a background that fails to load, reports an
        /// error; the ops then stay empty, or the previous background stays.
        /// </summary>
        public void LoadSerialized(string filePath)
        {
            RemoveAllOps();
            string sDir = Path.GetDirectoryName(filePath);
            string sFileImg = Path.GetFileNameWithoutExtension(filePath) + "_001.png";
            string sFileData = Path.GetFileNameWithoutExtension(filePath) + ".xml";
            string sTempPath = Path.Combine(Path.GetTempPath(), "captureka");

            string bmpPath = Path.Combine(sTempPath, sFileImg);
            string dataPath = Path.Combine(sTempPath, sFileData);
            Directory.CreateDirectory(sTempPath);

            ExtractZipTo(filePath, sTempPath);

            XmlSerializer xs = new XmlSerializer(operatorList.GetType(),
                new Type[] { typeof(GraphOpLine), typeof(GraphOp), typeof(GraphOpText), typeof(GraphOpEffect), typeof(GraphOpRectangle), typeof(GraphOpEllipse), typeof(DrawPen), typeof(GraphOpLine.DrawPenLine) });
            StreamReader sr = File.OpenText(dataPath);
            XmlTextReader xmlr = new XmlTextReader(sr);
            // With no resolver, the reader fetches no external DTDs or entities named in the XML.
            xmlr.XmlResolver = null;

            try
            {
                // CanDeserialize checks that the root element matches the list type before
                // reading.
                if (xs.CanDeserialize(xmlr))
                {
                    operatorList = xs.Deserialize(xmlr) as List<GraphOp>;
                }
                else
                    cE.Error("Error@ERROR", "Error loading file!@ERROR_LOAD_FILE");
            }
            finally
            {
                xmlr.Close();
                sr.Close();
            }

            try
            {
                using (FileStream fs = File.OpenRead(bmpPath))
                {
                    BackgroundImage = new Bitmap(System.Drawing.Image.FromStream(fs));
                }
                this.Size = BackgroundImage.Size;
            }
            catch (Exception e)
            {
                cE.Error("Error@ERROR", "Error loading file background!@ERROR_LOAD_FILE_BACKGROUND");
            }

            // The temporary files are removed even when the background failed to load.
            File.Delete(bmpPath);
            File.Delete(dataPath);
            this.Invalidate();
            GC.Collect();
        }

        /// <summary>
        /// Extracts every file entry of the archive under targetDir, skipping entries whose
        /// resolved path falls outside it, such as '../a.png'; the prefix test ignores case.
        /// </summary>
        private static void ExtractZipTo(string zipPath, string targetDir)
        {
            string baseDir = Path.GetFullPath(targetDir);
            // The trailing separator keeps a sibling such as '/tmp/xyz2' from passing the prefix
            // test for '/tmp/xyz'.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            using (ZipFile zf = new ZipFile(zipPath))
            {
                foreach (ZipEntry entry in zf)
                {
                    string target = Path.GetFullPath(Path.Combine(baseDir, entry.Name));
                    if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    if (!entry.IsFile)
                        continue;
                    // Subfolders named in the entry are created first; File.Create overwrites a
                    // file already there.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = zf.GetInputStream(entry))
                    using (FileStream output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// Only values from 0.125 to 8 that differ from the current one are taken, each one running
        /// applyZoom; others, such as 10, are ignored.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public float Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                if (value <= 8 && value >= 0.125 && zoom != value)
                {
                    zoom = value;
                    applyZoom();
                }
            }
        }

        private float zoom = 1;

        /// <summary>
        /// Set by DrawToBitmap during export; chooses between high-quality and nearest-neighbor
        /// background drawing.
        /// </summary>
        public bool HighQualityDraw;

        /// <summary>
        /// For a zoom of 1 or more, resizes the panel to the background size times zoom, truncated:
        /// 640 x 480 at 1.5 gives 960 x 720. Below 1 the size is left as it is; the panel is
        /// repainted either way.
        /// </summary>
        private void applyZoom()
        {
            if (BackgroundImage != null)
            {
                if (zoom >= 1)
                {
                    this.BackColor = this.Parent.BackColor;
                    this.Size = new Size((int)(BackgroundImage.Size.Width * zoom), (int)(BackgroundImage.Size.Height * zoom));
                }
            }
            Invalidate();
        }

        public void InvalidateCurrentOp()
        {
            Invalidate();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.DrawingPanel_Scroll);
            this.ResumeLayout(false);
        }

        private int currentScrollX = 0;
        private int currentScrollY = 0;

        private void DrawingPanel_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                currentScrollX = e.NewValue;
                return;
            }
            currentScrollY = e.NewValue;
        }

        /// <summary>
        /// Sets a public instance property by name through reflection; a null target, a missing
        /// property or a failing set leave the object unchanged, with no error raised.
        /// </summary>
        private void setProperty(Object op, String sProp, Object oValue)
        {
            if (op == null)
                return;
            PropertyInfo pf = op.GetType().GetProperty(sProp, BindingFlags.Instance | BindingFlags.Public);
            if (pf != null)
            {
                try
                {
                    pf.SetValue(op, oValue, null);
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Tries the same property on the drag op's and the selection's pens and custom pens and on
        /// CurrentPen, so the change reaches the live drag, the selected object and the ops drawn
        /// next.
        /// </summary>
        public void SetCurrentsProperty(String sProp, Object oValue)
        {
            setProperty(CurrentOp.Pen, sProp, oValue);
            setProperty(CurrentSelection.Pen, sProp, oValue);
            setProperty(CurrentPen, sProp, oValue);
            setProperty(CurrentOp.CustomPen, sProp, oValue);
            setProperty(CurrentSelection.CustomPen, sProp, oValue);
        }

        /// <summary>
        /// Empties the ops but keeps the CurrentOp and CurrentSelection objects, setting their Op
        /// to none so neither paints; redoList is not touched.
        /// </summary>
        public void RemoveAllOps()
        {
            lastInvalidateRect = Rectangle.Empty; 
            operatorList.Clear();
            if (CurrentSelection != null)
                CurrentSelection.Op = eGraphOp.none;
            if (CurrentOp != null)
                CurrentOp.Op = eGraphOp.none;
            this.Invalidate();
        }

        /// <summary>
        /// Undoes the newest op by moving it to redoList; when redoList passes 20 entries, its
        /// oldest one is dropped. With no ops, only the selection and the drag are reset.
        /// </summary>
        public void RemoveLast()
        {
            this.RemoveSelection();
            this.CurrentOp = GraphOp.None;

            var pos = operatorList.Count - 1;
            if (pos >= 0)
            {
                GraphOp op = operatorList[pos];
                redoList.Add(op);
                operatorList.RemoveAt(pos);
            }

            if (redoList.Count > 20)
                redoList.RemoveAt(0);            

            this.Invalidate();
        }

        /// <summary>
        /// Removes op if it is present, replacing CurrentSelection or CurrentOp with a fresh
        /// GraphOp when either one is that op.
        /// </summary>
        public void RemoveOp(GraphOp op)
        {
            if (operatorList.Contains(op))
            {
                operatorList.Remove(op);
                if (CurrentSelection.Equals(op))
                    CurrentSelection = new GraphOp();
                if (CurrentOp.Equals(op))
                    CurrentOp = new GraphOp();
            }
            this.Invalidate();
        }

        /// <summary>
        /// Callback for RectTracker's drag loop, called once with start, once per move with draw
        /// and once with end; clear calls do nothing here. x, y, x2 and y2 start as the box around
        /// From and To, and each branch replaces them with the area that changed, which is
        /// repainted at the end.
        /// </summary>
        public void DrawToolRect(Point From, Point To, RectTracker.DrawMode mode)
        {
            Point pt1 = From;
            Point pt2 = To;
            int x = Math.Min(pt1.X, pt2.X);
            int y = Math.Min(pt1.Y, pt2.Y);
            int x2 = Math.Max(pt1.X, pt2.X);
            int y2 = Math.Max(pt1.Y, pt2.Y);

            if (mode == RectTracker.DrawMode.start)
            {
                // A fresh clone per drag gives each finished op its own pen, so later changes to
                // CurrentPen do not reach ops already drawn.
                CurrentOp.Pen = CurrentPen.Clone();
                CurrentOp.StartPoint = From;
                // Lets the op act before the drag; GraphOpSelection clears the current selection
                // here.
                CurrentOp.InitDrawing(this);
                // Pressing on a handle of the selection turns a hit drag into a resize of that
                // end.
                if (CurrentOp.Op == eGraphOp.hit)
                {
                    CurrentOp.EndPoint = To;
                    if (DetectEndpointHit())
                    {
                        CurrentOp.Op = eGraphOp.resize;
                    }
                }
                else
                if (CurrentOp.Op == eGraphOp.move)
                {
                    CurrentMovePos = From;
                    if (CurrentSelection == null || !CurrentSelection.Drawable || CurrentSelection.Hit(From) == HitType.none)
                    {
                        // DetectHit looks under the selection's start point, here the press.
                        CurrentSelection = CurrentOp;
                        this.DetectHit();
                    }
                    if (CurrentSelection != null && CurrentSelection.Drawable)
                    {
                        // The corners saved here are the base that every move step offsets from.
                        CurrentSelection.StartPointSave = CurrentSelection.StartPoint;
                        CurrentSelection.EndPointSave = CurrentSelection.EndPoint;
                    }
                }
                else
                    CurrentOp.EndPoint = To;
            }

            if (mode == RectTracker.DrawMode.end)
            {
                // A selection drag becomes the selection, and a hit drag picks an op under its
                // start point. Resize and move finish the selected op, and any other tool adds
                // CurrentOp to operatorList.
                CurrentOp.EndPoint = To;
                if (CurrentOp.Op == eGraphOp.selection)
                {
                    CurrentSelection = CurrentOp;
                }
                else
                if (CurrentOp.Op == eGraphOp.hit)
                {
                    CurrentSelection = CurrentOp;
                    this.DetectHit();
                }
                else
                if (CurrentOp.Op == eGraphOp.resize)
                {
                    CurrentSelection.FinishDrawing(this);
                    x = CurrentOp.StartPoint.X;
                    y = CurrentOp.StartPoint.Y;
                }
                else
                if (CurrentOp.Op == eGraphOp.move)
                {
                    CurrentSelection.FinishDrawing(this);
                    x = CurrentSelection.StartPoint.X;
                    y = CurrentSelection.StartPoint.Y;
                    x2 = CurrentSelection.EndPoint.X;
                    y2 = CurrentSelection.EndPoint.Y;
                }
                else
                {
                    operatorList.Add(CurrentOp);
                    CurrentOp.FinishDrawing(this);
                    x = CurrentOp.StartPoint.X;
                    y = CurrentOp.StartPoint.Y;
                }
                // Replacing CurrentOp with a new op built from it keeps the object just stored in
                // operatorList or CurrentSelection from being changed by the next drag.
                CurrentOp = GraphOp.GraphOpCreate(CurrentOp, true);
                CurrentOp.Pen = CurrentPen.Clone();
            }

            if (mode == RectTracker.DrawMode.draw)
            {
                CurrentOp.EndPoint = To;
                // Pointer moves within 3 px of the press, by cE.IsNear, do not resize; past that,
                // the handle held in CurrentHit follows the pointer.
                if (CurrentOp.Op == eGraphOp.resize && !cE.IsNear(CurrentOp.StartPoint, To, 3, 3) )
                {
                    if (CurrentHit == HitType.ObjectStart)
                        CurrentSelection.StartPoint = To;
                    if (CurrentHit == HitType.ObjectEnd)
                        CurrentSelection.EndPoint = To;
                    x = Math.Min(CurrentSelection.StartPoint.X, CurrentSelection.EndPoint.X);
                    y = Math.Min(CurrentSelection.StartPoint.Y, CurrentSelection.EndPoint.Y);
                    x2 = Math.Max(CurrentSelection.StartPoint.X, CurrentSelection.EndPoint.X);
                    y2 = Math.Max(CurrentSelection.StartPoint.Y, CurrentSelection.EndPoint.Y);
                }
                if (CurrentOp.Op == eGraphOp.move && CurrentSelection != null && CurrentSelection.Drawable)
                {
                    // Computed from the press point and the saved corners rather than from the
                    // previous step.
                    Point diff = cE.Diff(To, CurrentMovePos);
                    CurrentSelection.StartPoint = cE.OffsetNewPt(CurrentSelection.StartPointSave, diff.X, diff.Y);
                    CurrentSelection.EndPoint = cE.OffsetNewPt(CurrentSelection.EndPointSave, diff.X, diff.Y);
                    x = Math.Min(CurrentSelection.StartPoint.X, CurrentSelection.EndPoint.X);
                    y = Math.Min(CurrentSelection.StartPoint.Y, CurrentSelection.EndPoint.Y);
                    x2 = Math.Max(CurrentSelection.StartPoint.X, CurrentSelection.EndPoint.X);
                    y2 = Math.Max(CurrentSelection.StartPoint.Y, CurrentSelection.EndPoint.Y);
                }
            }
            // The changed box grows by 10 px on each side and is joined with the previous box so
            // the old preview is cleared. It is multiplied by zoom when zoom is above 1, since ops
            // use unzoomed coordinates. A box (20, 30, 100, 50) becomes (10, 20, 120, 70) before
            // the join.
            Rectangle rect = cE.Normalize(x,y,x2-x, y2-y);
            rect.Inflate(10, 10);

            Invalidate(cE.Multiply(cE.Union(rect, lastInvalidateRect), (zoom > 1) ? zoom : 1));
            
            lastInvalidateRect = rect;
        }

        /// <summary>
        /// Repaints the box between the op's two points, with no margin or zoom scaling.
        /// </summary>
        public void Invalidate(GraphOp op)
        {
            Invalidate(cE.Rectangle(op.StartPoint, op.EndPoint));
        }
    }
}
