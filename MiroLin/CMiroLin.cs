/*
 * Hosts an MMC namespace extension that adds one CRootNode per machine under the node it extends.
 * The constructor loads localized strings and the node images, and throws if localization cannot
 * start. OnInitialize opens an IPC remoting channel in this process and publishes a TPSnapInExtNET
 * object that points back to this instance. It then registers the extension, with its icon bytes,
 * through a proxy to an ITPMMCRegisterNET endpoint. AddMachineImpl builds each machine node and
 * tags it with an id from a process-wide counter. The node's Remove action sends that id, with the
 * snap-in GUID, back through the same registrar.
 */
using System;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.IO;
using System.Drawing;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin {
    [SnapInSettingsAttribute("{39C6C983-6A4A-4714-9185-45B7F5D7EC1A}", DisplayName = "DalroTo Engine", Vendor = "DalroTo GmbH")]
    [SnapInAboutAttribute("MiroLin.dll", ApplicationBaseRelative = true, LargeFolderBitmapId = 110, SmallFolderBitmapId = 106, SmallFolderSelectedBitmapId = 106, FolderBitmapsColorMask = 0xFF00FF, IconId = 111)]
    [PublishesNodeType("{C9296E3E-F649-4d14-A1FA-E22A34D5865C}", Description = "DalroTo Engine Node")]
    [SnapInHelpTopicAttribute("MiroLin.chm", ApplicationBaseRelative = true)]
    [SnapInLinkedHelpTopicAttribute("MiroLin.chm", ApplicationBaseRelative = true)]
    [Microsoft.ManagementConsole.Advanced.ExtendsNodeTypeAttribute("{53F21A59-11E5-4ee3-8ED2-3D4337FC854A}")]
    public class CMiroLin : NamespaceExtension {

        /// <summary>
        /// Has the same signature as AddMachineImpl; the out value is the id later stored in the
        /// node's Tag and sent back on removal.
        /// </summary>
        public delegate void AddMachine(String strMachineName, out UInt64 hNode);

        #region members
        private static string CLIP_EXTENSION_ID = "MMC_TPMODULEEXT_ID";
        private static string CLIP_EXTENSION_DATA = "MMC_TPMODULEEXT_DATA_{0}";
        /// <summary>
        /// Static, so every instance in the process shares one counter; ids only grow and are not
        /// handed out again after a removal.
        /// </summary>
        private static UInt64 _tpExtId = 0;
        private static IpcServerChannel _ipcServerChannel;
        private static IpcClientChannel _ipcClientChannel;
        private static ObjRef _objRef;
        private SharedDataItem m_ExtensionData;
        private string m_strServer;
       #endregion      // members
 
        #region constructor/destructor
        /// <summary>
        /// Both image lists get a single image at index 0, which CRootNode selects through
        /// ImageIndex = 0; magenta pixels are treated as transparent.
        /// </summary>
        public CMiroLin() {
            DbgLog.GetInstance().Initialize();

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 47, "Entering CMiroLin::CMiroLin");
          
            DalroTo.Common.Localization.TPLocal.SetCurrentUICulture(false);
        
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }

            LargeImages.Add((Image)LocalizedResources.GetObject("knoten_dotprint_32"), Color.Magenta);

            SmallImages.Add((Image)LocalizedResources.GetObject("knoten_dotprint_16"), Color.Magenta);
        }
        #endregion

        #region public methods
        /// <summary>
        /// A null or empty name means the local computer. m_strServer is overwritten on every call,
        /// so afterwards it holds only the most recently added machine.
        /// </summary>
        public void AddMachineImpl(string strMachineName, out UInt64 hNode) {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 218, "Entering CMiroLin::AddMachineImpl");
            
            if(String.IsNullOrEmpty(strMachineName))
                m_strServer = System.Windows.Forms.SystemInformation.ComputerName;
            else             
                m_strServer = strMachineName;
           
            Microsoft.ManagementConsole.Action action = new Microsoft.ManagementConsole.Action(LocalizedResources.GetString("STRING_Remove"), "");
            // RemoveMachine casts the sender to CRootNode and reads its Tag as the id, so that Tag
            // must keep holding the UInt64 set below.
            action.Triggered += new Microsoft.ManagementConsole.Action.ActionEventHandler(RemoveMachine);

			// Incremented before use, so the first node gets id 1, the next gets 2, and so on.
			_tpExtId++;
			hNode = _tpExtId;

            CRootNode node = new CRootNode(m_strServer);
            node.DisplayName = String.Format(LocalizedResources.GetString("TITLE_ROOTNODE_MACHINE"), m_strServer);

			node.Tag = hNode;

            // Inserting at index 0 puts Remove first among the node's actions.
            node.ActionsPaneItems.Insert(0, action);
			
			PrimaryNode.Children.Add(node);
        }
        #endregion

        #region protected methods

        protected override void OnInitialize() {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 65, "Initialize SnapIn");
			
			// Index 0 exists because the attribute is declared on this class; its GUID identifies
			// the extension both here and in RemoveMachine.
			SnapInSettingsAttribute attribute = (SnapInSettingsAttribute)(GetType().GetCustomAttributes(typeof(SnapInSettingsAttribute), false)[0]);

            // The channel must be set up before the proxy below is used, because the proxy's calls
            // go over a registered IPC channel.
            EnableRemoting(attribute.Guid.ToString());

            DalroTo.DotPrint.INC.ITPMMCRegisterNET Registerer = ConnectToRemotingObject();

			System.Drawing.Icon icon = (System.Drawing.Icon)LocalizedResources.GetObject("knoten_dotprint_32_icon");
            MemoryStream IconStream = new System.IO.MemoryStream();
            icon.Save(IconStream);
            // ToArray still works after Close on a MemoryStream and returns only the written
            // icon bytes.
            IconStream.Close();

			// RemoveMachine sends the same GUID string, so the registrar can match removals to
			// this registration.
			Registerer.RegisterExtension("DalroTo Engine", 0, attribute.Guid.ToString(), 2, IconStream.ToArray());
		}

        protected override void OnShutdown(AsyncStatus status) {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 249, "Entering CMiroLin::OnShutdown");

            base.OnShutdown(status);

            // Completes the asynchronous shutdown only after the base class has run its own
            // shutdown.
            status.Complete("", true);
        }
        #endregion      // protected methods

        #region private methods
        /// <summary>
        /// Adds a shared data item for the LorlaTia format, reads its bytes and decodes them as
        /// UTF-16. It returns true only for a non-empty id. On any exception it also clears
        /// m_ExtensionData and m_strServer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool GetClipboardData() {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 87, "Entering CMiroLin::GetClipboardData");

            try {
                SharedDataItem extensionData = new SharedDataItem(LorlaTia.ClipboardFormatId);
                PrimaryNode.SharedData.Add(extensionData);
                byte[] data = PrimaryNode.SharedData.GetItem(LorlaTia.ClipboardFormatId).GetData();
				string strExtensionId;

				if (null != data)
					strExtensionId = System.Text.Encoding.Unicode.GetString(data);
				else
					strExtensionId = String.Empty;

                if (String.IsNullOrEmpty(strExtensionId)) {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, @"MiroLin.cpp", 99, "Invalid extension id specified.");
                    return false;
                }
                return true;
            }
            catch (Exception e) {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, @"MiroLin.cpp", 107, "Exception occurred while reading clipboard ({0}).", e.Message);
                m_ExtensionData = null;
                m_strServer = null;
                return false;
            }
        }
        
        /// <summary>
        /// Asks the remote registrar to remove the machine identified by this snap-in's GUID and
        /// the id stored in the node's Tag.
        /// </summary>
        private void RemoveMachine(Object sender, ActionEventArgs e) {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 193, "Entering CMiroLin::RemoveMachine");
            
			CRootNode node = (CRootNode)sender;
			
			DalroTo.DotPrint.INC.ITPMMCRegisterNET Registerer = ConnectToRemotingObject();

			SnapInSettingsAttribute attribute = (SnapInSettingsAttribute) (GetType().GetCustomAttributes(typeof(SnapInSettingsAttribute), false)[0]);
			UInt64 Id = (UInt64)node.Tag;

			Registerer.RemoveMachine(attribute.Guid.ToString(), Id);
		}

		/// <summary>
		/// Does nothing once a channel named "ipc" exists in the process, so
		/// TPSnapInExtNET.MMCExtension keeps pointing at the instance that ran this first. The port
		/// name is built like "&lt;IpcPortName&gt;-1234-{guid}" for process 1234.
		/// </summary>
		private void EnableRemoting(string strGUID)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 119, "Entering CMiroLin::EnableRemoting");
            
            	// The channel created below carries no "name" entry, so it registers under
            	// IpcChannel's default name "ipc", and this lookup finds it on later calls.
            	IpcChannel serverChannel = (IpcChannel)ChannelServices.GetChannel("ipc");

			if (null == serverChannel)
			{
				System.Collections.IDictionary props = new System.Collections.Hashtable();
				props["portName"] = string.Format("{0}-{1}-{2}", LorlaTia.IpcPortName, System.Diagnostics.Process.GetCurrentProcess().Id, strGUID);
				//the following is necessary because we could try to open multiple IPC channels per process:
				props["exclusiveAddressUse"] = false;

				try
				{
					IpcChannel ipcChannel = new IpcChannel(props, null, null);
					ChannelServices.RegisterChannel(ipcChannel, false);
				}
				catch (Exception ex)
				{
					throw ex;
				}

				try
				{
					/* create an instance of the remote object and register it in the
					 * remoting service */
					TPSnapInExtNET snapInExtNET = new TPSnapInExtNET();
					// The static reference is set before publishing, so calls arriving through the
					// published object can reach this snap-in.
					TPSnapInExtNET.MMCExtension = this;
					// Publishes the instance at the object URI "TPSnapInExtNET" on the channel
					// registered above.
					RemotingServices.Marshal(snapInExtNET, "TPSnapInExtNET");
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}

		private DalroTo.DotPrint.INC.ITPMMCRegisterNET ConnectToRemotingObject()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, @"MiroLin.cpp", 165, "Entering CMiroLin::ConnectToRemotingObject");
			DalroTo.DotPrint.INC.ITPMMCRegisterNET Registerer = null;
			string strIpcChannel = string.Format("{0}-{1}", LorlaTia.IpcPortName, System.Diagnostics.Process.GetCurrentProcess().Id);

			try
			{
				Registerer = (DalroTo.DotPrint.INC.ITPMMCRegisterNET)RemotingServices.Connect(typeof(DalroTo.DotPrint.INC.ITPMMCRegisterNET),
					string.Format("ipc://{0}/TPMMCRegisterNET", strIpcChannel));
			}
			catch (Exception e)
			{
				throw e;
			}

			return Registerer;
		}		
		#endregion		// private methods
    }
}
