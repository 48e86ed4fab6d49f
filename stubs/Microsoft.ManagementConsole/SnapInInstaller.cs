// Stand-in for the MMC 3.0 SDK's installer: registers each snap-in of the installed assembly under
// HKLM\SOFTWARE\Microsoft\MMC\SnapIns\FX:{guid} (its name and type), then lets the installer's
// own steps (OnAfterInstall) run; uninstalling removes that key with all the values in it.
using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace Microsoft.ManagementConsole
{
	public class SnapInInstaller : Installer
	{
		public override void Install(IDictionary stateSaver)
		{
			foreach (Type type in GetType().Assembly.GetTypes())
			{
				SnapInSettingsAttribute settings = (SnapInSettingsAttribute)Attribute.GetCustomAttribute(type, typeof(SnapInSettingsAttribute));
				if (settings == null)
					continue;
				string key = @"HKEY_LOCAL_MACHINE\" + SnapInKey(settings);
				Registry.SetValue(key, "NameString", settings.DisplayName);
				Registry.SetValue(key, "Type", type.AssemblyQualifiedName);
			}
			base.Install(stateSaver);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			foreach (Type type in GetType().Assembly.GetTypes())
			{
				SnapInSettingsAttribute settings = (SnapInSettingsAttribute)Attribute.GetCustomAttribute(type, typeof(SnapInSettingsAttribute));
				if (settings != null)
					Registry.LocalMachine.DeleteSubKeyTree(SnapInKey(settings), false);
			}
		}

		static string SnapInKey(SnapInSettingsAttribute settings)
		{
			return @"SOFTWARE\Microsoft\MMC\SnapIns\FX:" + settings.Guid.ToString("B");
		}
	}
}
