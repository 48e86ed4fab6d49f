/*
 * Finds the highest .NET Framework version installed on the local machine and maps it to a
 * FrameworkVersion value. It reads the NDP setup keys in the registry and keeps the largest
 * version whose Install flag is set. IsFrameworkVersionCompatible then compares that value with a
 * required one. The class holds no state, so each check reads the registry again.
 */
using System;

using Microsoft.Win32;

using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	public class LocalVersion
	{
		/// <summary>
		/// Each "v" subkey gives a version from its own Version value, or else from its Full and
		/// then its Client profile subkey; the largest version wins. For example, v2.0.50727 with
		/// "2.0.50727.4927" and v4\Full with "4.8.04084", both with Install 1, give 4.8.4084 and so
		/// Net4_8.
		/// </summary>
		protected FrameworkVersion GetVersion()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RemoteVersionCheck.cpp", 47, "DalroTo::DotPrint::MiroLin::LocalVersion::GetVersion", new object[0]);
		    Version result = new Version("0.0.0.0");
		    // An empty machine name opens the local machine's registry.
		    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, "");
		    RegistryKey subKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\");
		    string[] subKeyNames = subKey.GetSubKeyNames();
		    foreach (string keyName in subKeyNames)
		    {
		        if (keyName.StartsWith("v"))
		        {
		            RegistryKey versionKey = subKey.OpenSubKey(keyName);
		            // Missing values come back as "", which the checks below treat as "not
		            // present".
		            string versionText = (string) versionKey.GetValue("Version", "");
		            string installValue = versionKey.GetValue("Install", "").ToString();
		            if (versionText == string.Empty)
		            {
		                // Full is tried first, and the loop stops at the first profile that has a
		                // Version; an existing profile also overwrites installValue, even when its
		                // Version is empty.
		                string[] profileNames = new string[] { "Full", "Client" };
		                for (int i = 0; i < profileNames.Length; i++)
		                {
		                    string name = profileNames[i];
		                    RegistryKey profileKey = versionKey.OpenSubKey(name);
		                    if (profileKey != null)
		                    {
		                        versionText = (string) profileKey.GetValue("Version", "");
		                        installValue = profileKey.GetValue("Install", "").ToString();
		                        profileKey.Close();
		                    }
		                    if (versionText != string.Empty)
		                    {
		                        break;
		                    }
		                }
		            }
		            versionKey.Close();
		            // A version counts only if its text is present and Install is neither missing
		            // nor "0".
		            if (!((versionText == string.Empty) || ((installValue == string.Empty) || (installValue == "0"))))
		            {
		                try
		                {
		                    // Text that Version cannot parse throws; the exception is logged and
		                    // that subkey is skipped.
		                    Version version = new Version(versionText);
		                    if (version > result)
		                    {
		                        result = version;
		                    }
		                }
		                catch (Exception exception)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RemoteVersionCheck.cpp", 109, "Framework check: Could not convert string to version object: '" + versionText + "'. " + exception + ". Ignoring...", new object[0]);
                        }
		            }
		        }
		    }
		    subKey.Close();
		    baseKey.Close();
		    // Minor versions not listed here, such as 2.1, and any major below 2 fall through to
		    // NotInstalled.
		    if ((result.Major == 2) && (result.Minor == 0))
		    {
		        return FrameworkVersion.Net2_0;
		    }
		    if ((result.Major == 3) && (result.Minor == 0))
		    {
		        return FrameworkVersion.Net3_0;
		    }
		    if ((result.Major == 3) && (result.Minor == 5))
		    {
		        return FrameworkVersion.Net3_5;
		    }
		    // 4.5 to 4.7.x replace 4.0 in place, so they count as 4.0.
		    if ((result.Major == 4) && (result.Minor < 8))
		    {
		        return FrameworkVersion.Net4_0;
		    }
		    if ((result.Major == 4) && (result.Minor == 8))
		    {
		        return FrameworkVersion.Net4_8;
		    }
		    if (result.Major > 4)
		    {
		        return FrameworkVersion.Net5_0orGreater;
		    }
		    return FrameworkVersion.NotInstalled;

		}

		public LocalVersion()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RemoteVersionCheck.cpp", 40, "DalroTo::DotPrint::MiroLin::LocalVersion::LocalVersion", new object[0]);

		}

		/// <summary>
		/// With exactMatch the mapped value must equal required; otherwise the test uses the
		/// underlying order of the FrameworkVersion values.
		/// </summary>
		public bool IsFrameworkVersionCompatible(FrameworkVersion required, bool exactMatch)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RemoteVersionCheck.cpp", 149, "DalroTo::DotPrint::MiroLin::LocalVersion::IsFrameworkVersionCompatible", new object[0]);
		    if (exactMatch)
			{
				return (GetVersion() == required);
			}
			return (GetVersion() >= required);
		}
	}
}
