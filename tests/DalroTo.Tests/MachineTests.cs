using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using DalroTo.VelmeBex;
using Microsoft.ManagementConsole;
using Xunit;

namespace DalroTo.Tests
{
	// A machine added through the registrar, shown, refreshed and removed, as the console joins them.
	[Collection("console")]
	public class MachineTests
	{
		readonly ConsoleFixture console;
		public MachineTests(ConsoleFixture fixture) { console = fixture; }

		[Fact]
		public void AddedMachineHasItsFormViewAndRemoveUnmountsIt()
		{
			ScopeNode node = console.AddMachine("PRINTSRV1");
			Assert.IsType<CRootNode>(node);
			Assert.Equal("Print Server (PRINTSRV1)", node.DisplayName);
			FormViewDescription view = Assert.IsType<FormViewDescription>(node.ViewDescriptions[0]);
			Assert.Equal(typeof(TPPrintFormView), view.ViewType);
			Assert.Equal("PRINTSRV1", Encoding.Unicode.GetString(node.SharedData.GetItem("MMC_SNAPIN_MACHINE_NAME").GetData()));

			Microsoft.ManagementConsole.Action remove = node.ActionsPaneItems.First();
			console.Console.Invoke(() => console.Console.Trigger((ScopeNode)node, remove));
			console.WaitFor(() => !console.Console.RootNode.Children.Contains(node));
			Assert.DoesNotContain(TPMMCRegister.Instance.GetMountedExtensions(ConsoleFixture.MiroLinGuid), m => m._machine == "PRINTSRV1");
		}

		[Fact]
		public void UnreachableMachineGetsTheMessageView()
		{
			ScopeNode node = console.AddMachine("NOSUCHSRV");
			MessageViewDescription view = Assert.IsType<MessageViewDescription>(node.ViewDescriptions[0]);
			Assert.Contains("could not be reached", view.BodyText);
		}

		[Fact]
		public void DashboardFillsItsThreeListsOnRefresh()
		{
			if (!EventLog.SourceExists("TPConnect"))
				EventLog.CreateEventSource("TPConnect", "Application");
			new EventLog("Application", ".", "TPConnect").WriteEntry("Connection refused", EventLogEntryType.Warning, 4711);

			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine("localhost"));
			ListView events = ConsoleFixture.Field<ListView>(dashboard, "listView_Events");
			ListView services = ConsoleFixture.Field<ListView>(dashboard, "listView_Services");
			ListView settings = ConsoleFixture.Field<ListView>(dashboard, "listView_Settings");
			Label refreshed = ConsoleFixture.Field<Label>(dashboard, "label_Refresh");
			console.WaitFor(() => events.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == "4711") && refreshed.Text != "" && settings.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text.EndsWith(":4005")));
			console.Console.Invoke(() =>
			{
				Assert.Contains(services.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "TPConnect");
				// licence server, management URL, spooler flags, tracking and ThinShare rows, each once
				Assert.Equal(settings.Items.Cast<ListViewItem>().Select(i => i.Group.Header + i.SubItems[1].Text).Distinct().Count(), settings.Items.Count);
			});
		}
	}
}
