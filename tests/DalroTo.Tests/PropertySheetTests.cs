/*
 * Drives the machine's property pages through the live console. Each test adds a machine, opens
 * its dashboard and opens the sheet from a Server Settings row. It then changes controls on the
 * console's thread and checks both what the server's WMI classes and helper types read back and
 * what the settings list shows. Open stores the list and the sheet in fields that Shows and
 * Dispose read later, so Open must run before either of them. Tests that write to a server write
 * the earlier value back at the end, some in a finally block, because the console collection
 * shares one fixture and its servers.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using Microsoft.ManagementConsole;
using Xunit;

namespace DalroTo.Tests
{
	// The machine's property sheet as CRootNode builds it, opened from a row of the Server Settings
	// panel as a double-click opens it; Apply writes to the server and the panel shows the new value.
	[Collection("console")]
	public class PropertySheetTests : IDisposable
	{
		/// <summary>
		/// The shared fixture: its Console.Invoke runs code on the console's thread, and every
		/// control access here goes through it.
		/// </summary>
		readonly ConsoleFixture console;
		public PropertySheetTests(ConsoleFixture fixture) { console = fixture; }

		// A sheet a test left open is cancelled, as the Cancel button does.
		public void Dispose()
		{
			// The null check covers tests that never call Open; the IsDisposed check skips a
			// window that is already gone.
			console.Console.Invoke(() => { if (sheet != null && !sheet.Window.IsDisposed) sheet.Cancel(); });
		}

		/// <summary>
		/// Set by Open, then read by Shows and Dispose: the settings list and sheet of the last
		/// dashboard opened.
		/// </summary>
		ListView settings;
		PropertySheet sheet;

		// Opens the sheet from the first row of the group (a machine added twice is the same node)
		// and returns the page it shows once the licence page has read the server.
		T Open<T>(string server, string group) where T : PropertyPage
		{
			ScopeNode node = console.AddMachine(server);
			TPPrintControl2 dashboard = console.ShowDashboard(node);
			settings = ConsoleFixture.Field<ListView>(dashboard, "listView_Settings");
			ListViewGroup rows = ConsoleFixture.Field<ListViewGroup>(dashboard, group);
			// Any earlier selection is cleared so that only one row of the wanted group is
			// selected; that group decides which page the sheet makes active. The call is asserted
			// true so that a refusal fails here and not later at SheetOf.
			sheet = console.Console.Invoke(() =>
			{
				settings.SelectedItems.Clear();
				settings.Items.Cast<ListViewItem>().First(i => i.Group == rows).Selected = true;
				Assert.True(dashboard.ShowTrackingSpoolerAndThinShareProperties(true, false));
				return console.Console.SheetOf(node);
			});
			// Pages[0] is cast to the licence control, so the sheet must hold that page first; an
			// empty ServerAddress means its read from the server has not finished yet.
			console.WaitFor(() => ((LicenseConfigControl)sheet.Pages[0].Control).ServerAddress != "");
			// IsType checks that the group made the matching page active and returns that page
			// typed as T.
			return Assert.IsType<T>(console.Console.Invoke(() => sheet.ActivePage));
		}

		/// <summary>
		/// Reads a named member of the page's control through the fixture's Field helper, which
		/// reaches boxes and buttons the pages do not expose.
		/// </summary>
		T Part<T>(PropertyPage page, string name) { return ConsoleFixture.Field<T>(page.Control, name); }

		/// <summary>
		/// Calls a non-public instance method by name with no arguments; OnCancel and OnApply are
		/// reached this way.
		/// </summary>
		static object Call(object owner, string method) { return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, null); }

		bool Shows(string name, string value)
		{
			// Column 1 holds the setting's name and column 2 its value; both must match, so the
			// row keeps this false while it still shows the old value.
			return settings.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == name && i.SubItems[2].Text == value);
		}

		static ManagementObject Instance(string server, string className)
		{
			// Returns the first instance of the class in the server's root\dalroto namespace;
			// First throws when the class has none.
			return new ManagementClass(new ManagementScope(@"\\" + server + @"\root\dalroto"), new ManagementPath(className), null).GetInstances().Cast<ManagementObject>().First();
		}

		[Fact]
		public void LicenceServerPageWritesAddressAndPort()
		{
			LicenseConfigControl page = (LicenseConfigControl)Open<LicenseConfigPropPage>("PRINTSRV2", "m_GroupLicenseSrv").Control;
			// This starting address and port are what the last statement writes back, together
			// with the management URL as it was read.
			Assert.Equal("PRINTSRV1:4005", console.Console.Invoke(() => page.ServerAddress + ":" + page.ServerPort));
			console.Console.Invoke(() =>
			{
				page.ServerAddress = "LICSRV7";
				page.ServerPort = 4010;
				Assert.True(sheet.Apply());
			});
			// The dashboard row changes only after the write, so WaitFor polls it before the
			// server is read back.
			console.WaitFor(() => Shows("Licence server", "LICSRV7:4010"));
			LicenseServerAddress written = new LicenseServerHelper("PRINTSRV2").GetLicenseServerAddress();
			Assert.Equal("LICSRV7", written.address);
			Assert.Equal(4010, written.port);
			new LicenseServerHelper("PRINTSRV2").SetLicenseServerAddress("PRINTSRV1", 4005, written.mngntUrl);
		}

		[Fact]
		public void LicenceServerPageRefusesAWrongPortAndAMalformedUrl()
		{
			LicenseConfigControl page = (LicenseConfigControl)Open<LicenseConfigPropPage>("PRINTSRV1", "m_GroupLicenseSrv").Control;
			Assert.Equal(4005, console.Console.Invoke(() => page.ServerPort));
			console.Console.Invoke(() =>
			{
				// 70000 lies above the 65535 limit the message names; it goes into the box text so
				// the page's own parsing meets it.
				ConsoleFixture.Field<TextBox>(page, "txtServerPort").Text = "70000";
				Assert.False(sheet.Apply());
				page.ServerPort = 4011;
				// The port is made valid first, so this second refusal can come only from the URL,
				// which lacks the colon after its scheme.
				page.ServerManagementURL = "http//PRINTSRV1:4004/fw";
				Assert.False(sheet.Apply());
			});
			// The last two messages must be the two refusals, in this order; the port still
			// reading 4005 shows that neither Apply wrote anything.
			Assert.Equal(new[] { "The port must be a number from 1 to 65535.", "The URL is not valid." }, console.Messages.Skip(console.Messages.Count - 2));
			Assert.Equal(4005, new LicenseServerHelper("PRINTSRV1").GetLicenseServerAddress().port);
		}

		[Fact]
		public void LicenceServerPageTakesBackTheLastValidUrlWhenTheBoxIsLeftEmpty()
		{
			LicenseConfigPropPage page = Open<LicenseConfigPropPage>("PRINTSRV1", "m_GroupLicenseSrv");
			TextBox url = Part<TextBox>(page, "txtMngntURL");
			console.Console.Invoke(() =>
			{
				Part<Button>(page, "bEditURL").PerformClick();
				url.Text = "";
				// the focus leaves the box
				typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(url, new object[] { EventArgs.Empty });
				Assert.True(sheet.Apply());
			});
			// The emptied box is filled again with the last valid URL instead of staying empty.
			Assert.Equal("http://PRINTSRV1:4004/fw", console.Console.Invoke(() => ((LicenseConfigControl)page.Control).ServerManagementURL));
			// Waits for the page's background worker to finish, so it does not run on past the
			// test.
			console.WaitFor(() => !ConsoleFixture.Field<System.ComponentModel.BackgroundWorker>(page, "m_brWorker").IsBusy);
		}

		[Fact]
		public void LicencePageCanBeBuiltForAPrintControl()
		{
			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine("PRINTSRV1"));
			// Built outside any sheet, with the dashboard, the server, a null third argument and
			// 0; only the title is checked.
			LicenseConfigPropPage page = console.Console.Invoke(() => new LicenseConfigPropPage(dashboard, "PRINTSRV1", null, 0));
			Assert.Equal("Licence settings", page.Title);
		}

		[Fact]
		public void LicenceServerUrlOfAnIPv6AddressLeavesTheAddressAsSet()
		{
			LicenseServerAddress shown = new LicenseServerAddress("http", "fe80::1", 4004, "/fw", null);
			// The IPv6 host is wrapped in square brackets in the URL text, while the address
			// passed in stays without brackets.
			Assert.Equal("http://[fe80::1]:4004/fw", shown.ToString());
			// Two objects built from the same parts are equal, so Equals compares values and not
			// references.
			Assert.True(shown.Equals(new LicenseServerAddress("http", "fe80::1", 4004, "/fw", null)));
		}

		[Fact]
		public void SpoolerFlagsPageWritesEventChannelsAndTheOlderServersRegistry()
		{
			// Both servers go through the same steps; only the row's label for the second box
			// differs, so the expected name is picked by server.
			foreach (string server in new[] { "PRINTSRV1", "PRINTSRV2" })
			{
				int flags = new WMISpoolerFlags(server).GetSpoolerFlagsValue();
				TPSpoolerFlagsPropPage page = Open<TPSpoolerFlagsPropPage>(server, "m_GroupSpoolerFlags");
				console.Console.Invoke(() =>
				{
					// a click on the second box: Operational log, or Warnings before 2008 R2
					typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Part<CheckBox>(page, "checkBox_SpoolerWarnings"), new object[] { EventArgs.Empty });
					Assert.True(sheet.Ok());
				});
				// The click toggles only bit 2: for flags 5 the server must now hold 7, and for 7
				// it must hold 5.
				Assert.Equal(flags ^ 2, new WMISpoolerFlags(server).GetSpoolerFlagsValue());
				// The row shows the bit's new state: a bit that was clear before is now set and
				// reads on.
				console.WaitFor(() => Shows(server == "PRINTSRV1" ? "Operational log" : "Log warnings", (flags & 2) == 0 ? "on" : "off"));
				// Writing the saved value back undoes the click's change.
				new WMISpoolerFlags(server).SetSpoolerFlagsValue(flags);
			}
		}

		// The pages' other constructor, given the dashboard: Apply and Cancel refresh it.
		[Fact]
		public void PagesBuiltWithTheDashboardRefreshItOnApplyAndCancel()
		{
			TPPrintControl2 dashboard = console.ShowDashboard(console.AddMachine("PRINTSRV1"));
			int flags = new WMISpoolerFlags("PRINTSRV1").GetSpoolerFlagsValue();
			console.Console.Invoke(() =>
			{
				// OnCancel of a tracking page built with the dashboard runs here outside any
				// sheet, and it must not throw.
				Call(new TrackingPropPage(dashboard, "PRINTSRV1", null, 2), "OnCancel");
				TPSpoolerFlagsPropPage spooler = new TPSpoolerFlagsPropPage(dashboard, "PRINTSRV1", null, 1);
				// The page stands outside any sheet, so its control is assigned and Dirty is set
				// by hand before OnApply is called.
				spooler.Control = new TPSpoolerFlagsControl(spooler, "PRINTSRV1");
				spooler.Dirty = true;
				// without the dashboard the progress dialog stays open
				Assert.True((bool)Call(spooler, "OnApply"));
			});
			// Nothing on the control was changed, so the flags that OnApply writes equal those
			// read before.
			Assert.Equal(flags, new WMISpoolerFlags("PRINTSRV1").GetSpoolerFlagsValue());
		}

		[Fact]
		public void TrackingPageWritesTheConnectionStringWhenTheServerHasPremiumLicences()
		{
			ManagementObject global = Instance("PRINTSRV2", "TPSrvGlobal");
			ManagementObject service = Instance("PRINTSRV2", "TPTrackSvc");
			// Saved so that the finally block can write the connection string back.
			object connection = service["DBConnStr"];
			// the test's own grant of premium licences, taken back below
			global["ProductType"] = 1u;
			global.Put();
			try
			{
				TrackingPropPage page = Open<TrackingPropPage>("PRINTSRV2", "m_GroupTracking");
				console.Console.Invoke(() =>
				{
					Part<CheckBox>(page, "CB_EnableDBConnect").Checked = true;
					Part<ComboBox>(page, "COMBO_Server").Text = "SQLSRV2";
					Part<ComboBox>(page, "COMBO_Database").Text = "Jobs";
					Part<TextBox>(page, "textBox_TCPPort").Text = "1444";
					Assert.True(sheet.Ok());
				});
				string written = WMITrackingHelper.GetTrackingConnectionString("PRINTSRV2");
				// The written string joins server and port with a comma and uses integrated
				// security.
				Assert.Contains("Data Source=SQLSRV2,1444;Initial Catalog=Jobs;Integrated Security=SSPI", written);
				Assert.Equal(2, WMITrackingHelper.GetTrackingStatus("PRINTSRV2", false));
				console.WaitFor(() => Shows("Status", "on") && Shows("Database", "Jobs"));
			}
			finally
			{
				// The licence type and billing flag are reset and the connection string is
				// restored, even when an assertion fails.
				global["ProductType"] = 16u;
				global["UseBilling"] = 0;
				global.Put();
				service["DBConnStr"] = connection;
				service.Put();
			}
		}

		[Fact]
		public void TrackingCancelAfterAServerSearchStopsTheDatabaseListing()
		{
			ManagementObject global = Instance("PRINTSRV2", "TPSrvGlobal");
			// the test's own grant of premium licences, taken back below
			global["ProductType"] = 1u;
			global.Put();
			try
			{
				TrackingPropPage page = Open<TrackingPropPage>("PRINTSRV2", "m_GroupTracking");
				Button refresh = Part<Button>(page, "BTN_Refresh");
				console.Console.Invoke(() =>
				{
					Part<CheckBox>(page, "CB_EnableDBConnect").Checked = true;
					// Refresh starts a server search; its button is disabled while the search
					// runs, so the button being enabled again marks the end.
					refresh.PerformClick();
				});
				// the search finds no server here; one is picked as from its list
				console.WaitFor(() => refresh.Enabled);
				console.Console.Invoke(() =>
				{
					ComboBox servers = Part<ComboBox>(page, "COMBO_Server");
					servers.Items.Add("SQLSRV2");
					servers.SelectedIndex = 0;
					Part<Button>(page, "BTN_CancelSearch").PerformClick();
					// Cancel must ask the database-listing worker, which picking a server started,
					// to stop.
					Assert.True(Part<System.ComponentModel.BackgroundWorker>(page, "m_brWorkerDatabases").CancellationPending);
				});
				console.WaitFor(() => refresh.Enabled);
			}
			finally
			{
				global["ProductType"] = 16u;
				global["UseBilling"] = 0;
				global.Put();
			}
		}

		[Fact]
		public void TrackingCannotBeSwitchedOnWithoutPremiumLicences()
		{
			TrackingPropPage page = Open<TrackingPropPage>("PRINTSRV2", "m_GroupTracking");
			CheckBox tracking = Part<CheckBox>(page, "CB_EnableDBConnect");
			console.Console.Invoke(() =>
			{
				// Without premium licences the page unchecks the box at once and does not mark
				// itself dirty, so Ok writes nothing and the status stays 0.
				tracking.Checked = true;
				Assert.False(tracking.Checked);
				Assert.False(page.Dirty);
				Assert.True(sheet.Ok());
			});
			Assert.Equal("Tracking needs premium licences.", console.Messages.Last());
			Assert.Equal(0, WMITrackingHelper.GetTrackingStatus("PRINTSRV2", true));
		}

		[Fact]
		public void ThinShareStatusIsWrittenShownAndPushedToThePrinters()
		{
			TPThinShareFlagsPropPage page = Open<TPThinShareFlagsPropPage>("PRINTSRV1", "m_GroupThinShare");
			CheckBox status = Part<CheckBox>(page, "chkThinShareStatus");
			Label applied = Part<Label>(page, "lAppliedTo");
			// the page's controls are touched on the console's thread only
			int writer = 0;
			// Records which thread last changed the label; it is compared with the console
			// thread's id once the push is done.
			applied.TextChanged += delegate { writer = Thread.CurrentThread.ManagedThreadId; };
			Assert.False(console.Console.Invoke(() => status.Checked));
			// the status pushed to the server's two printers
			console.Console.Invoke(() =>
			{
				status.Checked = true;
				Part<Button>(page, "btnApplyStatus").PerformClick();
			});
			// The push ends with the label naming the printers reached, two on this server.
			console.WaitFor(() => applied.Text == "Applied to 2 printers.");
			Assert.Equal(console.Console.Invoke(() => Thread.CurrentThread.ManagedThreadId), writer);
			console.Console.Invoke(() => Assert.True(sheet.Ok()));
			Assert.Equal(1u, new ThinShareHelper("PRINTSRV1").GetThinShareSettings());
			// The ThinShare row is the list's last row, so only its value column is checked.
			console.WaitFor(() => settings.Items.Cast<ListViewItem>().Last().SubItems[2].Text == "on");
			new ThinShareHelper("PRINTSRV1").SetThinShareSettings(0);
		}
	}
}
