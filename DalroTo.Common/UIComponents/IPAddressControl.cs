/*
 * A text box that reads and writes its text as an IP address, keeps the arrow keys for itself, and
 * resets its font to the stock GUI font on each paint. Reading Address parses Text and falls back
 * to IPAddress.None. Setting it writes only IPv4 or IPv6 values and clears the box otherwise.
 */
using System;
using System.Windows.Forms;
using System.Net;
using DalroTo.Common.Native;

namespace DalroTo.Common.UIComponents
{
	public class IPAddressControl : TextBox
	{

		public IPAddress Address
		{
			get
			{
				IPAddress ret;
				try
				{
					ret = IPAddress.Parse(Text);
					return ret;
				}
				catch (System.Exception e)
				{
					// Any parse failure, blank text included, is logged and turned into
					// IPAddress.None rather than thrown to the caller.
					Logging.DbgLog.GetInstance().Log(Logging.DbgLog.LogLevel.Error, "IPAddressControl.cpp", 43, "IPAddressControl get from text '{0}' failed: {1}", Text, e.Message);
					ret = IPAddress.None;
				}

				return ret;
			}
			set
			{
				if (value != null && value != IPAddress.None && (value.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || value.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6))
				{
					Text = value.ToString();
				}
				else
				{
					Logging.DbgLog.GetInstance().Log(Logging.DbgLog.LogLevel.Info, "IPAddressControl.cpp", 58, "IPAddressControl setting text not allowed from '{0}' fam {1}.", value, value != null ? (object)value.AddressFamily : null);
					Clear();
				}
			}
		}

		public bool IsBlank => Text.Length == 0;

		public IPAddressControl()
		{
			// If setting Text throws, the finally block disposes the half-built control before the
			// exception leaves the constructor.
			bool construct = false;
			try
			{
				Text = string.Empty;
				construct = true;
			}
			finally
			{
				if (!construct)
					Dispose(true);
			}
		}

		public void Clear()
		{
			this.Text = string.Empty;
			Refresh();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Masking with KeyCode drops modifiers, so Shift+Left is also kept as an input key.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
					return true;

				default:
					return base.IsInputKey(keyData);
			}
		}

		protected override void WndProc(ref Message msg)
		{
			if (msg.Msg == (int)User32.WM_PAINT)
			{
				IntPtr stockFont = Gdi32.GetStockObject(Gdi32.DEFAULT_GUI_FONT);
				IntPtr currentFont = User32.SendMessage(this.Handle, User32.WM_GETFONT, IntPtr.Zero, IntPtr.Zero);

				// WM_SETFONT is sent only when the fonts differ, and the lParam of 1 asks the
				// control to redraw.
				if (stockFont != currentFont)
				{
					IntPtr param = new IntPtr(1);
					User32.SendMessage(this.Handle, User32.WM_SETFONT, stockFont, param);
				}
			}
			base.WndProc(ref msg);
		}
	}
}
