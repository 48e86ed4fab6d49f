// Stand-in for the Windows administration tools the console starts (eventvwr.exe, and mmc.exe
// with services.msc; the scripts of those names beside this file run it): shows the command line
// it was started with.
using System;
using System.Windows.Forms;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		MessageBox.Show(string.Join(" ", args), args[0]);
	}
}
