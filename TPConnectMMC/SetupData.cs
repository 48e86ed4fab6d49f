/*
 * Mutable holder for the TPConnect settings that WMIMethods.InsertSetupData copies onto each
 * TPConnect WMI instance: server and client ports, an int DisableIPList value and a string array
 * of IP entries.
 */
namespace Dalroto.DotPrint.TPConnectMMC
{
    public class SetupData
    {
        private int serverPort;
        private int clientPort;
        private int disableIPList;
        private string[] iPList;

        public SetupData()
        {
        }

        public int ServerPort
        {
            get { return serverPort; }
            set { serverPort = value; }
        }

        public int ClientPort
        {
            get { return clientPort; }
            set { clientPort = value; }
        }

        public int DisableIPList
        {
            get { return disableIPList; }
            set { disableIPList = value; }
        }

        public string[] IPList
        {
            // Returns the stored array itself, so a caller changing its elements changes this
            // object's list.
            get { return iPList; }
            set { iPList = value; }
        }
    }
}
