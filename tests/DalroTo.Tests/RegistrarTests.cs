/*
 * Checks the extension registrar singleton directly. Registering twice under one GUID keeps the
 * first registration. Mounting an unregistered GUID fails and leaves the mounted count unchanged.
 * Adding a child node twice for one machine succeeds both times but reaches the extension only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DalroTo.DotPrint.INC;
using DalroTo.VelmeBex;
using Xunit;

namespace DalroTo.Tests
{
	[Collection("console")]
	public class RegistrarTests
	{
		// an extension that registers with an in-process object, as native extensions do
		class InProcessExtension : ITPSnapInExt
		{
			public readonly List<string> Added = new List<string>();
			/// <summary>
			/// Records each machine and hands back the running count as the node handle, so the
			/// first add gets 1.
			/// </summary>
			public void AddMachine(string machine, ref ulong hNode) { Added.Add(machine); hNode = (ulong)Added.Count; }
			public void RemoveMachine(ulong hNode) { }
		}

		/// <summary>
		/// A system icon's handle, passed only as an icon value for registration.
		/// </summary>
		static ulong IconHandle { get { return (ulong)SystemIcons.Application.Handle.ToInt64(); } }

		public RegistrarTests(ConsoleFixture fixture) { }

		[Fact]
		public void AddChildNodeForAnUnregisteredExtensionMountsNothing()
		{
			// Counted before and after, because the registrar is a singleton that other tests may
			// already have mounted extensions on.
			int mounted = TPMMCRegister.Instance.MountedExtensions.Count;
			Assert.False(TPMMCRegister.Instance.AddChildNode(Guid.NewGuid().ToString(), "PRINTSRV1"));
			Assert.Equal(mounted, TPMMCRegister.Instance.MountedExtensions.Count);
		}

		[Fact]
		public void RegistrationRulesSingletonAndMountedState()
		{
			string guid = Guid.NewGuid().ToString();
			InProcessExtension extension = new InProcessExtension();
			TPMMCRegister.Instance.RegisterExtension("First", 1, guid, 5, IconHandle, extension);
			// A second registration under the same GUID does not replace the first.
			TPMMCRegister.Instance.RegisterExtension("Second", 0, guid, 1, IconHandle, new InProcessExtension());
			Assert.Equal("First", TPMMCRegister.Instance.RegisteredExtensions[guid]._name);
			Assert.True(TPMMCRegister.Instance.IsSingleton(guid));
			Assert.False(TPMMCRegister.Instance.IsSingleton(Guid.NewGuid().ToString()));
			Assert.False(TPMMCRegister.Instance.IsMounted(guid));

			Assert.True(TPMMCRegister.Instance.AddChildNode(guid, "PRINTSRV1"));
			// The repeat call for the same machine still returns true but does not reach the
			// extension again.
			Assert.True(TPMMCRegister.Instance.AddChildNode(guid, "PRINTSRV1"));
			Assert.Equal(new[] { "PRINTSRV1" }, extension.Added);
			Assert.True(TPMMCRegister.Instance.IsMounted(guid));
			Assert.Single(TPMMCRegister.Instance.GetMountedExtensions(guid));
		}
	}
}
