namespace Dalroto.DotPrint.TPConnectMMC
{
    using System;
    using System.Collections;
    using System.Configuration.Install;
    using System.ComponentModel;
    using System.Reflection;
    using Microsoft.ManagementConsole;
    using Microsoft.Win32;
    using DalroTo.Common.Localization;
    /// <summary>
    /// This is an installer class which will be installed by installUtil
    /// for this assembly. This ensures the creation of the necessary
    /// registry entries to load this assembly as an MMC extension.
    /// </summary>
    [RunInstallerAttribute(true)]
    public class InstallUtilSupport : SnapInInstaller
    {
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // determine the GUID with which the snap-in is registered in MMC by
            // by querying the attributes of the snap-in class.
            Guid snapinGuid = ((Microsoft.ManagementConsole.SnapInSettingsAttribute)(Assembly.GetExecutingAssembly().GetType("Dalroto.DotPrint.TPConnectMMC.TPConnectMMC").GetCustomAttributes(typeof(Microsoft.ManagementConsole.SnapInSettingsAttribute), false)[0])).Guid;
            // and convert it to a string for the registry.
            string strSnapInGuid = snapinGuid.ToString();
            // The culture is set and resources are loaded before the localized description is
            // read. If loading fails, the install step stops before any of the three values is
            // written.
            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.TPConnectMMC.TPConnectMMC"))
            {
                throw new Exception("Localization failed!");
            }

            // ask reflection for the version number of the executed assembly
            string strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // and write that version number into the registry key which is reserved for the snap-in.
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + strSnapInGuid + "}",
                                    "Version",
                                    strVersion,
                                    RegistryValueKind.String);

            // Stored as the string "1", not as a DWORD.
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + strSnapInGuid + "}",
                       "SuppressActionsPane",
                       "1",
                       RegistryValueKind.String);

            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + strSnapInGuid + "}",
                       "Description",
                       LocalizedResources.GetString("MMCModulDescription"),
                       RegistryValueKind.String);
        }
    }

}
