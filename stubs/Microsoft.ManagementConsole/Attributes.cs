// Stand-in for the MMC 3.0 SDK (Microsoft.ManagementConsole.dll): the attributes the snap-ins are
// declared with. The console host (ConsoleHost.cs) reads them to load snap-ins and extensions.
using System;

namespace Microsoft.ManagementConsole
{
	/// <summary>
	/// The SDK's SnapInSettingsAttribute also carries settings such as Description and Version,
	/// which this stub leaves out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SnapInSettingsAttribute : Attribute
	{
		public SnapInSettingsAttribute(string guid) { Guid = new Guid(guid); }
		public Guid Guid { get; private set; }
		public string DisplayName { get; set; }
		public string Vendor { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SnapInAboutAttribute : Attribute
	{
		public SnapInAboutAttribute(string resourceModule) { ResourceModule = resourceModule; }
		public string ResourceModule { get; private set; }
		public bool ApplicationBaseRelative { get; set; }
		public int IconId { get; set; }
		public int LargeFolderBitmapId { get; set; }
		public int SmallFolderBitmapId { get; set; }
		public int SmallFolderSelectedBitmapId { get; set; }
		public int FolderBitmapsColorMask { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class PublishesNodeTypeAttribute : Attribute
	{
		public PublishesNodeTypeAttribute(string guid) { Guid = new Guid(guid); }
		public Guid Guid { get; private set; }
		public string Description { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NodeTypeAttribute : Attribute
	{
		public NodeTypeAttribute(string guid) { Guid = new Guid(guid); }
		public Guid Guid { get; private set; }
		public string Description { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SnapInHelpTopicAttribute : Attribute
	{
		public SnapInHelpTopicAttribute(string helpTopic) { HelpTopic = helpTopic; }
		public string HelpTopic { get; private set; }
		public bool ApplicationBaseRelative { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SnapInLinkedHelpTopicAttribute : Attribute
	{
		public SnapInLinkedHelpTopicAttribute(string helpTopic) { HelpTopic = helpTopic; }
		public string HelpTopic { get; private set; }
		public bool ApplicationBaseRelative { get; set; }
	}
}

namespace Microsoft.ManagementConsole.Advanced
{
	// A namespace extension is loaded under every node of the node types it names.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ExtendsNodeTypeAttribute : Attribute
	{
		public ExtendsNodeTypeAttribute(string guid) { Guid = new Guid(guid); }
		public Guid Guid { get; private set; }
	}
}
