using System;
using System.ServiceProcess;
using System.Threading;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// The TPConnect service of a server, as the service control manager there sees it.
    /// </summary>
    public class TPConnectionService
    {
        private string m_server;

        public TPConnectionService(string server)
        {
            m_server = server;
        }

        /// <summary>
        /// False also when the server or the service cannot be reached.
        /// </summary>
        public bool IsRunning()
        {
            try
            {
                return new ServiceController("TPConnect", m_server).Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the service and waits up to 30 seconds until it runs; false if it does not.
        /// </summary>
        public bool Start()
        {
            try
            {
                new ServiceController("TPConnect", m_server).Start();
            }
            catch (Exception)
            {
                return false;
            }
            for (int i = 0; i < 60 && !IsRunning(); i++)
            {
                Thread.Sleep(500);
            }
            return IsRunning();
        }
    }
}
