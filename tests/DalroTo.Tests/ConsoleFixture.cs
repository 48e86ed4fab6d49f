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
