using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using DalroTo.Common.UIComponents;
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

		// The "please wait" dialog as the dashboard's jobs bring it up for a task that ends at once
		// while the console's thread is busy (as when a dashboard first shows): shown through the
		// snap-in, closed at the poller's next tick, when the queue is empty. The old close, set
		// from the poller's thread, was lost when that tick fell into ShowDialog's start: it left
		// the dialog open in 4 or 5 of these 40 rounds on the machine the mend was made on (those
		// busy for 94 to 99 ms), in each of three runs.
		[Fact]
		public void ProgressDialogOfShortTasksAlwaysCloses()
		{
			int done = 0;
			JobHandler jobs = console.Console.Invoke(() => new JobHandler(null, null, (s, e) => done++));
			jobs.Owner = console.Console.PrimarySnapIn;
			for (int round = 0; round < 40; round++)
			{
				console.Console.Invoke(() =>
				{
					jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA, "PROGRESS_RefreshData", true);
					// busy until the poller has made its form, then up to its next tick, each round 1 ms longer
					while (ConsoleFixture.Field<FormProgress>(jobs, "m_Progress") == null)
						Thread.Sleep(1);
					Thread.Sleep(80 + round);
				});
				console.WaitFor(() => done == round + 1 && !Application.OpenForms.OfType<FormProgress>().Any(f => f.Visible), 3);
			}
			jobs.Dispose();
		}

		// A task's work reports its progress through the worker that runs it, as DoWork's
		// description says.
		[Fact]
		public void JobReportsProgressThroughItsWorker()
		{
			object reported = null;
			RunWorkerCompletedEventArgs completed = null;
			JobHandler jobs = console.Console.Invoke(() => new JobHandler((s, e) => ((BackgroundWorker)s).ReportProgress(50, "half"), (s, e) => reported = e.UserState, (s, e) => completed = e));
			console.Console.Invoke(() => jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA, "PROGRESS_RefreshData", true));
			console.WaitFor(() => completed != null);
			jobs.Dispose();
			Assert.Null(completed.Error);
			Assert.Equal("half", reported);
		}

		// A progress form with another maximum than 100 finishes when its value reaches it.
		[Fact]
		public void ProgressFormFinishesAtItsMaximum()
		{
			console.Console.Invoke(() =>
			{
				using (FormProgress progress = new FormProgress())
				{
					progress.MaxValue = 200;
					progress.ProgressValue = 100;
					Assert.Equal(DialogResult.None, progress.DialogResult);
					progress.ProgressValue = 200;
					Assert.Equal(DialogResult.OK, progress.DialogResult);
				}
			});
		}

		// Collapsing and expanding a panel, as a click on its header does.
		[Fact]
		public void ServicesListIsAsTallAsBeforeAfterCollapseAndExpand()
		{
			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine("PRINTSRV1"));
			CollapsiblePanel panel = ConsoleFixture.Field<CollapsiblePanel>(dashboard, "collapsiblePanel_Services");
			System.Windows.Forms.Timer animation = ConsoleFixture.Field<System.Windows.Forms.Timer>(panel, "animationTimer");
			ListView services = ConsoleFixture.Field<ListView>(dashboard, "listView_Services");
			int height = console.Console.Invoke(() => services.Height);
			console.Console.Invoke(panel.Collapse);
			console.WaitFor(() => panel.IsCollapsed && !animation.Enabled);
			console.Console.Invoke(panel.Expand);
			console.WaitFor(() => !panel.IsCollapsed && !animation.Enabled);
			console.Console.Invoke(() =>
			{
				Assert.Equal(height, services.Height);
				Assert.NotEmpty(services.Items);
			});
		}
	}
}
