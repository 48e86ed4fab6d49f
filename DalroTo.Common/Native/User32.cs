/*
 * Declares user32 calls and message numbers for getting or setting a window's font and borrowing a
 * window's device context.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
	public class User32
	{
		public const uint WM_PAINT = 0x000F;
		public const int WM_SETFONT = 0x0030;
		public const int WM_GETFONT = 0x0031;

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Each DC it returns must go back through ReleaseDC with the same window handle.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
	}
}
