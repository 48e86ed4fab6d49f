/*
 * Installs each snap-in with Mono's installutil in a child process, checks the values it wrote
 * under the snap-in's MMC registry key against the assembly's version and its own description
 * resource, then runs the snap-in's installer uninstall and expects the key gone. The registry is
 * the one the console fixture points to a fresh temporary folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using Xunit;

namespace DalroTo.Tests
{
	// Installing a snap-in assembly with installutil, as users do.
	[Collection("console")]
	public class InstallerTests
	{
		public InstallerTests(ConsoleFixture fixture) { }

		[Theory]
		[InlineData("MiroLin.dll", "{39c6c983-6a4a-4714-9185-45b7f5d7ec1a}", "DalroTo.DotPrint.MiroLin.Localization")]
		[InlineData("TPConnectMMC.dll", "{5b5d04ae-0f62-436d-b28f-3403dbccecfc}", "DalroTo.DotPrint.TPConnectMMC.TPConnectMMC")]
		public void InstallWritesTheSnapInsValuesAndUninstallRemovesThem(string assembly, string guid, string resources)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly);
			// a name, not a path: installutil reads a leading '/' as an option
			Process installutil = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + assembly) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
			string output = installutil.StandardOutput.ReadToEnd();
			installutil.WaitForExit();
			// installutil's output is the failure message, so a failed install shows its log.
			Assert.True(installutil.ExitCode == 0, output);

			string keyName = @"SOFTWARE\Microsoft\MMC\SnapIns\FX:" + guid;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName);
			Assembly snapIn = Assembly.LoadFrom(path);
			Assert.Equal(snapIn.GetName().Version.ToString(), key.GetValue("Version"));
			Assert.Equal("1", key.GetValue("SuppressActionsPane"));
			// The description is read from the snap-in's own resources, so the test follows
			// whatever text it ships.
			string description = new ResourceManager(resources, snapIn).GetString("MMCModulDescription");
			Assert.False(string.IsNullOrEmpty(description));
			Assert.Equal(description, key.GetValue("Description"));

			// Mono's installutil cannot uninstall; README calls the snap-in's installer itself
			Installer installer = (Installer)Activator.CreateInstance(snapIn.GetTypes().Single(t => t.Name == "InstallUtilSupport"));
			// An empty state is passed; the key must be gone entirely, not merely emptied.
			installer.Uninstall(new Hashtable());
			Assert.Null(Registry.LocalMachine.OpenSubKey(keyName));
		}
	}
}
