/*
 * Supplies the Win32 common-control constants and InitCommonControlsEx import used to register and
 * message the IP address control. The static constructor fills every public field before first
 * use.
 */
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
	public class ComCtl32
	{
		public static string WC_IPADDRESS;

		public static uint ICC_INTERNET_CLASSES;
		public static uint WM_REFLECT;
		public static uint IPM_CLEARADDRESS;
		public static uint IPM_SETADDRESS;
		public static uint IPM_GETADDRESS;
		public static uint IPM_SETRANGE;
		public static uint IPM_SETFOCUS;
		public static uint IPM_ISBLANK;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct INITCOMMONCONTROLSEX
		{
			/// <summary>
			/// Callers set this to the struct's size, 8 bytes.
			/// </summary>
			public uint dwSize;
			public uint dwICC;
		}

		/// <summary>
		/// Returns false on failure. SetLastError lets Marshal.GetLastWin32Error read the cause.
		/// </summary>
		[DllImport("ComCtl32.dll", SetLastError = true)]
		public static extern bool InitCommonControlsEx([In, MarshalAs (UnmanagedType.Struct)] ref INITCOMMONCONTROLSEX lpInitCtrls);

		static ComCtl32()
		{
			ICC_INTERNET_CLASSES = 0x00000800;
			WC_IPADDRESS = "SysIPAddress32";
			WM_REFLECT = 0x2000;
			// Each IPM message is WM_USER (0x0400) plus an offset from 100 to 105, so
			// IPM_CLEARADDRESS is 0x0464.
			IPM_CLEARADDRESS = (0x0400 + 100);
			IPM_SETADDRESS = (0x0400 + 101);
			IPM_GETADDRESS = (0x0400 + 102);
			IPM_SETRANGE = (0x0400 + 103);
			IPM_SETFOCUS = (0x0400 + 104);
			IPM_ISBLANK = (0x0400 + 105);
		}
	}
}
