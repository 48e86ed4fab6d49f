/*
 * Declares winspool.drv entry points for opening, closing and enumerating printers and for writing
 * printer data. It also checks whether the current Windows identity is in the built-in
 * Administrators role. The static int and uint fields carry FixedAddressValueType, so each keeps
 * one fixed address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

internal class NativeMethods
{
	[FixedAddressValueType]
	internal static int globalInt1;

	[FixedAddressValueType]
	internal static int globalInt2;

	[FixedAddressValueType]
	internal static uint globalUInt1;

	[FixedAddressValueType]
	internal static uint globalUInt2;

	[FixedAddressValueType]
	internal static uint globalUInt3;

	[FixedAddressValueType]
	internal static int globalInt3;

	[FixedAddressValueType]
	internal static int globalInt4;

	[DllImport("winspool.drv", CharSet = CharSet.Auto)]
	public static extern uint SetPrinterDataW(IntPtr hPrinter, string pValueName, uint Type, IntPtr pData, uint cbData);

	/// <summary>
	/// A nonzero return means success, and the handle written to phPrinter must later be released
	/// with ClosePrinter.
	/// </summary>
	[DllImport("winspool.drv", SetLastError = true)]
	public static extern uint OpenPrinterW([MarshalAs(UnmanagedType.LPWStr)] string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

	[DllImport("winspool.drv", SetLastError = true)]
	public static extern uint ClosePrinter(IntPtr hPrinter);

	[DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern uint EnumPrintersW(uint Flags, string Name, uint Level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsAdministrator()
	{
		// Under UAC a non-elevated token of an administrator account reports false here.
		return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
	}
}
