using System;
using System.IO;
using System.Linq;
using Microsoft.ManagementConsole.Internal;
using Xunit;

namespace DalroTo.Tests
{
	// One console per test run, as the mmc program starts it: the host snap-in first, then the
	// extensions that are built.
	public class ConsoleFixture
	{
		public readonly ConsoleHost Console;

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
		}
	}

	[CollectionDefinition("console")]
	public class ConsoleCollection : ICollectionFixture<ConsoleFixture>
	{
	}
}
