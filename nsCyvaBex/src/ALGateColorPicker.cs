using System;
using System.Drawing;
using System.Windows.Forms;

namespace nsCyvaBex
{
	/// <summary>
	/// A swatch showing a gate's color. Clicking it opens a color dialog; choosing a color, or
	/// setting Color from code, raises ColorChanged when the color differs from the one shown.
	/// </summary>
	public class ALGateColorPicker : System.Windows.Forms.UserControl
	{
		protected Color MyColor = Color.Black;

		public event EventHandler ColorChanged;
		protected void FireColorChanged()
		{
			if (ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}

		public ALGateColorPicker()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.DoubleBuffer, true);
			this.BorderStyle = BorderStyle.FixedSingle;
			this.Cursor = Cursors.Hand;
			this.Size = new Size(40, 20);
		}

		public Color Color
		{
			get{return MyColor;}
			set
			{
				if (value == MyColor) return;
				MyColor = value;
				Invalidate();
				FireColorChanged();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (SolidBrush Swatch = new SolidBrush(MyColor))
			{
				e.Graphics.FillRectangle(Swatch, this.ClientRectangle);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			using (ColorDialog Dialog = new ColorDialog())
			{
				Dialog.Color = MyColor;
				Dialog.FullOpen = true;
				if (Dialog.ShowDialog(this) == DialogResult.OK)
				{
					Color = Dialog.Color;
				}
			}
		}
	}
}
