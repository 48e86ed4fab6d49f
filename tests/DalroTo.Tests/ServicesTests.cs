using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using Microsoft.ManagementConsole;
using Xunit;

namespace DalroTo.Tests
{
	// The services panel of the local server's dashboard: the list, and start, stop and restart as
	// its tasks and menus ask for them (TPPrintControl2.RequestServiceState 0, 1, 2). Each test
	// removes the machine again, so the next one to add it gets a fresh dashboard.
	[Collection("console")]
	public class ServicesTests : IDisposable
	{
		readonly ConsoleFixture console;
		readonly ScopeNode node;
		readonly TPPrintControl2 dashboard;
		readonly ListView services;

		public ServicesTests(ConsoleFixture fixture)
		{
			console = fixture;
			node = console.AddMachine("localhost");
			dashboard = console.ShowDashboard(node);
			services = ConsoleFixture.Field<ListView>(dashboard, "listView_Services");
		}

		public void Dispose() => console.Console.Invoke(() => console.Console.Trigger(node, node.ActionsPaneItems.OfType<Microsoft.ManagementConsole.Action>().First()));

		ListViewItem Row(string service) => services.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == service);

		// Selects the service's row and asks for the state change, as the Start/Stop/Restart tasks do.
		void Request(string service, int state)
		{
			console.Console.Invoke(() => Row(service).Selected = true);
			dashboard.BeginInvoke(new MethodInvoker(() => dashboard.RequestServiceState(state)));
		}

		// Waits for the dependent services dialog, returns the services it lists and answers Yes.
		string ConfirmDependents()
		{
			console.WaitFor(() => Application.OpenForms.OfType<DependentServicesDialog>().Any(f => f.Visible));
			return console.Console.Invoke(() =>
			{
				DependentServicesDialog dialog = Application.OpenForms.OfType<DependentServicesDialog>().First(f => f.Visible);
				dialog.BeginInvoke(new MethodInvoker(ConsoleFixture.Field<Button>(dialog, "button_Yes").PerformClick));
				return ConsoleFixture.Field<Label>(dialog, "label2").Text;
			});
		}

		// The local server's Win32_Service instance of the service, to set its state.
		static ManagementObject Service(string name) => new ManagementClass(new ManagementScope(@"\\localhost\root\cimv2"), new ManagementPath("Win32_Service"), null)
			.GetInstances().Cast<ManagementObject>().First(s => (string)s["Name"] == name);

		[Fact]
		public void ListHoldsTheConfiguredServicesWithStatesAndDescriptions()
		{
			console.Console.Invoke(() =>
			{
				Assert.Equal(new[] { "Spooler", "TPConnect", "TPAutoConnSvc", "TPPrn", "TPTrackSvc", "cclucs", "TPLPDSrv" }, services.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
				Assert.Equal(new[] { "Print Spooler", "Spooler", "Running", "Automatic" }, Row("Spooler").SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text));
				Assert.Equal(new[] { "Stopped", "Disabled" }, new[] { Row("TPLPDSrv").SubItems[2].Text, Row("TPLPDSrv").SubItems[3].Text });
				Assert.Equal(new[] { 3, 4 }, new[] { Row("Spooler").ImageIndex, Row("TPLPDSrv").ImageIndex });
				Row("TPLPDSrv").Selected = true;
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(services, new object[] { EventArgs.Empty });
				Assert.Equal("Receives print jobs over the LPD protocol.", ConsoleFixture.Field<RichTextBox>(dashboard, "RTB_Description").Text);
			});
		}

		[Fact]
		public void StartLeavesAStoppedServiceRunning()
		{
			Request("TPPrn", 0);
			console.WaitFor(() => Row("TPPrn").SubItems[2].Text == "Running");
			Assert.Equal(ServiceControllerStatus.Running, new ServiceController("TPPrn", "localhost").Status);
		}

		[Fact]
		public void StopWithARunningDependentStopsBothOnceConfirmed()
		{
			Request("TPConnect", 1);
			Assert.Equal("DalroTo AutoConnect" + Environment.NewLine, ConfirmDependents());
			console.WaitFor(() => Row("TPConnect").SubItems[2].Text == "Stopped" && Row("TPAutoConnSvc").SubItems[2].Text == "Stopped");
			// back up for the other tests: the dependent's start starts TPConnect too
			ServiceController dependent = new ServiceController("TPAutoConnSvc", "localhost");
			dependent.Start();
			console.WaitFor(() => { dependent.Refresh(); return dependent.Status == ServiceControllerStatus.Running; });
		}

		[Fact]
		public void RestartStopsTheTreeAndBringsItBackUp()
		{
			Request("TPConnect", 2);
			ConfirmDependents();
			console.WaitFor(() => Row("TPAutoConnSvc").SubItems[2].Text == "Stopped");
			console.WaitFor(() => Row("TPConnect").SubItems[2].Text == "Running" && Row("TPAutoConnSvc").SubItems[2].Text == "Running");
		}

		[Fact]
		public void RefusedStartReportsTheReasonAndKeepsTheState()
		{
			int seen = console.Messages.Count;
			Request("TPLPDSrv", 0);
			console.WaitFor(() => console.Messages.Skip(seen).Any(m => m.Contains("disabled")));
			Assert.Equal("Stopped", console.Console.Invoke(() => Row("TPLPDSrv").SubItems[2].Text));
			Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("TPLPDSrv", "localhost").Status);
		}

		[Fact]
		public void RestartOfAServiceThatCannotStopRestartsItsDependents()
		{
			// TPConnect hangs in its start, so it cannot be stopped; its dependent runs.
			ManagementObject connect = Service("TPConnect");
			connect["State"] = "Start Pending";
			connect.Put();
			try
			{
				int seen = console.Messages.Count;
				Request("TPConnect", 2);
				ConfirmDependents();
				console.WaitFor(() => Row("TPAutoConnSvc").SubItems[2].Text == "Stopped", 20);
				console.WaitFor(() => Row("TPAutoConnSvc").SubItems[2].Text == "Running", 20);
				Assert.Empty(console.Messages.Skip(seen));
			}
			finally
			{
				connect["State"] = "Running";
				connect.Put();
			}
		}
	}
}
