using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using DalroTo.Common.UIComponents;
using Xunit;

namespace DalroTo.Tests
{
	// In the console's collection, so that the console makes the first control of the process: Mono's WinForms
	// synchronization context posts to the thread that made it, and these controls are made on a test thread.
	[Collection("console")]
	public class CommonTests
	{
		readonly ConsoleFixture console;
		public CommonTests(ConsoleFixture fixture) { console = fixture; }

		[Fact]
		public void CollapsiblePanelRaisesTaskClickedWithTheClickedTask()
		{
			var panel = new CollapsiblePanel();
			var first = new CollapsiblePanel.Task(null, "First", 1);
			var second = new CollapsiblePanel.Task(null, "Second", 2);
			panel.AddTask(first);
			panel.AddTask(second);
			CollapsiblePanel.Task clicked = null;
			panel.TaskClicked += (sender, task) => clicked = task;

			var link = ConsoleFixture.Descendants(panel).OfType<LinkLabel>().Single(l => l.Text == "Second");
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(link.Parent.Controls.OfType<PictureBox>().Single(), new object[] { EventArgs.Empty });

			Assert.Same(second, clicked);
		}

		[Fact]
		public void CollapsiblePanelThatCannotCollapseStaysExpandedOnExpand()
		{
			var panel = new CollapsiblePanel();
			panel.CollapseEnabled = false;
			panel.Expand();
			Assert.False(panel.IsCollapsed);
		}

		// Animated, as the dashboard's panels are: the panels' timer runs on the console's thread.
		[Fact]
		public void CollapsiblePanelKeepsItsMinimumSizeThroughCollapseAndExpand()
		{
			CollapsiblePanel panel = console.Console.Invoke(() =>
			{
				var p = new CollapsiblePanel { MinimumSize = new Size(400, 200) };
				p.AddTask(new CollapsiblePanel.Task(null, "First", 1));
				p.Collapse();
				return p;
			});
			console.WaitFor(() => !ConsoleFixture.Field<Timer>(panel, "animationTimer").Enabled);
			console.Console.Invoke(() => panel.Expand());
			console.WaitFor(() => !ConsoleFixture.Field<Timer>(panel, "animationTimer").Enabled);
			Assert.Equal(new Size(400, 200), console.Console.Invoke(() => panel.MinimumSize));
		}

		[Fact]
		public void IPAddressControlRoundTripsAnAddressAndRefusesOtherText()
		{
			var control = new IPAddressControl();
			control.Address = IPAddress.Parse("192.0.2.17");
			Assert.Equal("192.0.2.17", control.Text);
			Assert.Equal(IPAddress.Parse("192.0.2.17"), control.Address);

			control.Text = "printsrv";
			Assert.Equal(IPAddress.None, control.Address);
		}
	}
}
