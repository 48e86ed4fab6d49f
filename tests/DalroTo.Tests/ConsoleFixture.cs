using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalroTo.DotPrint.MiroLin;
using DalroTo.VelmeBex;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Internal;
using Xunit;

namespace DalroTo.Tests
{
	// One console per test run, as the mmc program starts it: the host snap-in first, then the
	// extensions that are built. Helpers act on it as a user would, on its UI thread.
	public class ConsoleFixture
	{
		public const string MiroLinGuid = "39c6c983-6a4a-4714-9185-45b7f5d7ec1a";
		public readonly ConsoleHost Console;
		// texts of the message boxes the watcher answered, newest last
		public readonly List<string> Messages = new List<string>();
		// how the watcher answers the next message boxes (OK where there is no such button)
		public DialogResult Answer = DialogResult.OK;

		// The stand-ins keep their state in a fresh folder; they read these once, on first use.
		static ConsoleFixture()
		{
			string state = Path.Combine(Path.GetTempPath(), "dalroto-test-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("DALROTO_SERVER_STATE", Path.Combine(state, "servers"));
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(state, "eventlog"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(state, "registry"));
		}

		public ConsoleFixture()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Console = ConsoleHost.Start(new[] { "VelmeBex.dll", "MiroLin.dll", "TPConnectMMC.dll" }
				.Select(f => Path.Combine(bin, f)).Where(File.Exists).ToArray());
			// Message boxes are modal; the watcher answers them and keeps their texts.
			Console.Invoke(() =>
			{
				System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer { Interval = 100 };
				watcher.Tick += delegate { AnswerMessageBoxes(); };
				watcher.Start();
			});
		}

		void AnswerMessageBoxes()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
			{
				string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				lock (Messages)
					Messages.Add(text);
				Button button = Descendants(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == Answer) ?? Descendants(form).OfType<Button>().First();
				form.BeginInvoke(new MethodInvoker(button.PerformClick));
			}
		}

		public static IEnumerable<Control> Descendants(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child;
				foreach (Control descendant in Descendants(child))
					yield return descendant;
			}
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
		}

		// Waits until the condition, checked on the console's thread, holds.
		public void WaitFor(Func<bool> condition, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!Console.Invoke(condition))
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					throw new TimeoutException("The console did not get there in time.");
				Thread.Sleep(100);
			}
		}

		// Adds a machine under the MiroLin extension through the registrar, as the host view does.
		public ScopeNode AddMachine(string machine)
		{
			Assert.True(TPMMCRegister.Instance.AddChildNode(MiroLinGuid, machine));
			ulong handle = TPMMCRegister.Instance.GetMountedExtensions(MiroLinGuid).Last(m => m._machine == machine)._hNode;
			return Console.Invoke(() => Console.RootNode.Children.First(n => handle.Equals(n.Tag)));
		}

		// Shows the machine's dashboard and returns it once the first refresh has filled it.
		public TPPrintControl2 ShowDashboard(ScopeNode node)
		{
			FormView view = (FormView)Console.Invoke(() => Console.Select(node));
			TPPrintControl2 control = (TPPrintControl2)view.Control;
			// filled, and no refresh left queued (restoring the panels queues a second one)
			WaitFor(() => Field<ListView>(control, "listView_Services").Items.Count > 0 && Field<ListView>(control, "listView_Settings").Items.Count > 0
				&& Field<Label>(control, "label_Refresh").Text != "" && Field<System.Collections.ICollection>(Field<object>(control, "m_Jobs"), "m_Tasks").Count == 0);
			return control;
		}
	}

	[CollectionDefinition("console")]
	public class ConsoleCollection : ICollectionFixture<ConsoleFixture>
	{
	}
}
