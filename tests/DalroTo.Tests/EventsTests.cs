/*
 * Events reach the panel by writing entries to the local Application log under one source, then by
 * driving the dashboard on the console's thread. ShowAll adds a machine, asks for all events and
 * polls until a given ID is listed; Filter posts the filter dialog, waits for it, applies the
 * caller's settings and posts its OK click. Column reads one sub-item per row, column 0 being the
 * level and column 1 the ID, and every assertion compares those texts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using Xunit;

namespace DalroTo.Tests
{
	// The Events panel of a machine's dashboard: the list on both read paths, the filter dialog and
	// the properties dialog. The stand-in's log is shared by all servers, so each test writes its own IDs.
	[Collection("console")]
	public class EventsTests
	{
		readonly ConsoleFixture console;
		public EventsTests(ConsoleFixture fixture) { console = fixture; }

		static void Write(EventLogEntryType type, int id)
		{
			// CreateEventSource throws when the source already exists, and the log outlives single
			// tests, so the source is made only on first use.
			if (!EventLog.SourceExists("TPSpoolSrv"))
				EventLog.CreateEventSource("TPSpoolSrv", "Application");
			new EventLog("Application", ".", "TPSpoolSrv").WriteEntry("Spool event " + id, type, id);
		}

		static string[] Column(ListView list, int column)
		{
			return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
		}

		// The dashboard of the machine with "Show all events" done, once the list holds the event.
		TPPrintControl2 ShowAll(string machine, int id)
		{
			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine(machine));
			ListView events = ConsoleFixture.Field<ListView>(dashboard, "listView_Events");
			console.Console.Invoke(dashboard.RefreshAllEvents);
			// The refresh fills the list later; WaitFor polls it every 100 ms for up to 60 s.
			console.WaitFor(() => Column(events, 1).Contains(id.ToString()));
			return dashboard;
		}

		// "Filter events": the dialog is set as set says and accepted.
		void Filter(TPPrintControl2 dashboard, Action<FilterEventsDialog> set)
		{
			// Queued with BeginInvoke so that Invoke returns at once even if opening the dialog
			// blocks, and the dialog is then found among the open forms.
			console.Console.Invoke(() => dashboard.BeginInvoke(new MethodInvoker(dashboard.OpenEventFilterDialog)));
			FilterEventsDialog dialog = null;
			console.WaitFor(() => (dialog = Application.OpenForms.OfType<FilterEventsDialog>().FirstOrDefault(f => f.Visible)) != null);
			console.Console.Invoke(() =>
			{
				set(dialog);
				// The click is queued as well, so the dialog's OK handling runs after this Invoke
				// has returned.
				dialog.BeginInvoke(new MethodInvoker(ConsoleFixture.Field<Button>(dialog, "button_OK").PerformClick));
			});
		}

		[Theory]
		[InlineData("PRINTSRV1")] // Windows Server 2019: the XML query
		[InlineData("PRINTSRV2")] // Windows Server 2003: the scan of the logs
		public void NewestEventComesFirstOnBothReadPaths(string machine)
		{
			Write(EventLogEntryType.Information, 7101);
			Thread.Sleep(1100); // the list shows whole seconds
			Write(EventLogEntryType.Information, 7102);
			ListView events = ConsoleFixture.Field<ListView>(ShowAll(machine, 7102), "listView_Events");
			// The range requires 7102 to stand above 7101: with 7102 at row 0 and 7101 at row 3 it
			// is 0 to 2; a missing 7101 gives 0 to -2, which fails.
			console.Console.Invoke(() => Assert.InRange(Array.IndexOf(Column(events, 1), "7102"), 0, Array.IndexOf(Column(events, 1), "7101") - 1));
		}

		[Fact]
		public void LevelAndEventIdFiltersNarrowTheListAndTheHeaderNamesThem()
		{
			Write(EventLogEntryType.Error, 7103);
			// Two 7103 entries with different levels, so the level filter must drop exactly one of
			// them.
			Write(EventLogEntryType.Warning, 7103);
			Write(EventLogEntryType.Error, 7104);
			TPPrintControl2 dashboard = ShowAll("PRINTSRV1", 7104);
			ListView events = ConsoleFixture.Field<ListView>(dashboard, "listView_Events");
			Label header = ConsoleFixture.Field<Label>(dashboard, "label_EventsListViewHeader");

			Filter(dashboard, d => { d.SetWarningCheckBoxState(false); d.SetInformationCheckBoxState(false); });
			// An empty list is all errors too, so the wait also requires 7104.
			console.WaitFor(() => Column(events, 0).All(level => level == "Error") && Column(events, 1).Contains("7104"));
			console.Console.Invoke(() =>
			{
				Assert.Equal(1, Column(events, 1).Count(id => id == "7103"));
				Assert.Equal("Filtered: " + events.Items.Count + " errors in the last hour", header.Text.Trim());
			});

			Filter(dashboard, d => { d.SetWarningCheckBoxState(true); d.SetInformationCheckBoxState(true); d.SetEventIDStr("7103"); });
			// With all levels back and ID 7103, the error and the warning remain, hence two rows.
			console.WaitFor(() => Column(events, 1).All(id => id == "7103") && events.Items.Count == 2);
			Assert.Equal("Filtered: 1 errors, 1 warnings, 0 informational in the last hour with event ID 7103", header.Text.Trim());
		}

		[Fact]
		public void TimeWindowLeavesOutOlderEvents()
		{
			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine("PRINTSRV2"));
			ListView events = ConsoleFixture.Field<ListView>(dashboard, "listView_Events");
			Write(EventLogEntryType.Information, 7105);
			// Five seconds apart, so a four-second window keeps 7106 and leaves out 7105.
			Thread.Sleep(5000);
			Write(EventLogEntryType.Information, 7106);
			Filter(dashboard, d => { d.SetEventIDStr(""); d.SetTimeSpanActivate(true); d.SetTimeSpan(4); d.SetTimeUnit(5); });
			console.WaitFor(() => Column(events, 1).Contains("7106") && !Column(events, 1).Contains("7105"));
			Assert.Contains("in the last 4 seconds", ConsoleFixture.Field<Label>(dashboard, "label_EventsListViewHeader").Text);
		}

		[Fact]
		public void PropertiesShowTheSelectedEventAndDownTheNextOne()
		{
			Write(EventLogEntryType.Warning, 7108);
			Thread.Sleep(1100);
			Write(EventLogEntryType.Error, 7107);
			TPPrintControl2 dashboard = ShowAll("PRINTSRV1", 7107);
			ListView events = ConsoleFixture.Field<ListView>(dashboard, "listView_Events");
			console.Console.Invoke(() =>
			{
				int row = Array.IndexOf(Column(events, 1), "7107");
				events.Items[row].Selected = true;
				ConsoleFixture.Field<TPEvents>(dashboard, "m_TPEvents").OpenEventProperties();
				EventPropertiesDialog dialog = Application.OpenForms.OfType<EventPropertiesDialog>().Single(f => f.Visible);
				Assert.Equal(new[] { "7107", "Error", "TPSpoolSrv" }, new[] { "label_EventIDValue", "label_TypeValue", "label_SourceValue" }.Select(l => ConsoleFixture.Field<Label>(dialog, l).Text));
				Assert.Equal("Spool event 7107", ConsoleFixture.Field<RichTextBox>(dialog, "richTextBox1").Text);
				// Down shows the next row, checked against that row's ID.
				ConsoleFixture.Field<Button>(dialog, "button_Down").PerformClick();
				Assert.Equal(events.Items[row + 1].SubItems[1].Text, ConsoleFixture.Field<Label>(dialog, "label_EventIDValue").Text);
				dialog.Hide();
			});
		}
	}
}
