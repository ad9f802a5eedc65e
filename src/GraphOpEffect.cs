using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace capit
{
	/// <summary>
	/// Redraws the part of the background image under its rectangle blurred (Shade) or grey
	/// (Black & White).
	/// </summary>
	public class GraphOpEffect : GraphOp
	{
		public enum EffectType
		{
			Blur,
			BW
		}

		public EffectType Effect { get; set; }

		public GraphOpEffect()
			: this(EffectType.Blur)
		{
		}

		public GraphOpEffect(EffectType effect)
		{
			Effect = effect;
			Op = (effect == EffectType.BW) ? eGraphOp.BW : eGraphOp.shade;
		}

		private static ColorMatrix grey = new ColorMatrix(new float[][] {
			new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
			new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
			new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
			new float[] { 0, 0, 0, 1, 0 },
			new float[] { 0, 0, 0, 0, 1 } });

		public override void Draw(Graphics gr, DrawingPanel panel)
		{
			if (panel.BackgroundImage == null)
				return;
			Rectangle rect = cE.Rectangle(StartPoint, EndPoint);
			rect.Intersect(new Rectangle(Point.Empty, panel.BackgroundImage.Size));
			if (rect.Width <= 0 || rect.Height <= 0)
				return;

			using (ImageAttributes attr = new ImageAttributes())
			{
				if (Effect == EffectType.BW)
				{
					attr.SetColorMatrix(grey);
					gr.DrawImage(panel.BackgroundImage, rect, rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel, attr);
					return;
				}
				// Edge pixels are mirrored, so scaling does not fade the border of the area. Only
				// for the blur: libgdiplus tiles an unscaled draw beyond its rectangle.
				attr.SetWrapMode(WrapMode.TileFlipXY);
				// Blur: shrink the area to an eighth and scale it back up smoothly.
				using (Bitmap small = new Bitmap(Math.Max(1, rect.Width / 8), Math.Max(1, rect.Height / 8)))
				{
					using (Graphics g = Graphics.FromImage(small))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBilinear;
						g.DrawImage(panel.BackgroundImage, new Rectangle(0, 0, small.Width, small.Height), rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel, attr);
					}
					InterpolationMode mode = gr.InterpolationMode;
					gr.InterpolationMode = InterpolationMode.HighQualityBilinear;
					gr.DrawImage(small, rect, 0, 0, small.Width, small.Height, GraphicsUnit.Pixel, attr);
					gr.InterpolationMode = mode;
				}
			}
		}
	}
}
