using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using Microsoft.ManagementConsole;
using Xunit;

namespace DalroTo.Tests
{
	// Send configuration from the dashboard: targets picked in the directory (stubs/directory, started here on a free
	// port), groups expanded, the source's settings written to each target. The servers are restored afterwards.
	[Collection("console")]
	public class SendConfigurationTests : IDisposable
	{
		readonly ConsoleFixture console;
		readonly string[] servers = { "localhost", "PRINTSRV1", "PRINTSRV2" };
		readonly object[][] before;
		ScopeNode node;

		public SendConfigurationTests(ConsoleFixture fixture)
		{
			console = fixture;
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Environment.SetEnvironmentVariable("DALROTO_LDAP", "LDAP://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/DC=dalroto,DC=test");
			free.Stop();
			Directory("start.sh");
			before = servers.Select(Settings).ToArray();
		}

		public void Dispose()
		{
			for (int i = 0; i < servers.Length; i++)
				Restore(servers[i], before[i]);
			Directory("stop.sh");
			// removed, so that a later test gets a machine node of its own
			console.Console.Invoke(() => console.Console.Trigger(node, node.ActionsPaneItems.First()));
			console.WaitFor(() => !console.Console.RootNode.Children.Contains(node));
		}

		static void Directory(string script)
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			string state = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("DALROTO_SERVER_STATE")), "directory");
			ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(bin, "..", "stubs", "directory", script) + "\" \"" + state + "\"") { UseShellExecute = false };
			// slapd fails to listen under test.sh's host-name wrapper
			start.EnvironmentVariables.Remove("LD_PRELOAD");
			Process.Start(start).WaitForExit();
		}

		// spooler flags, tracking status as stored, licence server, its port and URL, ThinShare status, connection string
		static object[] Settings(string server)
		{
			LicenseServerAddress licence = new LicenseServerHelper(server).GetLicenseServerAddress();
			return new object[] { new WMISpoolerFlags(server).GetSpoolerFlagsValue(), WMITrackingHelper.GetTrackingStatus(server, true), licence.address, licence.port, licence.mngntUrl,
				new ThinShareHelper(server).GetThinShareSettings(), WMITrackingHelper.GetTrackingConnectionString(server) };
		}

		static void Restore(string server, object[] settings)
		{
			new WMISpoolerFlags(server).SetSpoolerFlagsValue((int)settings[0]);
			WMITrackingHelper.SetTrackingStatus(server, (int)settings[1], true);
			new LicenseServerHelper(server).SetLicenseServerAddress((string)settings[2], (ushort)settings[3], (string)settings[4]);
			new ThinShareHelper(server).SetThinShareSettings((uint)settings[5]);
			new WMITracking(server).SetConnectionString(((string)settings[6]).TrimEnd(';'));
		}

		// Acts on a modal dialog once it shows, and again until it has closed: an act while it opens can be lost.
		void Answer(string type, Action<Form> act)
		{
			Form dialog = null;
			console.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type && f.Visible)) != null);
			console.WaitFor(() =>
			{
				if (dialog.Visible)
					act(dialog);
				return !dialog.Visible;
			});
		}

		// Source changed: operational log only, tracking on with an SQL login, another licence server, ThinShare on;
		// sent to the directory group PrintServers (PRINTSRV2 through the nested BranchServers) and OLDSRV9; the
		// password prompt answered with the given password, or cancelled when it is null.
		bool sent;

		void Send(string password)
		{
			new WMISpoolerFlags("localhost").SetSpoolerFlagsValue(2);
			WMITrackingHelper.SetTrackingStatus("localhost", 2, true);
			new WMITracking("localhost").SetConnectionString("Data Source=SQLSRV2;Initial Catalog=Tracking;User ID=tracker");
			new LicenseServerHelper("localhost").SetLicenseServerAddress("LICSRV", 4006, "http://LICSRV:4004/fw");
			new ThinShareHelper("localhost").SetThinShareSettings(1);
			TPPrintControl2 dashboard = console.ShowDashboard(node = console.AddMachine("localhost"));

			console.Console.Invoke(() => dashboard.BeginInvoke(new MethodInvoker(() => { dashboard.SendConfiguration(); sent = true; })));
			Answer("DsObjectPicker", picker =>
			{
				foreach (ListViewItem item in ConsoleFixture.Field<ListView>(picker, "listObjects").Items)
					item.Selected = item.Text == "PrintServers" || item.Text == "OLDSRV9";
				ConsoleFixture.Field<Button>(picker, "btnOk").PerformClick();
			});
			Answer("TrackingPasswordDlg", dialog =>
			{
				ConsoleFixture.Descendants(dialog).OfType<TextBox>().Single().Text = password ?? "";
				((Button)(password == null ? dialog.CancelButton : dialog.AcceptButton)).PerformClick();
			});
		}

		[Fact]
		public void TheGroupsServersGetTheSettingsAndTheComputerThatDoesNotAnswerIsNamed()
		{
			Send("s3cret");
			console.WaitFor(() => console.Messages.Any(m => m.StartsWith("The configuration could not be sent")));

			Assert.Equal("The configuration could not be sent to all computers.\nOLDSRV9\n", console.Messages.Last());
			object[] source = Settings("localhost");
			Assert.Equal(new object[] { 2, 2, "LICSRV", (ushort)4006, "http://LICSRV:4004/fw", 1u }, source.Take(6));
			foreach (string target in new[] { "PRINTSRV1", "PRINTSRV2" })
				Assert.Equal(source.Take(6), Settings(target).Take(6));
			Assert.StartsWith((string)source[6], (string)Settings("PRINTSRV2")[6]);
		}

		[Fact]
		public void ACancelledPasswordPromptSendsNothingAndReportsNothing()
		{
			int shown = console.Messages.Count;
			Send(null);
			console.WaitFor(() => sent);

			Assert.Equal(shown, console.Messages.Count);
			for (int i = 1; i < servers.Length; i++)
				Assert.Equal(before[i], Settings(servers[i]));
		}
	}
}
