/*
 * Holds the drawing settings of one shape (colours, width, style, arrows, shadow, font) and hands
 * out GDI+ pens and brushes built from them. Colours are hidden from XML serialization and stored
 * through integer ARGB properties, and the font is stored as family, size and style. Each Get
 * method keeps one cached pen or brush and builds a new one only when the cached one no longer
 * matches the current settings, so callers should fetch it at draw time rather than keep it. Clone
 * copies most settings into a new instance whose caches start empty.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

namespace capit
{
	public class DrawPen
	{
		private Font font;
		private Pen pen, penSel, penBorder;
		private Brush brush, backgroundBrush, borderBrush, shadeBrush;

		[XmlIgnore]
		public Color		color { get; set; }
		[XmlIgnore]
		public Color		backgroundColor{ get; set; }
		[XmlIgnore]
		public Color		shadeColor{ get; set; }
		[XmlIgnore]
		public Color		borderColor{ get; set; }
		
		/// <summary>
		/// XmlSerializer writes this int in place of color; Color.Red round-trips as -65536
		/// (0xFFFF0000).
		/// </summary>
		public int			colorSER		{ get { return color.ToArgb(); } set { color = Color.FromArgb(value); } }
		public int			backgroundColorSER { get { return backgroundColor.ToArgb(); } set { backgroundColor = Color.FromArgb(value); } }
		public int			borderColorSER { get { return borderColor.ToArgb(); } set { borderColor = Color.FromArgb(value); } }

		public float		width { get; set; }
		public float		aplha { get; set; }
		public PenType		style { get; set; }
		public PenType		backgroundStyle { get; set; }
		public Arrows		arrows { get; set; }
		public Shadow		shadow { get; set; }

		/// <summary>
		/// Starts true so the first read of Font builds it from the defaults below.
		/// </summary>
		bool    fontDirty	= true;
		string  fontFamily	= "Segoe UI";
		float   fontSize	= 14;
		FontStyle fontStyl	= FontStyle.Bold;
   
		/// <summary>
		/// The Font getter rebuilds the font from family, size and style when any of them has
		/// changed, then clears the flag. The setter copies those three parts out and clears the
		/// flag, so they are what gets serialized.
		/// </summary>
		[XmlIgnore]
		public Font Font { get { if (fontDirty || font == null) { font = new Font(FontFamily, FontSize, FontStyl, GraphicsUnit.Point); fontDirty = false; } return font; } set { font = value; fontFamily = font.FontFamily.Name; fontSize = font.Size; fontStyl = font.Style; fontDirty = false; } }

		public string FontFamily { get { return fontFamily; } set { fontFamily = value; fontDirty = true;} }
		public float FontSize { get { return fontSize; } set { fontSize = value; fontDirty = true;} }
		public FontStyle FontStyl { get { return fontStyl; } set { fontStyl = value; fontDirty = true;} }
		

		public DrawPen()
		{
			arrows		= Arrows.end;
			aplha		= 1.0f; // alpha 0.0-1.0
            
            color		= Color.Red;
			width		= 2;
            style		= PenType.SolidColor ;
			backgroundStyle = PenType.SolidColor;
			 
            backgroundColor = Color.Transparent;
            penSel		= new Pen(Color.LightGray, 1);

			// Alpha 100 of 255 makes the light gray shade about 39% opaque.
			shadeColor	= Color.FromArgb(100, Color.FromArgb(200, 200, 200));
			shadow		= Shadow.bottom;
		}


		//========================================================
		public Brush GetBrush()
		{
			// For any other style no brush is built here and the cached one, possibly null, is
			// returned.
			if (style == PenType.SolidColor)
			{
				SolidBrush solidBrush = (SolidBrush)brush;
				if ((solidBrush == null) || (solidBrush.Color != color))
					brush = new SolidBrush(color);
			}
			return brush;
		}

		public Brush GetBackgroundBrush()
		{
			if (backgroundStyle == PenType.SolidColor)
			{
				SolidBrush solidBrush = (SolidBrush)backgroundBrush;
				if ((solidBrush == null) || (solidBrush.Color != backgroundColor))
					backgroundBrush = new SolidBrush(backgroundColor);
			}
			return backgroundBrush;
		}


		public Brush GetShadeBrush()
		{
			SolidBrush solidBrush = (SolidBrush)shadeBrush;
			if ((solidBrush == null) || (solidBrush.Color != shadeColor))
				shadeBrush = new SolidBrush(shadeColor);
			return shadeBrush;
		}

		public Brush GetBorderBrush()
		{
			SolidBrush solidBrush = (SolidBrush)borderBrush;
			if ((solidBrush == null) || (solidBrush.Color != borderColor))
				borderBrush = new SolidBrush(borderColor);
			return borderBrush;
		}
		

		public Pen GetBorderPen()
		{
			// Rebuilt when either the border colour or the width changes; borders use the same
			// width as the main line.
			if ((penBorder == null) || (penBorder.Color != borderColor || penBorder.Width != width ))
                penBorder = new Pen(borderColor, width);
			
			return penBorder;
		}
		
		[XmlIgnore]
		public Pen PenSel
		{
			get
			{
				return penSel;
			}
			set
			{
				penSel = value;
			}
		}

		public Pen GetPen()
		{
			// The replaced pen is disposed, so a Pen returned by an earlier call must not be used
			// after color, width or style changes.
			if (pen == null || pen.Color != color || pen.Width != width || pen.PenType != style)
			{
				if (pen != null)
					pen.Dispose();
				pen = new Pen(new SolidBrush(color), width);
			}
			
			return pen;
		}

		/// <summary>
		/// Only the listed members are copied; border and shade colours and backgroundStyle come
		/// from the constructor defaults. Font goes through its setter, so the clone shares the same
		/// Font instance.
		/// </summary>
		public DrawPen Clone()
		{
			return new DrawPen() {  width = width, 
									style = style, 
									color = color,
									backgroundColor = backgroundColor,
									aplha = aplha,
									arrows = arrows,
									shadow = shadow,
									Font = Font, 
								};
		}
	}
}
