using System;
using System.Windows.Forms;
using System.Drawing;

namespace capit
{
		public class ctlImageCombo : ComboBox
		{

			public ctlImageCombo()
				: base()
			{
				Images = new System.Windows.Forms.ImageList();
				// OwnerDrawFixed is required for DrawItem to fire, and it gives every item the
				// same height.
				this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
				this.DrawItem += new DrawItemEventHandler(ctlImageCombo_DrawItem);
			}
			public System.Windows.Forms.ImageList Images { get; set; }

			void ctlImageCombo_DrawItem(object sender, DrawItemEventArgs e)
			{
				// Index is -1 when there is no item to draw, for example when the list is empty.
				if (e.Index < 0)
					return;
				object displayValue = this.Items[e.Index];
				string displayText = displayValue != null ? displayValue.ToString() : "";

				// Set brush based on whether or not item is selected
				Brush textColor = Brushes.Black;
				if ((e.State & DrawItemState.Selected) > 0)
				{
					e.Graphics.FillRectangle(Brushes.SteelBlue, e.Bounds);
					textColor = Brushes.White;
				}
				else
				{
					e.Graphics.FillRectangle(Brushes.White, e.Bounds);
				}

				// Draw image
				int itemLeft = e.Bounds.X;
				// Images are matched to items by position; items beyond the image count are drawn
				// as text only, starting at the left edge.
				if (this.Images != null && e.Index < Images.Images.Count)
				{
					// Each read of Images.Images[] is a new copy, so it is read once and disposed.
					Image image = Images.Images[e.Index];
					e.Graphics.DrawImage(image, itemLeft, e.Bounds.Y);
					// Text starts 3 px past the image. For example, a 16 px image at X=0 puts the
					// text at 19.
					itemLeft += image.Width + 3;
					image.Dispose();
				}

				// Draw text
				if (!String.IsNullOrEmpty(displayText))
					e.Graphics.DrawString(displayText, this.Font, textColor, new Point(itemLeft, e.Bounds.Y));
			}

		}


}
