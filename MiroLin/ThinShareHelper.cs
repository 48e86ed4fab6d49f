using System;
using System.Runtime.InteropServices;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// ThinShare status of a server: kept in its registry, where a policy value wins over the
	/// local one, and pushed to the data of each of its printers.
	/// </summary>
	public class ThinShareHelper : WMIRegistry
	{
		private const int HKEY_LOCAL_MACHINE = unchecked((int)0x80000002);
		private const string ThinShareKey = @"SOFTWARE\DalroTo\ThinShare";
		private const string ThinSharePolicyKey = @"SOFTWARE\Policies\DalroTo\ThinShare";
		private const string ThinShareValue = "ThinShareStatus";
		private const uint PRINTER_ENUM_NAME = 8;
		private const uint REG_DWORD = 4;

		[StructLayout(LayoutKind.Sequential)]
		private struct PRINTER_INFO_1
		{
			public uint Flags;
			public IntPtr pDescription;
			public IntPtr pName;
			public IntPtr pComment;
		}

		public ThinShareHelper(string server) : base(server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ThinShareHelper.cpp", 30, "Entering ThinShareHelper::ThinShareHelper");
		}

		public uint GetThinShareSettings()
		{
			int value = GetRegDWORD(HKEY_LOCAL_MACHINE, ThinSharePolicyKey, ThinShareValue);
			if (value < 0)
			{
				value = GetRegDWORD(HKEY_LOCAL_MACHINE, ThinShareKey, ThinShareValue);
			}
			return value > 0 ? (uint)value : 0;
		}

		public void SetThinShareSettings(uint settings)
		{
			EnsurePathExists(HKEY_LOCAL_MACHINE, ThinShareKey);
			SetRegDWORD(HKEY_LOCAL_MACHINE, ThinShareKey, ThinShareValue, settings);
		}

		/// <summary>
		/// Icon text, name and value for the settings list, then the status (uint) and whether a
		/// policy sets it (bool).
		/// </summary>
		public object[] GetHumanReadableThinShareSettings()
		{
			uint status = GetThinShareSettings();
			bool setByPolicy = GetRegDWORD(HKEY_LOCAL_MACHINE, ThinSharePolicyKey, ThinShareValue) >= 0;
			return new object[] { "", LocalizedResources.GetString("STRING_Status"), LocalizedResources.GetString(status != 0 ? "STRING_on" : "STRING_off"), status, setByPolicy };
		}

		/// <summary>
		/// Writes the status into every printer of the server; returns how many took it.
		/// </summary>
		public uint ApplyThinShareSettingsToPrinters(bool value)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ThinShareHelper.cpp", 70, "Entering ThinShareHelper::ApplyThinShareSettingsToPrinters");
			string name = @"\\" + m_server;
			uint needed = 0;
			uint returned = 0;
			uint count = 0;
			NativeMethods.EnumPrintersW(PRINTER_ENUM_NAME, name, 1, IntPtr.Zero, 0, ref needed, ref returned);
			IntPtr printers = Marshal.AllocHGlobal((int)Math.Max(needed, 1));
			IntPtr data = Marshal.AllocHGlobal(4);
			try
			{
				if (NativeMethods.EnumPrintersW(PRINTER_ENUM_NAME, name, 1, printers, needed, ref needed, ref returned) == 0)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "ThinShareHelper.cpp", 82, "Could not list the printers of {0}: {1}", m_server, Marshal.GetLastWin32Error());
					return 0;
				}
				Marshal.WriteInt32(data, value ? 1 : 0);
				for (int i = 0; i < returned; i++)
				{
					PRINTER_INFO_1 info = (PRINTER_INFO_1)Marshal.PtrToStructure(printers + i * Marshal.SizeOf(typeof(PRINTER_INFO_1)), typeof(PRINTER_INFO_1));
					IntPtr printer;
					if (NativeMethods.OpenPrinterW(Marshal.PtrToStringUni(info.pName), out printer, IntPtr.Zero) == 0)
					{
						continue;
					}
					// ERROR_SUCCESS is 0
					if (NativeMethods.SetPrinterDataW(printer, ThinShareValue, REG_DWORD, data, 4) == 0)
					{
						count++;
					}
					NativeMethods.ClosePrinter(printer);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(printers);
				Marshal.FreeHGlobal(data);
			}
			return count;
		}

		/// <summary>
		/// The server's product version, packed one byte a part.
		/// </summary>
		public int GetRemoteVersion()
		{
			return new RemoteVersion(m_server).PackedVersion;
		}
	}
}
