/*
 * After the MMC snap-in installer runs, this writes the assembly version, a flag to hide the
 * actions pane and a localized description under the snap-in's registry key. The key is built from
 * the GUID in CMiroLin's SnapInSettings attribute.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	[RunInstaller(true)]
	public class InstallUtilSupport : SnapInInstaller
	{
		protected override void OnAfterInstall(IDictionary savedState)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "InstallUtilSupport.cpp", 27, "Entering InstallUtilSupport::OnAfterInstall" );

			// The key name depends on the Guid in the SnapInSettings attribute of CMiroLin;
			// if that type or attribute is absent, this line throws and the install fails.
			SnapInSettingsAttribute sia = (SnapInSettingsAttribute )(Assembly.GetExecutingAssembly().GetType("DalroTo.DotPrint.MiroLin.CMiroLin")).GetCustomAttributes(typeof(SnapInSettingsAttribute), false)[0];
			// The default Guid.ToString() format has no braces, so the key paths add them, giving
			// "FX:{guid}".
			String sID = sia.Guid.ToString();
			String sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + sID + "}", "Version",  sVersion);
			// A string argument makes SetValue store "1" as a string value, not a DWORD.
			Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + sID + "}", "SuppressActionsPane", "1");

			TPLocal.SetCurrentUICulture(false);
			//Initialize resources
			if(!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
			{
				// Throwing here fails the install, but the Version and SuppressActionsPane values
				// are already written.
				throw(new Exception("Localization failed!"));
			}

			// This is written last and only after localization succeeds, so the description uses
			// the culture set above.
			Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + sID + "}", "Description", LocalizedResources.GetString("MMCModulDescription"));
		}

	}

}
