using DalroTo.DotPrint.MiroLin;
using Xunit;

namespace DalroTo.Tests
{
	// The managed print servers as the product's own helpers read and write them.
	[Collection("console")]
	public class WindowsServerTests
	{
		public WindowsServerTests(ConsoleFixture fixture) { }

		[Fact]
		public void TrackingInfoOfASeededServerAndOfOneThatDoesNotAnswer()
		{
			// tracking service running, tracking off, no licence
			Assert.Equal("6", WMITrackingHelper.GetTrackingInfo("localhost")[3]);
			// not available
			Assert.Equal("3", WMITrackingHelper.GetTrackingInfo("NOSUCHSRV")[3]);
		}

		[Fact]
		public void SpoolerFlagsAreWrittenOnARecentAndAnOlderServer()
		{
			foreach (string server in new[] { "localhost", "PRINTSRV2" })
			{
				int flags = new WMISpoolerFlags(server).GetSpoolerFlagsValue();
				Assert.NotEqual(-1, flags);
				Assert.True(new WMISpoolerFlags(server).SetSpoolerFlagsValue(flags ^ 1));
				Assert.Equal(flags ^ 1, new WMISpoolerFlags(server).GetSpoolerFlagsValue());
			}
			Assert.Equal(-1, new WMISpoolerFlags("NOSUCHSRV").GetSpoolerFlagsValue());
		}
	}
}
