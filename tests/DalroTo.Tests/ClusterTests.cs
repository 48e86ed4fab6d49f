/*
 * Runs cluster detection on two hosts: localhost must be found, unclustered and without a
 * credential error; an unresolvable name must be neither found nor clustered.
 */
using System;
using System.IO;
using DalroTo.Common.Cluster;
using Xunit;

namespace DalroTo.Tests
{
	[Collection("console")]
	public class ClusterTests
	{
		public ClusterTests(ConsoleFixture fixture) { }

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
			// The .invalid top-level name is reserved and never resolves.
			ClusterDetectionResult result = new ClusterDetector().ProcessCheck("nosuchhost.invalid");

			Assert.False(result.wasHostFound);
			Assert.False(result.isPartOfaCluster);
		}
	}
}
