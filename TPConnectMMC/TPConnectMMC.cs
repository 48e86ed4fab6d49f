/*
 * Registers an MMC namespace extension that adds a connection node under two extended node types
 * when the target server runs a service named TPConnect. The constructor sets the UI culture and
 * loads localized resources, and throws if that fails. On initialization, the target machine name
 * is read from MMC shared data and that machine's service list is checked. The child node and its
 * icons are added only when the service is found.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Resources;
using System.ServiceProcess;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using DalroTo.Common;
using DalroTo.Common.Localization;

namespace Dalroto.DotPrint.TPConnectMMC
{
    [SnapInSettings("{5B5D04AE-0F62-436d-B28F-3403DBCCECFC}", DisplayName="Connection Service", Vendor="DalroTo GmbH")]
    [SnapInAbout("TPConnectMMC.dll", ApplicationBaseRelative = true, IconId = 103, LargeFolderBitmapId = 105, SmallFolderBitmapId = 104, SmallFolderSelectedBitmapId = 104, FolderBitmapsColorMask = 0x00FC02FC)]
    [ExtendsNodeType("{C9296E3E-F649-4d14-A1FA-E22A34D5865C}")]
    [ExtendsNodeType("{FEC6fB23-6685-11D7-908A-0003476A1D2A}")]
    public class TPConnectMMC : NamespaceExtension
    {
        public TPConnectMMC()
        {
            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.TPConnectMMC.TPConnectMMC")) 
            {
                throw new Exception("Localization failed!");
            }
        }

        protected override void OnInitialize() 
        {
            CDbgLog.GetInstance().Initialize();
            CDbgLog.GetInstance().Log("TPConnectMMC.cpp", 66, LogLevel.eLevel_Trace, "TPConnectMMC initialize", new object[0]);

            string server = ReadServer();
            // An empty name or a missing service leaves the snap-in with no child node.
            if (server != null && !string.IsNullOrEmpty(server) && CheckService(server))
            {
                PrimaryNode.Children.Add(new TPConnectNode(server));

                ResourceManager resources = new ResourceManager("Dalroto.DotPrint.TPConnectMMC.TPConnectMMC", Assembly.GetExecutingAssembly());
                LargeImages.Add((Icon)resources.GetObject("Connection_SnapIn"));
                SmallImages.Add((Icon)resources.GetObject("Connection_SnapIn"));
            }
        }
        private string ReadServer()
        {
            // determine the machine on which the computer management snap-in should operate
            PrimaryNode.SharedData.Add(new SharedDataItem("MMC_SNAPIN_MACHINE_NAME"));

            SharedDataItem item = PrimaryNode.SharedData.GetItem("MMC_SNAPIN_MACHINE_NAME");

            // A missing item or missing data gives an empty name, which OnInitialize rejects.
            byte[] machineKey = (item != null) ? item.GetData() : null;

            string MachineName = (machineKey != null) ? Encoding.Unicode.GetString(machineKey) : string.Empty;

            string ServerAddress = MachineName;
            // The name is decoded as UTF-16 and may end in NUL characters; everything from the
            // first NUL on is cut, so "SRV1\0" becomes "SRV1".
            int pos = MachineName.IndexOf("\0");
            if(pos >= 0)
                ServerAddress = MachineName.Substring(0, pos);

            // Any casing of localhost is normalized to lower case, so "LocalHost" becomes
            // "localhost".
            if (string.Compare(ServerAddress,"localhost",true) == 0)
            {
                ServerAddress ="localhost";
            }
            
            return ServerAddress;
        }
        /// <summary>
        /// Matches the service name without regard to case. An exception while listing the
        /// services, for example from an unreachable machine, is logged and treated as not
        /// installed.
        /// </summary>
        private bool CheckService(String server)
        {
            try
            {
                ServiceController[] sc_array = ServiceController.GetServices(server);
                for (int i = 0; i < sc_array.Length; i++)
                {
                    if (String.Compare(sc_array[i].ServiceName, "TPConnect", true) == 0)
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                CDbgLog.GetInstance().Log("TPConnectMMC.cpp", 157, LogLevel.eLevel_Fatal, "TPConnect service not installed" + ex.Message, new object[0]);
                return false;
            }
            CDbgLog.GetInstance().Log("TPConnectMMC.cpp", 161, LogLevel.eLevel_Fatal, "TPConnect service not found", new object[0]);
            return false;
        }
    }
}
