using System;
using System.IO;
using DalroTo.Common.Cluster;
using Xunit;

namespace DalroTo.Tests
{
	public class ClusterTests
	{
		static ClusterTests()
		{
			// The Windows server stand-in keeps its machines' state here (read once per process).
			if (Environment.GetEnvironmentVariable("DALROTO_SERVER_STATE") == null)
				Environment.SetEnvironmentVariable("DALROTO_SERVER_STATE", Path.Combine(Path.GetTempPath(), "dalroto-state-" + Guid.NewGuid().ToString("N")));
		}

		[Fact]
		public void StandAloneServerIsFoundButIsNoCluster()
		{
			ClusterDetectionResult result = new ClusterDetector().ProcessCheck("localhost");

			Assert.True(result.wasHostFound);
			Assert.False(result.isPartOfaCluster);
			Assert.False(result.wasCredentialError);
		}

		[Fact]
		public void UnknownHostIsReportedAsNotFound()
		{
			ClusterDetectionResult result = new ClusterDetector().ProcessCheck("nosuchhost.invalid");

			Assert.False(result.wasHostFound);
			Assert.False(result.isPartOfaCluster);
		}
	}
}
