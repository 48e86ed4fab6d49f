using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	/// <summary>
	/// Panel whose background shades from Control at the top to ControlDark at the bottom, read
	/// from the system colours on every paint.
	/// </summary>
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
				// Repaints at once so the change shows without waiting for another invalidation.
				Invalidate();
			}
		}

		public GradientPanel()
		{
			bool flag = false;
			try
			{
				base.DoubleBuffered = true;
				gradientEnabled = true;
				flag = true;
			}
			finally
			{
				if (!flag)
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
				Color controlDark = SystemColors.ControlDark;
				Color control = SystemColors.Control;
				LinearGradientBrush linearGradientBrush = new LinearGradientBrush(base.ClientRectangle, control, controlDark, LinearGradientMode.Vertical);
				Rectangle clientRectangle = base.ClientRectangle;
				// Painted after base.OnPaint, so the gradient covers the plain background fill.
				e.Graphics.FillRectangle(linearGradientBrush, clientRectangle);
				if (linearGradientBrush != null)
				{
					((System.IDisposable)linearGradientBrush).Dispose();
				}
			}
		}
	}
}
