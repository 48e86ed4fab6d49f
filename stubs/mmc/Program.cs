// Stand-in for mmc.exe, the Management Console: loads the snap-in assemblies named on the
// command line (the primary snap-in first) and shows the console.
using System;
using System.IO;
using System.Linq;
using Microsoft.ManagementConsole.Internal;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: mmc <primary snap-in.dll> [extension.dll ...]");
			Environment.Exit(2);
		}
		ConsoleHost.Run(args.Select(Path.GetFullPath).ToArray());
	}
}
