/*
 * Declares the GDI call and constants used to get the stock GUI font and a device's vertical pixel
 * density.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
	public class Gdi32
	{
		public const int DEFAULT_GUI_FONT = 17;
		public const int LOGPIXELSY = 90;

		[DllImport("gdi32.dll")]
		public static extern IntPtr GetStockObject(int fnObject);

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
	}
}
