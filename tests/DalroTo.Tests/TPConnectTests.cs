/*
 * Tests the Connection Service node that the extension adds under a machine: whether it appears,
 * its Session Manager page, the host-name dialog and the client list editor. Helpers find the node
 * among a machine's children, open its sheet and return the three timeout boxes, read a setting
 * back from the server's setup data, and open the client list from the node's view. Controls are
 * touched inside the console's Invoke, while waits for dialogs happen outside it; a click that
 * opens a modal dialog is queued with BeginInvoke.
 */
using System.Linq;
using System.Management;
using System.Windows.Forms;
using Dalroto.DotPrint.TPConnectMMC;
using Microsoft.ManagementConsole;
using Xunit;

namespace DalroTo.Tests
{
	// The Connection Service node the TPConnect extension adds under a machine node, its Session
	// Manager page and its client list, as the console joins them.
	[Collection("console")]
	public class TPConnectTests
	{
		readonly ConsoleFixture console;
		public TPConnectTests(ConsoleFixture fixture) { console = fixture; }

		TPConnectNode ConnectionNode(ScopeNode machine)
		{
			// SingleOrDefault gives null when the machine has no such node and throws when it has
			// more than one.
			return console.Console.Invoke(() => machine.Children.OfType<TPConnectNode>().SingleOrDefault());
		}

		[Fact]
		public void OnlyAServerWithTheConnectionServiceGetsTheNode()
		{
			Assert.NotNull(ConnectionNode(console.AddMachine("localhost")));
			ScopeNode old = console.AddMachine("PRINTSRV2");
			// the machine name is shared, but the server has no TPConnect service
			Assert.NotNull(old.SharedData.GetItem("MMC_SNAPIN_MACHINE_NAME").GetData());
			Assert.Null(ConnectionNode(old));
		}

		// The node's Properties, as the console shows them: the Session Manager page, filled.
		TextBox[] SessionManager(TPConnectNode node, out PropertySheet sheet)
		{
			sheet = console.Console.Invoke(() =>
			{
				// Shown and fetched in one Invoke, so SheetOf finds the sheet right after
				// ShowPropertySheet.
				node.ShowPropertySheet(node.DisplayName);
				return console.Console.SheetOf(node);
			});
			// The sheet must hold exactly one page, whose control is the Session Manager control.
			Control page = Assert.IsType<SessionManagerControl>(sheet.Pages.Single().Control);
			// The boxes come back in this order, which the tests index into; the third is the one
			// that maps to ReconnectTO.
			return new[] { "SM_MAXSESSIONINACT_EDIT", "SM_MAXTOFIRST_EDIT", "SM_MAXCLIENTRECONN_EDIT" }.Select(f => ConsoleFixture.Field<TextBox>(page, f)).ToArray();
		}

		static object Setting(string server, string name)
		{
			// The setup data must have exactly one instance; the property comes back as stored, so
			// the timeouts compare as uint.
			return new WMIMethods(server).GetSetupData().Cast<ManagementObject>().Single()[name];
		}

		[Fact]
		public void SessionManagerShowsTheTimeoutsAndApplyWritesTheChangedOnes()
		{
			ScopeNode machine = console.AddMachine("PRINTSRV1");
			TextBox[] boxes = SessionManager(ConnectionNode(machine), out PropertySheet sheet);
			Assert.Equal(new[] { "60", "10", "15" }, console.Console.Invoke(() => boxes.Select(b => b.Text).ToArray()));
			Assert.True(console.Console.Invoke(() => { boxes[0].Text = "90"; return sheet.Ok(); }));
			// Only the first box changed, and SessionTO reading 90 shows that this box maps to it.
			Assert.Equal(90u, Setting("PRINTSRV1", "SessionTO"));
			// Triggering the machine's first action removes the node; the wait makes sure a later
			// test adds a fresh one.
			console.Console.Invoke(() => console.Console.Trigger(machine, machine.ActionsPaneItems.First()));
			console.WaitFor(() => !console.Console.RootNode.Children.Contains(machine));
		}

		[Fact]
		public void StandAloneServerGetsOnlyItsReconnectTimeoutWritten()
		{
			TextBox[] boxes = SessionManager(ConnectionNode(console.AddMachine("localhost")), out PropertySheet sheet);
			Assert.Equal(new[] { "0", "0", "10" }, console.Console.Invoke(() => boxes.Select(b => b.Text).ToArray()));
			Assert.True(console.Console.Invoke(() => { boxes[2].Text = "20"; return sheet.Ok(); }));
			Assert.Equal(20u, Setting("localhost", "ReconnectTO"));
			// On this server only the third box is written: after Ok, SessionTO reads 30 and not
			// the 0 the page showed.
			Assert.Equal(30u, Setting("localhost", "SessionTO"));
		}

		[Fact]
		public void ChangeDialogShowsAndReturnsAHostName()
		{
			Assert.Equal("PRINTSRV1", console.Console.Invoke(() =>
			{
				using (ChangeDialog dialog = new ChangeDialog(false))
				{
					dialog.SetValue("PRINTSRV1");
					return dialog.GetValue();
				}
			}));
		}

		// The client list of a machine's Connection Service node, opened from its view.
		EditClientListDialog ClientList(out MainResultPaneControl view)
		{
			TPConnectNode node = ConnectionNode(console.AddMachine("localhost"));
			view = (MainResultPaneControl)((FormView)console.Console.Invoke(() => console.Console.Select(node))).Control;
			Button edit = ConsoleFixture.Field<Button>(view, "m_edit");
			// Queued with BeginInvoke because the click opens a modal dialog; the test then polls
			// for it to show.
			edit.BeginInvoke(new MethodInvoker(edit.PerformClick));
			console.WaitFor(() => Application.OpenForms.OfType<EditClientListDialog>().Any(f => f.Visible));
			// Single throws if another client list dialog is still open.
			return console.Console.Invoke(() => Application.OpenForms.OfType<EditClientListDialog>().Single());
		}

		static void Click(Form dialog, string button)
		{
			ConsoleFixture.Field<Button>(dialog, button).PerformClick();
		}

		[Fact]
		public void ClientListApplyCreatesEditsAndDeletesSessions()
		{
			EditClientListDialog dialog = ClientList(out MainResultPaneControl view);
			DataGridView grid = ConsoleFixture.Field<DataGridView>(dialog, "dgvMain");
			console.Console.Invoke(() =>
			{
				// The first row's column 2 gets a new AuthId, the second row is deleted and a
				// client is added through the binding source; Ok applies all three, which leaves
				// 1001:999 and 1234:77.
				grid[2, 0].Value = 999u;
				grid.ClearSelection();
				grid.Rows[1].Selected = true;
				Click(dialog, "btnDelete");
				BindingSourceClient added = (BindingSourceClient)ConsoleFixture.Field<BindingSource>(dialog, "m_source").AddNew();
				added.TPUID = 1234;
				added.AuthId = 77;
				Click(dialog, "btnOk");
			});
			console.WaitFor(() => !dialog.Visible);
			Assert.Equal(new[] { "1001:999", "1234:77" }, new SessionContentGenerator("localhost").Clients.Select(c => c.TPUID + ":" + c.AuthId).OrderBy(c => c));
			// The view's grid shows the two clients that are left.
			Assert.Equal(2, console.Console.Invoke(() => ConsoleFixture.Descendants(view).OfType<DataGridView>().Single().Rows.Count));
		}

		[Fact]
		public void ClientListRefusesANonNumericTPUID()
		{
			EditClientListDialog dialog = ClientList(out _);
			DataGridView grid = ConsoleFixture.Field<DataGridView>(dialog, "dgvMain");
			console.Console.Invoke(() =>
			{
				grid.CurrentCell = grid[1, 0];
				grid.BeginEdit(true);
				grid.EditingControl.Text = "abc";
				// EndEdit returns false because the grid refuses the text; the edit is then
				// cancelled so the dialog can close.
				Assert.False(grid.EndEdit());
				grid.CancelEdit();
				Click(dialog, "btnCancel");
			});
			Assert.Contains("Only numbers are allowed here, and the TPUID must be greater than 0.", console.Messages);
		}
	}
}
