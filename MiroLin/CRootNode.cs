/*
 * Scope node for one machine. The constructor probes the remote version and the cluster state,
 * then installs exactly one view: a host-unreachable warning, a version-conflict warning, a
 * cluster-needs-premium-license warning, or else a form view hosting TPPrintControl2. In the
 * form-view case it also publishes the machine name as shared data. Three static events carry the
 * server name as the sender, so handlers serve every node in the process and tell nodes apart by
 * that value. TPShowPropertyPages stores the control and the starting page before calling
 * ShowPropertySheet, which leads to OnAddPropertyPages.
 */
using System;
using Microsoft.ManagementConsole;
using System.Xml.Serialization;
using System.Management;
using DalroTo.Common.Cluster;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using System.Windows.Forms;


namespace DalroTo.DotPrint.MiroLin
{
    [NodeTypeAttribute("{C9296E3E-F649-4d14-A1FA-E22A34D5865C}", Description = "DalroTo Engine Node")]
	public class CRootNode : ScopeNode
	{
		/// <summary>
		/// Format id under which the constructor publishes the machine name and which
		/// OnGetSharedData answers.
		/// </summary>
		private static string CLIP_MACHINE = "MMC_SNAPIN_MACHINE_NAME";

		#region public members
		/// <summary>
		/// Set by TPShowPropertyPages or SetControl; OnAddPropertyPages calls methods on it, so it
		/// must be set before a property sheet is built.
		/// </summary>
		public TPPrintControl2 m_Control;
		#endregion	//public

		#region public delegates
		/// <summary>
		/// Static, so one subscriber list serves all nodes; the sender passed is the node's server
		/// name string.
		/// </summary>
		public static event EventHandler RefreshEvent;
		protected static void raise_RefreshEvent(object sender, EventArgs e)
		{
			// Copying the delegate to a local keeps a handler that unsubscribes between the null
			// check and the call from causing a null invocation.
			EventHandler h = RefreshEvent;

			if (h != null)
				h(sender, e);
		}

		public static event EventHandler RefreshServerSettingsEvent;
		protected static void raise_RefreshServerSettingsEvent(object sender, EventArgs e)
		{
			EventHandler h = RefreshServerSettingsEvent;

			if (h != null)
				h(sender, e);
		}

		public static event EventHandler SetServerNameEvent;
		protected static void raise_SetServerNameEvent(object sender, EventArgs e)
		{
			EventHandler h = SetServerNameEvent;
			if (h != null)
				h(sender, e);
		}
		#endregion	//public delegates


		#region public methods
		public void TPShowPropertyPages(TPPrintControl2 ctrl, string title, int activePage)
		{			
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 362, "Entering CRootNode::TriggerShowPropertyPagesEvent");
			
			m_Control = ctrl;
			
			// The active page index is stored before the sheet is requested: the first page reads it.
			m_ActivePage = activePage;

			ShowPropertySheet(title);
		}

		/// <summary>
		/// Always opens the sheet on the first page, index 0.
		/// </summary>
		public void TPShowPropertyPages(TPPrintControl2 ctrl, string title)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 348, "Entering CRootNode::TriggerShowPropertyPagesEvent");
			
			m_Control = ctrl;
			
			m_ActivePage = 0;

			ShowPropertySheet(title);
		}
		
		public void SetControl(TPPrintControl2 ctrl)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 376, "Entering CRootNode::SetControl");
			m_Control = ctrl;
		}
		
		public void TriggerRefreshEvent()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 323, "Entering CRootNode::TriggerRefreshEvent");
			
			raise_RefreshEvent(m_strServer, new EventArgs());
		}

		public void TriggerRefreshServerSettings(int Status)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 332, "Entering CRootNode::TriggerRefreshServerSettings");

			// The sender is a two-element string array holding the server name and the status as
			// decimal text, for example { "SRV1", "3" }.
			raise_RefreshServerSettingsEvent(new String[] { m_strServer, Status.ToString()}, new EventArgs());
		}
		
		public void TriggerSetServerName()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 312, "Entering CRootNode::TriggerSetServerName");

			raise_SetServerNameEvent(m_strServer, new EventArgs());
        }
		#endregion	//public methods
		
		#region public properties
		public int ActivePage
		{
			set
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 174, "Entering CRootNode::ActivePage::set");
				m_ActivePage = value;
			}
			get
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 182, "Entering CRootNode::ActivePage::get");
				return m_ActivePage;
			}
		}
		#endregion	//public properties

		#region constructor
		public CRootNode(string strServer)
			: base (false)
		{
			m_strServer = strServer;
			m_ActivePage = 0;

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 55, "Entering CRootNode::CRootNode");
			
			DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);
			ImageIndex = 0;

			// Stays null if the connection throws, and null is handled like an unreachable host
			// below.
			RemoteVersion rv = null;

			try
			{
				rv = new RemoteVersion(m_strServer);
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, @"CRootNode.cpp", 71, "Could not connect to remote machine: {0}", e.ToString());
			}

			// A failed cluster query leaves this false, so the machine is treated as stand-alone.
			bool bIsCluster = false;

			try
			{
				WMITrackingHelper helper = new WMITrackingHelper();
				// Any state other than STAND_ALONE counts as a cluster.
				bIsCluster = (CLUSTER_STATE.STAND_ALONE != WMITrackingHelper.GetClusterState(m_strServer));
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, @"CRootNode.cpp", 86, "Could not initialize and query cluster status: {0}", e.ToString());
			}

			// The first matching case wins. For example, a reachable, version-compatible
			// stand-alone host without a premium license still gets the form view, because the
			// license check applies only to clusters.
			if (null == rv || !rv.IsReachable())
			{
				MessageViewDescription viewDescription = new MessageViewDescription(LocalizedResources.GetString("STRING_Warning"),
																					LocalizedResources.GetString("MESSAGE_HostAccessFailed"),
																					MessageViewIcon.Warning);
				viewDescription.DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);

				ViewDescriptions.Add(viewDescription);
			}
			else if (null != rv && !rv.IsVersionCompatible())
			{
				MessageViewDescription viewDescription = new MessageViewDescription(LocalizedResources.GetString("STRING_Warning"),
																					LocalizedResources.GetString("WARN_REMOTE_VERSION_CONFLICT"),
																					MessageViewIcon.Warning);
				viewDescription.DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);

				ViewDescriptions.Add(viewDescription);
			}
			else if (bIsCluster && (null == rv || !rv.HasPremiumLicense()))
			{
				MessageViewDescription viewDescription = new MessageViewDescription(LocalizedResources.GetString("STRING_Warning"),
																					LocalizedResources.GetString("STRING_NeedPremiumLicensesCluster"),
																					MessageViewIcon.Warning);
				viewDescription.DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);

				ViewDescriptions.Add(viewDescription);
			}
			else
			{
				FormViewDescription fvd = new FormViewDescription();
				fvd.DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);
				fvd.ViewType = typeof(TPPrintFormView);
				fvd.ControlType = typeof(TPPrintControl2);
				ViewDescriptions.Add(fvd);

				// Only the form-view case publishes the machine name, encoded as UTF-16 bytes; the
				// warning views publish nothing.
				WritableSharedDataItem sd = new WritableSharedDataItem(CLIP_MACHINE, false);
	
				sd.SetData(System.Text.Encoding.Unicode.GetBytes(m_strServer));
					
				SharedData.Add(sd);
			}

			// Each branch adds exactly one view, so index 0 is always the view chosen above.
			ViewDescriptions.DefaultIndex = 0;
		}
		#endregion	//constructor
		
		#region protected methods
		protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 151, "Entering CRootNode::OnAction");
		}
		
		protected override void OnExpand(AsyncStatus status)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 158, "Entering CRootNode::OnExpand");
		}
		
		/// <summary>
		/// A refresh only forwards to the static RefreshEvent, with this node's server name as the
		/// sender.
		/// </summary>
		protected override void OnRefresh(AsyncStatus status)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 165, "Entering CRootNode::OnRefresh");
             
			TriggerRefreshEvent();
		}

		/// <summary>
		/// The license page is always added, and the spooler-flags page only when the control
		/// reports no cluster. Tracking status is parsed from trackingInfo[3]. If fetching or
		/// parsing throws, the method returns early, so neither the tracking page nor the
		/// thin-share page is added. A status of 3 skips only the tracking page; for example, "1"
		/// adds it.
		/// </summary>
		protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
    	{
			LicenseConfigPropPage prop1 = new LicenseConfigPropPage(m_strServer, m_Control);
			propertyPageCollection.Add(prop1);

			if (m_Control.IsNoCluster())
            {
				TPSpoolerFlagsPropPage prop2 = new TPSpoolerFlagsPropPage(m_strServer, m_Control);
				propertyPageCollection.Add(prop2);
			}

			int tmpStatus = 0;

			try
			{
				TPSettings config = new TPSettings(m_strServer);
				config.FetchTrackingInfo();
				tmpStatus = int.Parse(config.trackingInfo[3]);
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, @"CRootNode.cpp", 208, "Tracking info struct doesn't contain a valid tracking status. Message: " + e.Message);
				return;
			}
			if (tmpStatus != 3)
			{
				TrackingPropPage prop3 = new TrackingPropPage(m_strServer, m_Control);
				propertyPageCollection.Add(prop3);
			}

			if (m_Control.IsThinShareEditable())
			{
				TPThinShareFlagsPropPage prop4 = new TPThinShareFlagsPropPage(m_strServer, m_Control);
				propertyPageCollection.Add(prop4);
			}
		}

        /// <summary>
        /// Returns the UTF-16 bytes of the server name for the CLIP_MACHINE format and null for any
        /// other format.
        /// </summary>
        protected virtual byte[] OnGetSharedData(WritableSharedDataItem sharedDataItem)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"CRootNode.cpp", 297, "Entering CRootNode::OnGetSharedData");

			byte[] sharedData = null;

			System.Windows.Forms.MessageBox.Show("callback ");

			if (sharedDataItem.ClipboardFormatId == CLIP_MACHINE)
			{
				sharedData = System.Text.Encoding.Unicode.GetBytes(m_strServer);
			}

			return (sharedData);
		}

        protected void ApplyCurrentPropertyPage()
        {
        }
		#endregion	//protected methods

		#region private data

		private string m_strServer;
		/// <summary>
		/// Starting page index for the property sheet; the constructor and the two-argument
		/// TPShowPropertyPages reset it to 0.
		/// </summary>
		private int m_ActivePage;

		#endregion	//private
	}
}
