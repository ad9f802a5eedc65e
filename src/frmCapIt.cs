/*
 * Runs a tray-resident screen capture and annotation window. A global hook on the Snapshot key
 * starts a region, window or full-screen grab, and the result becomes the background bitmap of
 * ctlPanelDraw. Toolbar buttons, shortcuts and menu items then choose which drawing operation the
 * next mouse drag creates. Buttons and shortcuts both pass a Command_ method name to
 * invokeHandler, which updates the toolbar check marks and calls that method by reflection.
 * Closing the window only minimises it to the tray unless Command_Close set gClosing first, and a
 * one-shot timer starts an online version check five seconds after construction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Utilities;

namespace capit {
	public class frmCapIt : Form {
		/// <summary>
		/// Message id handled in WndProc: its payload is read as a file path, which is then opened.
		/// </summary>
		private const int WM_COPYDATA = 0x004A;
		private IContainer components;
		private Panel ctlPanel;
		private DrawingPanel ctlPanelDraw;
		/// <summary>
		/// Overlay form shared by every region and window capture; capture_CaptureDone reads its
		/// ptStart and ptEnd after it raises CaptureDone.
		/// </summary>
		private capit.frmCapture capture = new capit.frmCapture();
		private ColorDialog frmColorDialog;
		private ToolStripButton mnuSave;
		/// <summary>
		/// The tray balloon is shown only on the first minimise; frmCapIt_SizeChanged clears this
		/// flag after that.
		/// </summary>
		private bool showNotifyTooltip = true;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripButton mnuCursor;
		private ToolStripButton mnuCapture;
		private ToolStripButton mnuSelect;
		private ToolStripButton mnuCrop;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripButton mnuForeColor;
		private ToolStripButton mnuBackColor;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton mnuLine;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton mnuClearDrawing;
		private ToolStripButton mnuBW;
		private ToolStripButton mnuRectangle;
		private ToolStripDropDownButton mnuLineWidth;
		private ToolStripMenuItem mnuWidth1pt;
		private ToolStripMenuItem mnuWidth2pt;
		private ToolStripMenuItem mnuWidth5pt;
		private ToolStripTextBox mnuWidthCust;
		private ToolStrip toolStrip1;
		private NotifyIcon ctlNotify;
		private ToolStripButton ctlClose;
		private ToolStripButton mnuText;
		private Panel pnlToolbars;
		private ToolStripButton mnuLoad;
		private ToolStripDropDownButton mnuArrows;
		private ToolStripMenuItem mnuArrowStart;
		private ToolStripMenuItem mnuArrowEnd;
		private ToolStripMenuItem mnuArrowBoth;
		private ToolStripButton mnuNew;
		private ToolStripDropDownButton mnuShadow;
		private ToolStripMenuItem leftToolStripMenuItem;
		private ToolStripMenuItem rightToolStripMenuItem;
		private ToolStripMenuItem topToolStripMenuItem;
		private ToolStripMenuItem bottomToolStripMenuItem;
		private ToolStripButton mnuUndo;
		private ToolStripButton mnuZoomIn;
		private ToolStripButton mnuZoomOut;
		private ToolStripButton mnuShading;
		private ToolStripButton mnuCopyToClip;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel ctlSize;
		private ToolStripStatusLabel ctlBitmapSize;
		private ToolStripStatusLabel ctlBitmapPosition;
		private ToolStripMenuItem mnuArrowNone;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripStatusLabel toolStripStatusLabel2;
		private ToolStripButton ctlMove;
		private ToolStripButton mnuAbout;
		private ToolStrip toolStrip2;
		private ToolTip toolTip1;
		private ToolStrip toolStrip4;
		private ToolStrip toolStrip3;
		private ToolStrip toolStrip5;
		private ctlOpProperties ctlPpg;
		private ToolStripButton mnuCircle;
		private ToolStripButton mnuWindow;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
		/// is set, so versionCheck is started off the UI thread.
		/// </summary>
		private System.Timers.Timer tmr;
		/// <summary>
		/// Only Keys.Snapshot is registered with this hook; OnClosing unhooks it when the form
		/// really closes.
		/// </summary>
		private globalKeyboardHook gkh;
		/// <summary>
		/// While false, OnClosing cancels every close and minimises instead; only Command_Close
		/// sets it.
		/// </summary>
		private bool gClosing = false;
		/// <summary>
		/// Written by command_Capture before the overlay is shown, and read by capture_CaptureDone
		/// to choose how pixels are grabbed.
		/// </summary>
		private capit.frmCapture.eCaptureMode captureMode;
		/// <summary>
		/// Operation kind that handleMouseDown hands to GraphOp.GraphOpCreate on the next mouse
		/// press; the Command_ tool methods set it.
		/// </summary>
		private eGraphOp opToDo;
		/// <summary>
		/// Set by most editing commands, captures and loads; cleared only by a completed
		/// Command_Save. Command_New offers to save while it is true.
		/// </summary>
		public bool FileDirty = false;

		/// <summary>
		/// components owns the NotifyIcon and ToolTip that were created with it, so disposing it
		/// releases both.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// ctlPanel auto-scrolls and fills the form around ctlPanelDraw, and pnlToolbars, docked
		/// left, stacks five ToolStrips above the property grid ctlPpg. A button's Tag names the
		/// Command_ method that routeToolClick invokes, and a leading '#' in it is stripped first.
		/// The width, arrow and shadow drop-down items use their own Click handlers instead.
		/// KeyPreview lets frmCapIt_KeyDown see keys before the focused child control does.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCapIt));
			this.ctlPanel = new System.Windows.Forms.Panel();
			this.ctlPanelDraw = new capit.DrawingPanel();
			this.frmColorDialog = new System.Windows.Forms.ColorDialog();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.mnuNew = new System.Windows.Forms.ToolStripButton();
			this.mnuLoad = new System.Windows.Forms.ToolStripButton();
			this.mnuSave = new System.Windows.Forms.ToolStripButton();
			this.ctlClose = new System.Windows.Forms.ToolStripButton();
			this.mnuAbout = new System.Windows.Forms.ToolStripButton();
			this.ctlNotify = new System.Windows.Forms.NotifyIcon(this.components);
			this.pnlToolbars = new System.Windows.Forms.Panel();
			this.ctlPpg = new capit.ctlOpProperties();
			this.toolStrip5 = new System.Windows.Forms.ToolStrip();
			this.mnuLine = new System.Windows.Forms.ToolStripButton();
			this.mnuText = new System.Windows.Forms.ToolStripButton();
			this.mnuRectangle = new System.Windows.Forms.ToolStripButton();
			this.mnuCircle = new System.Windows.Forms.ToolStripButton();
			this.mnuShading = new System.Windows.Forms.ToolStripButton();
			this.mnuBW = new System.Windows.Forms.ToolStripButton();
			this.toolStrip4 = new System.Windows.Forms.ToolStrip();
			this.mnuForeColor = new System.Windows.Forms.ToolStripButton();
			this.mnuBackColor = new System.Windows.Forms.ToolStripButton();
			this.mnuLineWidth = new System.Windows.Forms.ToolStripDropDownButton();
			this.mnuWidth1pt = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuWidth2pt = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuWidth5pt = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuWidthCust = new System.Windows.Forms.ToolStripTextBox();
			this.mnuArrows = new System.Windows.Forms.ToolStripDropDownButton();
			this.mnuArrowStart = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuArrowEnd = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuArrowBoth = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuArrowNone = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuShadow = new System.Windows.Forms.ToolStripDropDownButton();
			this.leftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.topToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.bottomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip3 = new System.Windows.Forms.ToolStrip();
			this.mnuCopyToClip = new System.Windows.Forms.ToolStripButton();
			this.mnuCapture = new System.Windows.Forms.ToolStripButton();
			this.mnuWindow = new System.Windows.Forms.ToolStripButton();
			this.mnuSelect = new System.Windows.Forms.ToolStripButton();
			this.mnuCrop = new System.Windows.Forms.ToolStripButton();
			this.mnuClearDrawing = new System.Windows.Forms.ToolStripButton();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.mnuCursor = new System.Windows.Forms.ToolStripButton();
			this.ctlMove = new System.Windows.Forms.ToolStripButton();
			this.mnuUndo = new System.Windows.Forms.ToolStripButton();
			this.mnuZoomIn = new System.Windows.Forms.ToolStripButton();
			this.mnuZoomOut = new System.Windows.Forms.ToolStripButton();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.ctlSize = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.ctlBitmapSize = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.ctlBitmapPosition = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ctlPanel.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.pnlToolbars.SuspendLayout();
			this.toolStrip5.SuspendLayout();
			this.toolStrip4.SuspendLayout();
			this.toolStrip3.SuspendLayout();
			this.toolStrip2.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlPanel
			// 
			this.ctlPanel.AutoScroll = true;
			this.ctlPanel.BackColor = System.Drawing.Color.LightGray;
			this.ctlPanel.Controls.Add(this.ctlPanelDraw);
			this.ctlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlPanel.Location = new System.Drawing.Point(200, 0);
			this.ctlPanel.Name = "ctlPanel";
			this.ctlPanel.Size = new System.Drawing.Size(599, 351);
			this.ctlPanel.TabIndex = 1;
			// 
			// ctlPanelDraw
			// 
			this.ctlPanelDraw.CurrentHit = capit.HitType.none;
			this.ctlPanelDraw.Location = new System.Drawing.Point(41, 41);
			this.ctlPanelDraw.Name = "ctlPanelDraw";
			this.ctlPanelDraw.Size = new System.Drawing.Size(523, 184);
			this.ctlPanelDraw.TabIndex = 1;
			this.ctlPanelDraw.DoubleClick += new System.EventHandler(this.ctlPanelDraw_DoubleClick);
			this.ctlPanelDraw.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctlPanelDraw_MouseDown);
			this.ctlPanelDraw.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctlPanelDraw_MouseMove);
			this.ctlPanelDraw.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ctlPanelDraw_MouseUp);
			// 
			// frmCapIt
			// 
			this.frmColorDialog.AnyColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(799, 373);
			this.Controls.Add(this.ctlPanel);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.pnlToolbars);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "frmCapIt";
			this.SizeChanged += new System.EventHandler(this.frmCapIt_SizeChanged);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmCapIt_KeyDown);
			this.Text = "Captureka!";
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 23);
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 23);
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNew,
            this.mnuLoad,
            this.mnuSave,
            this.ctlClose,
            this.mnuAbout});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(200, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Tag = "Command_hit";
			this.toolStrip1.Text = "Tools";
			this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
			// 
			// mnuNew
			// 
			this.mnuNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuNew.Image = ((System.Drawing.Image)(resources.GetObject("mnuNew.Image")));
			this.mnuNew.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuNew.Name = "mnuNew";
			this.mnuNew.Size = new System.Drawing.Size(23, 22);
			this.mnuNew.Tag = "#Command_New";
			this.mnuNew.Text = "New image";
			// 
			// mnuLoad
			// 
			this.mnuLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuLoad.Image = ((System.Drawing.Image)(resources.GetObject("mnuLoad.Image")));
			this.mnuLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuLoad.Name = "mnuLoad";
			this.mnuLoad.Size = new System.Drawing.Size(23, 22);
			this.mnuLoad.Tag = "#Command_Load";
			this.mnuLoad.Text = "Open (Ctrl+O)";
			// 
			// mnuSave
			// 
			this.mnuSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuSave.Image = ((System.Drawing.Image)(resources.GetObject("mnuSave.Image")));
			this.mnuSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuSave.Name = "mnuSave";
			this.mnuSave.Size = new System.Drawing.Size(23, 22);
			this.mnuSave.Tag = "#Command_Save";
			this.mnuSave.Text = "Save (Ctrl+S)";
			// 
			// ctlClose
			// 
			this.ctlClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ctlClose.Image = ((System.Drawing.Image)(resources.GetObject("ctlClose.Image")));
			this.ctlClose.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ctlClose.Name = "ctlClose";
			this.ctlClose.Size = new System.Drawing.Size(23, 22);
			this.ctlClose.Tag = "Command_Close";
			this.ctlClose.Text = "Close application (Ctrl+Alt+F4)";
			// 
			// mnuAbout
			// 
			this.mnuAbout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuAbout.Image = ((System.Drawing.Image)(resources.GetObject("mnuAbout.Image")));
			this.mnuAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuAbout.Name = "mnuAbout";
			this.mnuAbout.Size = new System.Drawing.Size(23, 22);
			this.mnuAbout.Tag = "#Command_About";
			this.mnuAbout.Text = "About";
			// 
			// ctlNotify
			// 
			this.ctlNotify.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.ctlNotify.BalloonTipText = "Captureka! is running. Press Printscreen, drag mouse over desired area to make sc" +
    "reen snapshot.";
			this.ctlNotify.BalloonTipTitle = "Captureka!";
			this.ctlNotify.Icon = ((System.Drawing.Icon)(resources.GetObject("ctlNotify.Icon")));
			this.ctlNotify.Text = "Captureka";
			this.ctlNotify.Visible = true;
			this.ctlNotify.DoubleClick += new System.EventHandler(this.ctlNotify_DoubleClick);
			// 
			// pnlToolbars
			// 
			this.pnlToolbars.Controls.Add(this.ctlPpg);
			this.pnlToolbars.Controls.Add(this.toolStrip5);
			this.pnlToolbars.Controls.Add(this.toolStrip4);
			this.pnlToolbars.Controls.Add(this.toolStrip3);
			this.pnlToolbars.Controls.Add(this.toolStrip2);
			this.pnlToolbars.Controls.Add(this.toolStrip1);
			this.pnlToolbars.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlToolbars.Location = new System.Drawing.Point(0, 0);
			this.pnlToolbars.Name = "pnlToolbars";
			this.pnlToolbars.Size = new System.Drawing.Size(200, 373);
			this.pnlToolbars.TabIndex = 3;
			// 
			// ctlPpg
			// 
			this.ctlPpg.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlPpg.DrawPanel = null;
			this.ctlPpg.Location = new System.Drawing.Point(0, 125);
			this.ctlPpg.Margin = new System.Windows.Forms.Padding(1);
			this.ctlPpg.Name = "ctlPpg";
			this.ctlPpg.SelectedObject = null;
			this.ctlPpg.Size = new System.Drawing.Size(186, 248);
			this.ctlPpg.TabIndex = 5;
			this.ctlPpg.OnValueChanged += new System.EventHandler(this.ctlPpg_OnValueChanged);
			// 
			// toolStrip5
			// 
			this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuLine,
            this.mnuText,
            this.mnuRectangle,
            this.mnuCircle,
            this.mnuShading,
            this.mnuBW});
			this.toolStrip5.Location = new System.Drawing.Point(0, 100);
			this.toolStrip5.Name = "toolStrip5";
			this.toolStrip5.Size = new System.Drawing.Size(200, 25);
			this.toolStrip5.TabIndex = 4;
			this.toolStrip5.Text = "toolStrip5";
			this.toolStrip5.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip5_ItemClicked);
			// 
			// mnuLine
			// 
			this.mnuLine.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuLine.Image = ((System.Drawing.Image)(resources.GetObject("mnuLine.Image")));
			this.mnuLine.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuLine.Name = "mnuLine";
			this.mnuLine.Size = new System.Drawing.Size(23, 22);
			this.mnuLine.Tag = "#Command_Line";
			this.mnuLine.Text = "Line (L)";
			// 
			// mnuText
			// 
			this.mnuText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuText.Image = ((System.Drawing.Image)(resources.GetObject("mnuText.Image")));
			this.mnuText.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuText.Name = "mnuText";
			this.mnuText.Size = new System.Drawing.Size(23, 22);
			this.mnuText.Tag = "#Command_Text";
			this.mnuText.Text = "Text";
			// 
			// mnuRectangle
			// 
			this.mnuRectangle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuRectangle.Image = ((System.Drawing.Image)(resources.GetObject("mnuRectangle.Image")));
			this.mnuRectangle.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuRectangle.Name = "mnuRectangle";
			this.mnuRectangle.Size = new System.Drawing.Size(23, 22);
			this.mnuRectangle.Tag = "#Command_Rectangle";
			this.mnuRectangle.Text = "Rectangle (R)";
			// 
			// mnuCircle
			// 
			this.mnuCircle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuCircle.Image = ((System.Drawing.Image)(resources.GetObject("mnuCircle.Image")));
			this.mnuCircle.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuCircle.Name = "mnuCircle";
			this.mnuCircle.Size = new System.Drawing.Size(23, 22);
			this.mnuCircle.Tag = "#Command_Ellipse";
			this.mnuCircle.Text = "Circle (Shift + C)";
			// 
			// mnuShading
			// 
			this.mnuShading.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuShading.Image = ((System.Drawing.Image)(resources.GetObject("mnuShading.Image")));
			this.mnuShading.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuShading.Name = "mnuShading";
			this.mnuShading.Size = new System.Drawing.Size(23, 22);
			this.mnuShading.Tag = "#Command_Shade";
			this.mnuShading.Text = "Shade selected area";
			this.mnuShading.ToolTipText = "Blur selected area";
			// 
			// mnuBW
			// 
			this.mnuBW.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuBW.Image = ((System.Drawing.Image)(resources.GetObject("mnuBW.Image")));
			this.mnuBW.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuBW.Name = "mnuBW";
			this.mnuBW.Size = new System.Drawing.Size(23, 22);
			this.mnuBW.Tag = "#Command_BW";
			this.mnuBW.Text = "Convert to Black & White";
			// 
			// toolStrip4
			// 
			this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuForeColor,
            this.mnuBackColor,
            this.mnuLineWidth,
            this.mnuArrows,
            this.mnuShadow});
			this.toolStrip4.Location = new System.Drawing.Point(0, 75);
			this.toolStrip4.Name = "toolStrip4";
			this.toolStrip4.Size = new System.Drawing.Size(200, 25);
			this.toolStrip4.TabIndex = 3;
			this.toolStrip4.Text = "toolStrip4";
			this.toolStrip4.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip4_ItemClicked);
			// 
			// mnuForeColor
			// 
			this.mnuForeColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuForeColor.Image = ((System.Drawing.Image)(resources.GetObject("mnuForeColor.Image")));
			this.mnuForeColor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuForeColor.Name = "mnuForeColor";
			this.mnuForeColor.Size = new System.Drawing.Size(23, 22);
			this.mnuForeColor.Tag = "Command_Color";
			this.mnuForeColor.Text = "Foreground color";
			// 
			// mnuBackColor
			// 
			this.mnuBackColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuBackColor.Image = ((System.Drawing.Image)(resources.GetObject("mnuBackColor.Image")));
			this.mnuBackColor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuBackColor.Name = "mnuBackColor";
			this.mnuBackColor.Size = new System.Drawing.Size(23, 22);
			this.mnuBackColor.Tag = "Command_ColorBack";
			this.mnuBackColor.Text = "Background color";
			// 
			// mnuLineWidth
			// 
			this.mnuLineWidth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuLineWidth.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuWidth1pt,
            this.mnuWidth2pt,
            this.mnuWidth5pt,
            this.mnuWidthCust});
			this.mnuLineWidth.Image = ((System.Drawing.Image)(resources.GetObject("mnuLineWidth.Image")));
			this.mnuLineWidth.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuLineWidth.Name = "mnuLineWidth";
			this.mnuLineWidth.Size = new System.Drawing.Size(29, 22);
			this.mnuLineWidth.Text = "Line width";
			// 
			// mnuWidth1pt
			// 
			this.mnuWidth1pt.Name = "mnuWidth1pt";
			this.mnuWidth1pt.Size = new System.Drawing.Size(160, 22);
			this.mnuWidth1pt.Text = "1pt";
			this.mnuWidth1pt.Click += new System.EventHandler(this.mnuWidth1pt_Click);
			// 
			// mnuWidth2pt
			// 
			this.mnuWidth2pt.Name = "mnuWidth2pt";
			this.mnuWidth2pt.Size = new System.Drawing.Size(160, 22);
			this.mnuWidth2pt.Text = "2pt";
			this.mnuWidth2pt.Click += new System.EventHandler(this.mnuWidth2pt_Click);
			// 
			// mnuWidth5pt
			// 
			this.mnuWidth5pt.Name = "mnuWidth5pt";
			this.mnuWidth5pt.Size = new System.Drawing.Size(160, 22);
			this.mnuWidth5pt.Text = "5pt";
			this.mnuWidth5pt.Click += new System.EventHandler(this.mnuWidth5pt_Click);
			// 
			// mnuWidthCust
			// 
			this.mnuWidthCust.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mnuWidthCust.Name = "mnuWidthCust";
			this.mnuWidthCust.Size = new System.Drawing.Size(100, 23);
			this.mnuWidthCust.Text = "Custom width...";
			this.mnuWidthCust.Click += new System.EventHandler(this.mnuWidthCust_Click);
			this.mnuWidthCust.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mnuWidthCust_KeyDown);
			// 
			// mnuArrows
			// 
			this.mnuArrows.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuArrows.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuArrowStart,
            this.mnuArrowEnd,
            this.mnuArrowBoth,
            this.mnuArrowNone});
			this.mnuArrows.Image = ((System.Drawing.Image)(resources.GetObject("mnuArrows.Image")));
			this.mnuArrows.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuArrows.Name = "mnuArrows";
			this.mnuArrows.Size = new System.Drawing.Size(29, 22);
			this.mnuArrows.Text = "Arrows";
			this.mnuArrows.ToolTipText = "Arrows";
			// 
			// mnuArrowStart
			// 
			this.mnuArrowStart.Name = "mnuArrowStart";
			this.mnuArrowStart.Size = new System.Drawing.Size(137, 22);
			this.mnuArrowStart.Text = "End arrow";
			this.mnuArrowStart.Click += new System.EventHandler(this.mnuArrowStart_Click);
			// 
			// mnuArrowEnd
			// 
			this.mnuArrowEnd.Name = "mnuArrowEnd";
			this.mnuArrowEnd.Size = new System.Drawing.Size(137, 22);
			this.mnuArrowEnd.Text = "Start arrow";
			this.mnuArrowEnd.Click += new System.EventHandler(this.mnuArrowEnd_Click);
			// 
			// mnuArrowBoth
			// 
			this.mnuArrowBoth.Name = "mnuArrowBoth";
			this.mnuArrowBoth.Size = new System.Drawing.Size(137, 22);
			this.mnuArrowBoth.Text = "Both arrows";
			this.mnuArrowBoth.Click += new System.EventHandler(this.mnuArrowBoth_Click);
			// 
			// mnuArrowNone
			// 
			this.mnuArrowNone.Name = "mnuArrowNone";
			this.mnuArrowNone.Size = new System.Drawing.Size(137, 22);
			this.mnuArrowNone.Text = "None";
			this.mnuArrowNone.Click += new System.EventHandler(this.mnuArrowNone_Click);
			// 
			// mnuShadow
			// 
			this.mnuShadow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuShadow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.leftToolStripMenuItem,
            this.rightToolStripMenuItem,
            this.topToolStripMenuItem,
            this.bottomToolStripMenuItem});
			this.mnuShadow.Image = ((System.Drawing.Image)(resources.GetObject("mnuShadow.Image")));
			this.mnuShadow.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuShadow.Name = "mnuShadow";
			this.mnuShadow.Size = new System.Drawing.Size(29, 22);
			this.mnuShadow.Text = "Shadow";
			// 
			// leftToolStripMenuItem
			// 
			this.leftToolStripMenuItem.CheckOnClick = true;
			this.leftToolStripMenuItem.Name = "leftToolStripMenuItem";
			this.leftToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.leftToolStripMenuItem.Text = "Left";
			this.leftToolStripMenuItem.Click += new System.EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// rightToolStripMenuItem
			// 
			this.rightToolStripMenuItem.CheckOnClick = true;
			this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
			this.rightToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.rightToolStripMenuItem.Text = "Right";
			this.rightToolStripMenuItem.Click += new System.EventHandler(this.rightToolStripMenuItem_Click);
			// 
			// topToolStripMenuItem
			// 
			this.topToolStripMenuItem.CheckOnClick = true;
			this.topToolStripMenuItem.Name = "topToolStripMenuItem";
			this.topToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.topToolStripMenuItem.Text = "Top";
			this.topToolStripMenuItem.Click += new System.EventHandler(this.topToolStripMenuItem_Click);
			// 
			// bottomToolStripMenuItem
			// 
			this.bottomToolStripMenuItem.CheckOnClick = true;
			this.bottomToolStripMenuItem.Name = "bottomToolStripMenuItem";
			this.bottomToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.bottomToolStripMenuItem.Text = "Bottom";
			this.bottomToolStripMenuItem.Click += new System.EventHandler(this.bottomToolStripMenuItem_Click);
			// 
			// toolStrip3
			// 
			this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopyToClip,
            this.mnuCapture,
            this.mnuWindow,
            this.mnuSelect,
            this.mnuCrop,
            this.mnuClearDrawing});
			this.toolStrip3.Location = new System.Drawing.Point(0, 50);
			this.toolStrip3.Name = "toolStrip3";
			this.toolStrip3.Size = new System.Drawing.Size(200, 25);
			this.toolStrip3.TabIndex = 2;
			this.toolStrip3.Text = "toolStrip3";
			this.toolStrip3.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip3_ItemClicked);
			// 
			// mnuCopyToClip
			// 
			this.mnuCopyToClip.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuCopyToClip.Image = ((System.Drawing.Image)(resources.GetObject("mnuCopyToClip.Image")));
			this.mnuCopyToClip.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuCopyToClip.Name = "mnuCopyToClip";
			this.mnuCopyToClip.Size = new System.Drawing.Size(23, 22);
			this.mnuCopyToClip.Tag = "#Command_CopyToClip";
			this.mnuCopyToClip.Text = "Copy to clipboard";
			// 
			// mnuCapture
			// 
			this.mnuCapture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuCapture.Image = ((System.Drawing.Image)(resources.GetObject("mnuCapture.Image")));
			this.mnuCapture.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuCapture.Name = "mnuCapture";
			this.mnuCapture.Size = new System.Drawing.Size(23, 22);
			this.mnuCapture.Tag = "#Command_CaptureScreen";
			this.mnuCapture.Text = "Capture screen";
			// 
			// mnuWindow
			// 
			this.mnuWindow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuWindow.Image = ((System.Drawing.Image)(resources.GetObject("mnuWindow.Image")));
			this.mnuWindow.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuWindow.Name = "mnuWindow";
			this.mnuWindow.Size = new System.Drawing.Size(23, 22);
			this.mnuWindow.Tag = "#Command_CaptureWindow";
			this.mnuWindow.Text = "Capture Window";
			// 
			// mnuSelect
			// 
			this.mnuSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuSelect.Image = ((System.Drawing.Image)(resources.GetObject("mnuSelect.Image")));
			this.mnuSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuSelect.Name = "mnuSelect";
			this.mnuSelect.Size = new System.Drawing.Size(23, 22);
			this.mnuSelect.Tag = "Command_Selection";
			this.mnuSelect.Text = "Select area (S)";
			this.mnuSelect.Click += new System.EventHandler(this.mnuSelect_Click);
			// 
			// mnuCrop
			// 
			this.mnuCrop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuCrop.Image = ((System.Drawing.Image)(resources.GetObject("mnuCrop.Image")));
			this.mnuCrop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuCrop.Name = "mnuCrop";
			this.mnuCrop.Size = new System.Drawing.Size(23, 22);
			this.mnuCrop.Tag = "#Command_Crop";
			this.mnuCrop.Text = "Crop (C)";
			// 
			// mnuClearDrawing
			// 
			this.mnuClearDrawing.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuClearDrawing.Image = ((System.Drawing.Image)(resources.GetObject("mnuClearDrawing.Image")));
			this.mnuClearDrawing.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuClearDrawing.Name = "mnuClearDrawing";
			this.mnuClearDrawing.Size = new System.Drawing.Size(23, 22);
			this.mnuClearDrawing.Tag = "#Command_Delete";
			this.mnuClearDrawing.Text = "Clear drawing";
			// 
			// toolStrip2
			// 
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCursor,
            this.ctlMove,
            this.mnuUndo,
            this.mnuZoomIn,
            this.mnuZoomOut});
			this.toolStrip2.Location = new System.Drawing.Point(0, 25);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(200, 25);
			this.toolStrip2.TabIndex = 1;
			this.toolStrip2.Text = "toolStrip2";
			this.toolStrip2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip2_ItemClicked);
			// 
			// mnuCursor
			// 
			this.mnuCursor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuCursor.Image = ((System.Drawing.Image)(resources.GetObject("mnuCursor.Image")));
			this.mnuCursor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuCursor.Name = "mnuCursor";
			this.mnuCursor.Size = new System.Drawing.Size(23, 22);
			this.mnuCursor.Tag = "Command_Hit";
			this.mnuCursor.Text = "Select object (P)";
			// 
			// ctlMove
			// 
			this.ctlMove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ctlMove.Image = ((System.Drawing.Image)(resources.GetObject("ctlMove.Image")));
			this.ctlMove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ctlMove.Name = "ctlMove";
			this.ctlMove.Size = new System.Drawing.Size(23, 22);
			this.ctlMove.Tag = "Command_Move";
			this.ctlMove.Text = "Move";
			// 
			// mnuUndo
			// 
			this.mnuUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuUndo.Image = ((System.Drawing.Image)(resources.GetObject("mnuUndo.Image")));
			this.mnuUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuUndo.Name = "mnuUndo";
			this.mnuUndo.Size = new System.Drawing.Size(23, 22);
			this.mnuUndo.Tag = "#Command_Undo";
			this.mnuUndo.Text = "Undo (Ctrl+Z,Alt+Bksp)";
			// 
			// mnuZoomIn
			// 
			this.mnuZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("mnuZoomIn.Image")));
			this.mnuZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuZoomIn.Name = "mnuZoomIn";
			this.mnuZoomIn.Size = new System.Drawing.Size(23, 22);
			this.mnuZoomIn.Tag = "Command_ZoomIn";
			this.mnuZoomIn.Text = "Zoom in";
			// 
			// mnuZoomOut
			// 
			this.mnuZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mnuZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("mnuZoomOut.Image")));
			this.mnuZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mnuZoomOut.Name = "mnuZoomOut";
			this.mnuZoomOut.Size = new System.Drawing.Size(23, 22);
			this.mnuZoomOut.Tag = "Command_ZoomOut";
			this.mnuZoomOut.Text = "Zoom out";
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctlSize,
            this.toolStripStatusLabel1,
            this.ctlBitmapSize,
            this.toolStripStatusLabel2,
            this.ctlBitmapPosition});
			this.statusStrip1.Location = new System.Drawing.Point(200, 351);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(599, 22);
			this.statusStrip1.TabIndex = 4;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// ctlSize
			// 
			this.ctlSize.Name = "ctlSize";
			this.ctlSize.Size = new System.Drawing.Size(0, 17);
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(30, 17);
			this.toolStripStatusLabel1.Text = "Size:";
			// 
			// ctlBitmapSize
			// 
			this.ctlBitmapSize.AutoSize = false;
			this.ctlBitmapSize.Name = "ctlBitmapSize";
			this.ctlBitmapSize.Size = new System.Drawing.Size(60, 17);
			this.ctlBitmapSize.Text = "Size";
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(56, 17);
			this.toolStripStatusLabel2.Text = "Location:";
			// 
			// ctlBitmapPosition
			// 
			this.ctlBitmapPosition.AutoSize = false;
			this.ctlBitmapPosition.Name = "ctlBitmapPosition";
			this.ctlBitmapPosition.Size = new System.Drawing.Size(80, 17);
			this.ctlBitmapPosition.Text = "Position";
			this.ctlPanel.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.pnlToolbars.ResumeLayout(false);
			this.pnlToolbars.PerformLayout();
			this.toolStrip5.ResumeLayout(false);
			this.toolStrip5.PerformLayout();
			this.toolStrip4.ResumeLayout(false);
			this.toolStrip4.PerformLayout();
			this.toolStrip3.ResumeLayout(false);
			this.toolStrip3.PerformLayout();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
		/// <summary>
		/// Text of the version file next to the executable, or empty when that file is missing;
		/// versionCheck compares the download with it and Command_About displays it.
		/// </summary>
		public string htmlVersion = "";
		public string htmlVersionWWW = "";
		/// <summary>
		/// updateFile is appended to this base to form the address that versionCheck downloads.
		/// </summary>
		public string updateUri = "http://updates.example/";
		public string updateFile = "captureka_version.html";

		public frmCapIt() {
			// InitializeComponent must run first, because the wiring below attaches to controls it
			// creates.
			InitializeComponent();
			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			gkh = new globalKeyboardHook();
			gkh.HookedKeys.Add(Keys.Snapshot);
			gkh.KeyDown += gkh_KeyDown;
			gkh.KeyUp += gkh_KeyUp;
			ctlPanel.SizeChanged += ctlPanel_SizeChanged;

			// Starting minimised lets frmCapIt_SizeChanged move the window to the tray.
			this.WindowState = FormWindowState.Minimized;

			capture.CaptureDone += capture_CaptureDone;
			this.ctlPanelDraw.OnObjectSelected += ctlPanelDraw_OnObjectSelected;
			// Gives the property grid a reference to the canvas it edits.
			this.ctlPpg.DrawPanel = this.ctlPanelDraw;

			string sWwwVersion = Path.GetDirectoryName(Application.ExecutablePath);
			sWwwVersion = Path.Combine(sWwwVersion, updateFile);
			if (File.Exists(sWwwVersion)) {
				htmlVersion = File.ReadAllText(sWwwVersion);
			}

			// Interval of 5000 ms; tmr_Elapsed stops the timer, so the check runs once.
			tmr = new System.Timers.Timer(5000);
			tmr.Elapsed += tmr_Elapsed;
			tmr.Start();
		}

		/// <summary>
		/// Asks the system proxy settings which address to use. GetProxy returns the destination
		/// itself when no proxy applies, so only a different result installs a WebProxy with the
		/// logged-on user's credentials. The download is asynchronous and finishes in
		/// wc_OpenReadCompleted.
		/// </summary>
		private void versionCheck() {
			WebClient wc = new WebClient();
			IWebProxy iwp = WebRequest.GetSystemWebProxy();
			Uri locUri = new Uri(updateUri + updateFile);
			Uri iUri = iwp.GetProxy(locUri);
			if (!iUri.Equals(locUri)) {
				wc.Proxy = new WebProxy(iUri);
				wc.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
			}
			wc.OpenReadCompleted += wc_OpenReadCompleted;
			wc.OpenReadAsync(new Uri(updateUri + updateFile));
		}

		/// <summary>
		/// Reads the whole response as text and compares it exactly with htmlVersion, so any
		/// difference at all, whitespace included, shows the notice. Reading Result when the
		/// request failed throws, and the empty catch keeps a failed check silent.
		/// </summary>
		void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e) {
			try {
				if (e.Error == null || string.IsNullOrEmpty(e.Error.Message)) {
					using (StreamReader sr = new StreamReader(e.Result)) {
						htmlVersionWWW = sr.ReadToEnd();
					}
					if (htmlVersionWWW != htmlVersion) {
						cE.Info("New version of Captureka! is available at updates.example.@NEW_VERSION", "New version available@NEW_VERSION_CAPTION");
					}
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// The grid shows the selection only when it is Drawable; otherwise it is cleared.
		/// </summary>
		void ctlPanelDraw_OnObjectSelected(object sender, EventArgs e) {
			if (this.ctlPanelDraw.CurrentSelection != null) {
				if (this.ctlPanelDraw.CurrentSelection.Drawable) {
					this.ctlPpg.SelectedObject = this.ctlPanelDraw.CurrentSelection;
					return;
				}
			}
			this.ctlPpg.SelectedObject = null;
		}

		/// <summary>
		/// For WM_COPYDATA, LParam points to a CopyDataStruct whose lpData is read as a
		/// null-terminated UTF-16 path. Paths that do not exist are ignored. A load failure shows
		/// an error, but the window is still restored. WM_COPYDATA is not passed to the base class;
		/// every other message is.
		/// </summary>
		protected override void WndProc(ref Message m) {
			switch (m.Msg) {
				case WM_COPYDATA:
					Win32.CopyDataStruct cds = (Win32.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(Win32.CopyDataStruct));
					var fileName = Marshal.PtrToStringUni(cds.lpData);
					if (File.Exists(fileName)) {
						try {
							load(fileName);
						} catch (Exception) {
							cE.Error("Error reading image@ERR_IMAGE", "Error@ERROR");
						}
						restoreWindow();
					}
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void capture_CaptureDone(object sender, EventArgs e) {
			// Region mode: the rectangle spans the two points the overlay recorded, and a zero or
			// negative size returns early with the canvas unchanged.
			if (capit.frmCapture.eCaptureMode.region == captureMode) {
				Rectangle r = cE.Rectangle(capture.ptStart, capture.ptEnd);
				if (r.Size.Height <= 0 || r.Size.Width <= 0)
					return;
				Bitmap bmp = new Bitmap(r.Size.Width, r.Size.Height);

				using (Graphics g = Graphics.FromImage(bmp)) {
					g.CopyFromScreen(cE.LeftTop(r), new Point(0, 0), r.Size);
				}
				this.ctlPanelDraw.BackgroundImage = bmp;
				this.ctlPanelDraw.Size = r.Size;
			} else if (captureMode == frmCapture.eCaptureMode.window) {
				// Window mode: the window under the final overlay point is copied through a memory
				// DC into a bitmap the size of its window rectangle.
				POINT pLocation = new POINT(capture.ptEnd.X, capture.ptEnd.Y);

				IntPtr hWnd = WinAPI.WindowFromPoint(pLocation);
				IntPtr hDc = WinAPI.GetDC(hWnd);

				RECT wndBounds;
				WinAPI.GetWindowRect(new HandleRef(this, hWnd), out wndBounds);

				IntPtr hDcMem = WinAPI.CreateCompatibleDC(hDc);
				IntPtr hBmp = WinAPI.CreateCompatibleBitmap(hDc, wndBounds.Width, wndBounds.Height);
				if (hBmp != IntPtr.Zero) {
					// The old bitmap is selected back before DeleteDC, so hBmp is no longer held
					// by the DC when Bitmap.FromHbitmap builds a managed Bitmap from it and
					// DeleteObject frees the GDI handle.
					IntPtr hBmpOld = WinAPI.SelectObject(hDcMem, hBmp);
					WinAPI.BitBlt(hDcMem, 0, 0, wndBounds.Width, wndBounds.Height, hDc, 0, 0, (int)TernaryRasterOperations.SRCCOPY);
					WinAPI.SelectObject(hDcMem, hBmpOld);
					WinAPI.DeleteDC(hDcMem);
					this.ctlPanelDraw.BackgroundImage = Bitmap.FromHbitmap(hBmp);
					WinAPI.DeleteObject(hBmp);
					this.ctlPanelDraw.Size = this.ctlPanelDraw.BackgroundImage.Size;
				} else {
					WinAPI.DeleteDC(hDcMem);
				}
				WinAPI.ReleaseDC(hWnd, hDc);
			}

			// Both modes drop the previous annotations, show the window, and force a collection so
			// the replaced bitmap is released sooner. Centring runs last, once the panel has its
			// restored size.
			ctlPanelDraw.RemoveAllOps();
			restoreWindow();
			GC.Collect();

			adjustPanelDrawLocation();
		}

		private void restoreWindow() {
			// Zoom is multiplied by 1, so the factor is unchanged, but the Zoom setter still runs.
			Command_Zoom(1f);
			showWindow(FormWindowState.Maximized);
			this.Invalidate();
			BringToFront();
		}

		void gkh_KeyUp(object sender, KeyEventArgs e) {
		}

		/// <summary>
		/// Centres the canvas in ctlPanel along each axis where it is smaller, using integer
		/// division. For example, a 599x351 panel with a 523x184 canvas gives offsets (38, 83).
		/// Along an axis where the canvas is larger, the offset is 0 and scrolling starts at the
		/// origin.
		/// </summary>
		private void adjustPanelDrawLocation() {
			int leftOffs = 0;
			int topOffs = 0;
			if (ctlPanelDraw.Size.Width < ctlPanel.Size.Width) {
				leftOffs = (ctlPanel.Size.Width - ctlPanelDraw.Size.Width) / 2;
			}
			if (ctlPanelDraw.Size.Height < ctlPanel.Size.Height) {
				topOffs = (ctlPanel.Size.Height - ctlPanelDraw.Size.Height) / 2;
			}

			this.ctlPanelDraw.Location = new Point(leftOffs, topOffs);
		}

		private void ctlPanel_SizeChanged(object sender, EventArgs e) {
			adjustPanelDrawLocation();
		}

		/// <summary>
		/// The first show, from Application.Run, only creates the window, which goes to the tray.
		/// Under Mono, mapping it there leaves an empty frame of it on the screen.
		/// </summary>
		protected override void SetVisibleCore(bool value) {
			// Once the handle exists, later calls pass value through unchanged, so Show() in
			// showWindow displays the form normally.
			if (!IsHandleCreated) {
				CreateHandle();
				value = false;
			}
			base.SetVisibleCore(value);
		}

		protected override void OnClosing(CancelEventArgs e) {
			// Without gClosing, the close is cancelled and minimising sends the window to the tray
			// through frmCapIt_SizeChanged. A real close removes the keyboard hook and tray icon
			// before the base handling runs.
			if (!gClosing) {
				e.Cancel = true;
				WindowState = FormWindowState.Minimized;
			} else {
				gkh.unhook();
				ctlNotify.Visible = false;
				base.OnClosing(e);
			}
		}

		void gkh_KeyDown(object sender, KeyEventArgs e) {
			// Ctrl+Snapshot grabs the full screen, Ctrl+Shift+Snapshot grabs a window, and any
			// other combination, Shift alone included, starts a region capture.
			if (gkh.bCtrl && !gkh.bShift) {
				Command_CaptureScreen();
			} else if (gkh.bShift && gkh.bCtrl) {
				Command_CaptureWindow();
			} else {
				Command_Capture();
			}
		}

		void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			// Stopping first makes this a one-shot check.
			tmr.Stop();
			versionCheck();
		}

		private void tmr_Tick(object sender, EventArgs e) {
		}

		public void Command_Capture() {
			command_Capture(frmCapture.eCaptureMode.region);
		}

		public void Command_CaptureWindow() {
			command_Capture(frmCapture.eCaptureMode.window);
		}

		/// <summary>
		/// The form is minimised and hidden before the overlay opens. The result arrives later
		/// through CaptureDone, and FileDirty is set even if no capture follows.
		/// </summary>
		private void command_Capture(frmCapture.eCaptureMode mode) {
			captureMode = mode;
			WindowState = FormWindowState.Minimized;
			this.Hide();
			this.Invalidate();
			this.FileDirty = true;
			capture.ShowCapture(mode);
		}

		public void Command_CaptureScreen() {
			FormWindowState currState = this.WindowState;
			this.Invalidate();
			this.FileDirty = true;

			// SM_CXSCREEN and SM_CYSCREEN give the primary monitor's size, and the copy starts at
			// screen origin (0,0).
			Size s = new Size(WinAPI.GetSystemMetrics(WinAPI.SystemMetric.SM_CXSCREEN), WinAPI.GetSystemMetrics(WinAPI.SystemMetric.SM_CYSCREEN));
            
			Bitmap bmp = new Bitmap(s.Width, s.Height);
			using (Graphics g = Graphics.FromImage(bmp)) {
				g.CopyFromScreen(new Point(0, 0), new Point(0), s);
			}
            
			this.ctlPanelDraw.BackgroundImage = bmp;
			this.ctlPanelDraw.Size = s;
			ctlPanelDraw.RemoveAllOps();

			// A minimised window comes back maximised; otherwise its current state is kept.
			showWindow((currState == FormWindowState.Minimized) ? FormWindowState.Maximized : currState);
			this.Invalidate();
			BringToFront();
			GC.Collect();
		}

		private void mnuSelect_Click(object sender, EventArgs e) {
			Command_Selection();
		}

		public void Command_Selection() {
			opToDo = eGraphOp.selection;
			ctlPanelDraw.RemoveSelection();
		}

		public void Command_About() {
			new capit.frmAbout() { Description = htmlVersion }.ShowDialog();
		}

		/// <summary>
		/// Converts a point on the zoomed control into bitmap coordinates by passing 1/Zoom to
		/// cE.Multiply. At Zoom 1.25 the factor is 0.8.
		/// </summary>
		private Point adjustLoc(MouseEventArgs e) {
			return cE.Multiply(e.Location, 1f / ctlPanelDraw.Zoom);
		}

		private Point adjustLoc(Point location) {
			return cE.Multiply(location, 1f / ctlPanelDraw.Zoom);
		}

		/// <summary>
		/// Each press creates a fresh operation of kind opToDo. The tool rectangle starts as a
		/// single point in bitmap coordinates.
		/// </summary>
		private void handleMouseDown(Point location) {
			ctlPanelDraw.CurrentOp = GraphOp.GraphOpCreate(opToDo);
			if (ctlPanelDraw.CurrentOp.Op != eGraphOp.none) {
				ctlPanelDraw.DrawToolRect(adjustLoc(location), adjustLoc(location), RectTracker.DrawMode.start);
			}
		}

		private void handleMouseMove(Point location) {
			// The rectangle is stretched from the operation's StartPoint while dragging, except
			// for none and hit. The status bar refreshes on every move.
			if (ctlPanelDraw.CurrentOp.Op != eGraphOp.none && ctlPanelDraw.CurrentOp.Op != eGraphOp.hit) {
				ctlPanelDraw.DrawToolRect(ctlPanelDraw.CurrentOp.StartPoint, adjustLoc(location), RectTracker.DrawMode.draw);
			}
			this.showStatusText();
		}

		private void handleMouseUp(Point location) {
			// Keeps a reference to the operation before its Op is reset below. Finished operations
			// other than hit and resize are passed to SetHitted; hit and resize only repaint.
			GraphOp res = ctlPanelDraw.CurrentOp;
			if (ctlPanelDraw.CurrentOp.Op != eGraphOp.none) {
				ctlPanelDraw.DrawToolRect(adjustLoc(location), adjustLoc(location), RectTracker.DrawMode.end);
				if (ctlPanelDraw.CurrentOp.Op != eGraphOp.hit && ctlPanelDraw.CurrentOp.Op != eGraphOp.resize) {
					ctlPanelDraw.SetHitted(res);
				} else {
					ctlPanelDraw.InvalidateCurrentOp();
				}
			}
			// Resetting Op to none makes later moves without a press draw nothing.
			ctlPanelDraw.CurrentOp.Op = eGraphOp.none;
		}

		private void handleDoubleClick(Point location) {
			// In hit mode with nothing selected, a press and release at the clicked point run a
			// hit test first. Any resulting selection is then repainted and passed to SetHitted
			// again.
			if (opToDo == eGraphOp.hit) {
				if (ctlPanelDraw.CurrentSelection == null || ctlPanelDraw.CurrentSelection.Op == eGraphOp.none) {
					handleMouseDown(location);
					handleMouseUp(location);
				}
			}
			if(ctlPanelDraw.CurrentSelection != null) {
				ctlPanelDraw.InvalidateCurrentOp();
				ctlPanelDraw.SetHitted(ctlPanelDraw.CurrentSelection);
			}
		}

		public void showStatusText() {
			if (ctlPanelDraw.BackgroundImage != null) {
				// Shows the bitmap's pixel size, for example "523x184px", and the mouse position
				// converted to bitmap coordinates.
				this.ctlBitmapSize.Text = string.Format("{0}x{1}px", this.ctlPanelDraw.BackgroundImage.Size.Width, this.ctlPanelDraw.BackgroundImage.Size.Height);
			}
			if (!ctlPanelDraw.IsDisposed) {
				Point location = adjustLoc(ctlPanelDraw.PointToClient(Control.MousePosition));
				this.ctlBitmapPosition.Text = string.Format("[{0}, {1}]px", location.X, location.Y);
			}
		}

		#region canvas event handlers
		private void ctlPanelDraw_MouseDown(object sender, MouseEventArgs e) {
			// A right-button press starts no operation, but move and release still run.
			if (e.Button == MouseButtons.Right)
				return;
			handleMouseDown(e.Location);
		}

		private void ctlPanelDraw_MouseMove(object sender, MouseEventArgs e) {
			handleMouseMove(e.Location);
		}

		private void ctlPanelDraw_MouseUp(object sender, MouseEventArgs e) {
			handleMouseUp(e.Location);
		}

		private void ctlPanelDraw_DoubleClick(object sender, EventArgs e) {
			handleDoubleClick(ctlPanelDraw.PointToClient(Control.MousePosition));
		}
		#endregion

		public void Command_Delete() {
			// Removes only the selected operation when one exists; otherwise it asks before
			// removing every annotation.
			if (ctlPanelDraw.CurrentSelection != null && ctlPanelDraw.CurrentSelection.Op != eGraphOp.none) {
				ctlPanelDraw.RemoveOp(ctlPanelDraw.CurrentSelection);
			} else {
				if (cE.Question("Really delete whole image?@DEL_IMAGE", "Question@QUEST")) {
					ctlPanelDraw.RemoveAllOps();
					this.FileDirty = true;
				}
			}
		}

		public void Command_Crop() {
			ctlPanelDraw.Crop();
			this.FileDirty = true;
		}

		public void Command_Line() {
			ctlPanelDraw.RemoveSelection();
			opToDo = eGraphOp.line;
			this.FileDirty = true;
		}

		public void Command_RectangleFill() {
			ctlPanelDraw.RemoveSelection();
			opToDo = eGraphOp.rectangleFill;
			this.FileDirty = true;
		}

		public void Command_Rectangle() {
			ctlPanelDraw.RemoveSelection();
			opToDo = eGraphOp.rectangle;
			this.FileDirty = true;
		}

		public void Command_Ellipse() {
			ctlPanelDraw.RemoveSelection();
			opToDo = eGraphOp.ellipse;
			this.FileDirty = true;
		}

		/// <summary>
		/// The chosen colour and its alpha become the pen for new operations. The currently hit
		/// operation, if any, has only its colour changed.
		/// </summary>
		public void Command_Color() {
			if (frmColorDialog.ShowDialog() == DialogResult.OK) {
				ctlPanelDraw.CurrentPen.color = frmColorDialog.Color;
				ctlPanelDraw.CurrentPen.aplha = frmColorDialog.Color.A;
				GraphOp currSel = ctlPanelDraw.Hitted();
				if (currSel != null) {
					currSel.Pen.color = frmColorDialog.Color;
					ctlPanelDraw.Invalidate();
				}
			}
		}

		public void Command_ColorBack() {
			if (frmColorDialog.ShowDialog() == DialogResult.OK) {
				ctlPanelDraw.CurrentPen.backgroundColor = frmColorDialog.Color;
				ctlPanelDraw.CurrentPen.aplha = frmColorDialog.Color.A;
				GraphOp currSel = ctlPanelDraw.Hitted();
				if (currSel != null) {
					currSel.Pen.backgroundColor = frmColorDialog.Color;
					ctlPanelDraw.Invalidate();
				}
			}
		}

		public void Command_Hit() {
			opToDo = eGraphOp.hit;
		}

		public void Command_Move() {
			opToDo = eGraphOp.move;
		}

		/// <summary>
		/// Extensions are compared case-insensitively. ".cap" saves the serialized drawing, ".jpg"
		/// saves JPEG, and every other extension, ".png" included, saves PNG; "shot.JPG", for
		/// example, is written as JPEG.
		/// </summary>
		public void Command_Save() {
			SaveFileDialog sfd = new SaveFileDialog();
			string cap_file_ext = "cap";
			sfd.Filter = string.Format("Captureka Files (*.{0})|*.{0}|JPEG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png", cap_file_ext);
			sfd.DefaultExt = cap_file_ext;
			sfd.OverwritePrompt = true;
			if (sfd.ShowDialog() == DialogResult.OK) {
				if (string.Compare(Path.GetExtension(sfd.FileName), "." + cap_file_ext, true) == 0) {
					ctlPanelDraw.SaveSerialized(sfd.FileName);
				} else {
					Bitmap bmp = ctlPanelDraw.DrawToBitmap();
					bmp.Save(sfd.FileName, string.Compare(Path.GetExtension(sfd.FileName), ".jpg", true) == 0 ? ImageFormat.Jpeg : ImageFormat.Png);
				}
				FileDirty = false;
			}
		}

		/// <summary>
		/// ".cap" files replace the drawing through LoadSerialized. Any other file clears the
		/// annotations and becomes the background image. Exceptions reach the caller, and both
		/// callers report them.
		/// </summary>
		private void load(string sFile) {
			string cap_file_ext = "cap";
			if (string.Compare(Path.GetExtension(sFile), "." + cap_file_ext, true) == 0) {
				ctlPanelDraw.LoadSerialized(sFile);
				this.FileDirty = true;
			} else {
				ctlPanelDraw.RemoveAllOps();
				ctlPanelDraw.LoadBackground(sFile);
				this.FileDirty = true;
			}
		}

		public void Command_Load() {
			OpenFileDialog ofd = new OpenFileDialog();
			string cap_file_ext = "cap";
			ofd.Filter = string.Format("Captureka Files (*.{0})|*.{0}|JPEG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png", cap_file_ext);
			ofd.DefaultExt = cap_file_ext;
			// Read errors show a message box instead of propagating.
			if (ofd.ShowDialog() == DialogResult.OK) {
				try {
					load(ofd.FileName);
				} catch (Exception) {
					cE.Error("Error reading image@ERR_IMAGE", "Error@ERROR");
				}
			}
		}

		public void Command_Undo() {
			ctlPanelDraw.RemoveLast();
			this.FileDirty = true;
		}

		/// <summary>
		/// 1.25 and 0.8 are reciprocals, so zooming in and then out returns to the previous factor,
		/// apart from float rounding.
		/// </summary>
		public void Command_ZoomIn() {
			Command_Zoom(1.25f);
		}

		public void Command_ZoomOut() {
			Command_Zoom(0.8f);
		}

		public void Command_Zoom(float zoom) {
			this.ctlPanelDraw.Zoom *= zoom;
		}

		public void Command_Shade() {
			opToDo = eGraphOp.shade;
			this.FileDirty = true;
		}

		public void Command_BW() {
			opToDo = eGraphOp.BW;
			this.FileDirty = true;
		}

		private void ctlNotify_DoubleClick(object sender, EventArgs e) {
			showWindow(FormWindowState.Maximized);
		}

		/// <summary>
		/// Shows the window from the tray in the given state. Under Mono, Show() raises SizeChanged
		/// with the minimised state the window manager still reports, so frmCapIt_SizeChanged is
		/// kept out while it runs; otherwise it hides the window again.
		/// </summary>
		private void showWindow(FormWindowState state) {
			SizeChanged -= frmCapIt_SizeChanged;
			this.WindowState = state;
			Show();
			SizeChanged += frmCapIt_SizeChanged;
		}

		/// <summary>
		/// Minimising shows the tray icon, shows the 500 ms balloon on the first occasion only, and
		/// hides the window. Normal state hides the tray icon; maximised leaves it as it is.
		/// </summary>
		private void frmCapIt_SizeChanged(object sender, EventArgs e) {
			if (WindowState == FormWindowState.Minimized) {
				ctlNotify.Visible = true;
				if (showNotifyTooltip) {
					ctlNotify.ShowBalloonTip(500);
				}
				showNotifyTooltip = false;
				Hide();
			} else {
				if (WindowState == FormWindowState.Normal) {
					ctlNotify.Visible = false;
				}
			}
		}

		/// <summary>
		/// A toolbar button is checked only when its Tag equals the name exactly. Names arrive
		/// without '#', so '#'-tagged one-shot buttons never stay checked, while tool modes such as
		/// Command_Hit do. GetMethod finds public methods only, so an unmatched or private name
		/// invokes nothing, but the check marks are still updated.
		/// </summary>
		private void invokeHandler(string method) {
			foreach (var t in this.toolStrip1.Items) {
				checkTool(method, t);
			}
			foreach (var t in this.toolStrip2.Items) {
				checkTool(method, t);
			}
			foreach (var t in this.toolStrip3.Items) {
				checkTool(method, t);
			}
			foreach (var t in this.toolStrip4.Items) {
				checkTool(method, t);
			}
			foreach (var t in this.toolStrip5.Items) {
				checkTool(method, t);
			}

			var m = this.GetType().GetMethod(method);
			if (m != null)
				m.Invoke(this, null);

			adjustPanelDrawLocation();
			showStatusText();
		}

		private static void checkTool(string method, object tool) {
			// Only ToolStripButtons are touched; drop-down buttons keep their state.
			if (tool is ToolStripButton) {
				var tb = tool as ToolStripButton;
				if (tb.Tag != null) {
					tb.Checked = (tb.Tag.ToString() == method);
				} else {
					tb.Checked = false;
				}
			}
		}

		private void frmCapIt_KeyDown(object sender, KeyEventArgs e) {
			// Each test compares Control.ModifierKeys for equality, so the listed modifiers must
			// be the only ones held, except for M, Delete and Escape, which ignore modifiers.
			// Ctrl+C is tested separately and matches none of the branches below it.
			if (e.KeyCode == Keys.C && Control.ModifierKeys == Keys.Control) {
				invokeHandler("Command_CopyToClip");
				e.Handled = true;
			}
			if (e.KeyCode == Keys.C && Control.ModifierKeys == Keys.Shift) {
				invokeHandler("Command_Ellipse");
				e.Handled = true;
			} else if (e.KeyCode == Keys.S && Control.ModifierKeys == Keys.Control) {
				invokeHandler("Command_Save");
				e.Handled = true;
			} else if (e.KeyCode == Keys.O && Control.ModifierKeys == Keys.Control) {
				invokeHandler("Command_Load");
				e.Handled = true;
			} else if (e.KeyCode == Keys.P && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Hit");
				e.Handled = true;
			} else if (e.KeyCode == Keys.S && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Selection");
				e.Handled = true;
			} else if (e.KeyCode == Keys.L && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Line");
				e.Handled = true;
			} else if (e.KeyCode == Keys.C && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Crop");
				e.Handled = true;
			} else if (e.KeyCode == Keys.T && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Text");
				e.Handled = true;
			} else if (e.KeyCode == Keys.R && Control.ModifierKeys == Keys.None) {
				invokeHandler("Command_Rectangle");
				e.Handled = true;
			} else if (e.KeyCode == Keys.R && Control.ModifierKeys == Keys.Shift) {
				invokeHandler("Command_RectangleFill");
				e.Handled = true;
			} else if (e.KeyCode == Keys.M) {
				invokeHandler("Command_Move");
				e.Handled = true;
			} else if ((e.KeyCode == Keys.Z && Control.ModifierKeys == Keys.Control) || (e.KeyCode == Keys.Back && Control.ModifierKeys == Keys.Alt)) {
				invokeHandler("Command_Undo");
				e.Handled = true;
			} else if (e.KeyCode == Keys.Delete) {
				invokeHandler("Command_Delete");
				e.Handled = true;
			} else if (e.KeyCode == Keys.Escape) {
				e.Handled = true;
				// Escape first clears a selection and returns to hit mode; with nothing selected,
				// it closes, which only minimises unless gClosing is set.
				if (ctlPanelDraw.CurrentSelection != null && ctlPanelDraw.CurrentSelection.Op != eGraphOp.none) {
					ctlPanelDraw.RemoveSelection();
					invokeHandler("Command_Hit");
				} else {
					this.Close();
				}
			} else if (e.KeyCode == Keys.F4 && e.Alt && e.Control) {
				invokeHandler("Command_Close");
				e.Handled = true;
			}
		}

		public void Command_New() {
			// The dialog opens with 100x100 filled in. The white 32-bit ARGB bitmap is built
			// before the offer to save the current work, and it replaces the canvas whether or not
			// that save happens.
			imageProp ip = new imageProp() {
				Height = 100,
				Width = 100
			};
			capit.frmNew f = new frmNew(ip);
			if (f.ShowDialog() == DialogResult.OK) {
				Bitmap bmp = new Bitmap((int)ip.Width, (int)ip.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				try {
					g.FillRectangle(Brushes.White, 0, 0, bmp.Width, bmp.Height);
				} finally {
					g.Dispose();
				}
				if (this.FileDirty && cE.Question("You draw something. Do you want to save your work?@SAVE_WORK", "Save File@SAVE_FILE")) {
					this.Command_Save();
				}
				this.FileDirty = true;
				this.ctlPanelDraw.RemoveAllOps();
				this.Command_Zoom(1f);
				this.ctlPanelDraw.BackgroundImage = bmp;
				this.ctlPanelDraw.Size = bmp.Size;
			}
		}

		public void Command_CopyToClip() {
			Bitmap bmp = ctlPanelDraw.DrawToBitmap();
			Clipboard.SetData(DataFormats.Bitmap, bmp);
		}

		public void Command_Close() {
			// Setting gClosing before Close lets OnClosing really close and unhook.
			gClosing = true;
			this.Close();
		}

		public void Command_Text() {
			ctlPanelDraw.RemoveSelection();
			opToDo = eGraphOp.text;
		}
        
		private void mnuWidth1pt_Click(object sender, EventArgs e) {
			Command_SetWidth1();
		}
		/// <summary>
		/// Private, so invokeHandler's GetMethod cannot reach it; only the 1pt menu item calls it.
		/// </summary>
		private void Command_SetWidth1() {
			if (ctlPanelDraw.CurrentOp == null) {
				return;
			}
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.width, 1);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuWidth2pt_Click(object sender, EventArgs e) {
			if (ctlPanelDraw.CurrentOp == null) {
				return;
			}
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.width, 2);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuWidth5pt_Click(object sender, EventArgs e) {
			if (ctlPanelDraw.CurrentOp == null) {
				return;
			}
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.width, 5);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuWidthCust_Click(object sender, EventArgs e) {
			float width;
			// The text is parsed with the current culture. Anything that is not a number, such as
			// the initial "Custom width..." text, is ignored.
			if (ctlPanelDraw.CurrentOp == null || !float.TryParse(mnuWidthCust.Text, out width)) {
				return;
			}
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.width, width);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuWidthCust_KeyDown(object sender, KeyEventArgs e) {
			// Enter in the box applies the width without a click.
			if (e.KeyCode == Keys.Enter) {
				mnuWidthCust_Click(sender, e);
			}
		}

		private void mnuArrowStart_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.arrows, Arrows.start);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuArrowEnd_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.arrows, Arrows.end);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void mnuArrowBoth_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.arrows, Arrows.startend);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		/// <summary>
		/// Combines the four check marks into flags, so Left and Bottom checked gives Shadow.left |
		/// Shadow.bottom, and none checked gives Shadow.none. CheckOnClick has already toggled the
		/// clicked item when its Click handler calls this.
		/// </summary>
		private Shadow getShadow() {
			Shadow s = Shadow.none;
			if (leftToolStripMenuItem.Checked) {
				s |= Shadow.left;
			}
			if (rightToolStripMenuItem.Checked) {
				s |= Shadow.right;
			}
			if (topToolStripMenuItem.Checked) {
				s |= Shadow.top;
			}
			if (bottomToolStripMenuItem.Checked) {
				s |= Shadow.bottom;
			}
			return s;
		}

		private void leftToolStripMenuItem_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.shadow, getShadow());
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void rightToolStripMenuItem_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.shadow, getShadow());
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void topToolStripMenuItem_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.shadow, getShadow());
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void bottomToolStripMenuItem_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.shadow, getShadow());
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			this.routeToolClick(e);
		}

		/// <summary>
		/// Nothing is routed in the designer. Only string Tags are used, and every '#' in them is
		/// removed before the name goes to invokeHandler.
		/// </summary>
		private void routeToolClick(ToolStripItemClickedEventArgs e) {
			if (this.DesignMode) {
				return;
			}
			if (e.ClickedItem.Tag != null && e.ClickedItem.Tag is string) {
				invokeHandler(e.ClickedItem.Tag.ToString().Replace("#", ""));
			}
		}

		private void mnuArrowNone_Click(object sender, EventArgs e) {
			ctlPanelDraw.SetCurrentsProperty(GraphOpProperties.arrows, Arrows.none);
			ctlPanelDraw.InvalidateCurrentOp();
		}

		private void toolStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			this.routeToolClick(e);
		}

		private void toolStrip3_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			this.routeToolClick(e);
		}

		private void toolStrip4_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			this.routeToolClick(e);
		}

		private void toolStrip5_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			this.routeToolClick(e);
		}

		private void ctlPpg_OnValueChanged(object sender, EventArgs e) {
			// Repaints the edited operation after each property grid change.
			this.ctlPanelDraw.InvalidateCurrentOp();
		}
	}
}
