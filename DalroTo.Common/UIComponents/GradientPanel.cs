/*
 * A panel that paints its whole client area with a vertical gradient, from the system control
 * color at the top to the darker control color at the bottom. The gradient is on by default and is
 * drawn after the base Panel painting. Setting GradientEnabled to false leaves only the base
 * painting.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	internal class GradientPanel : Panel
	{
		protected bool gradientEnabled;

		public bool GradientEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return gradientEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				gradientEnabled = value;
				// Invalidate queues a repaint, so the change shows without waiting for another
				// paint.
				Invalidate();
			}
		}

		public GradientPanel()
		{
			bool initSuccess = false;
			try
			{
				// Double buffering lets the gradient that fills the whole area repaint without
				// flicker.
				base.DoubleBuffered = true;
				gradientEnabled = true;
				initSuccess = true;
			}
			finally
			{
				if (!initSuccess)
				{
					Dispose(disposing: true);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (gradientEnabled)
			{
				LinearGradientBrush linearGradientBrush = new LinearGradientBrush(base.ClientRectangle, SystemColors.Control, SystemColors.ControlDark, LinearGradientMode.Vertical);
				e.Graphics.FillRectangle(linearGradientBrush, base.ClientRectangle);
				if (linearGradientBrush != null)
				{
					linearGradientBrush.Dispose();
				}
			}
		}
	}
}
