using System;
using System.Collections.Generic;
using System.Management;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// What the client list shows: the clients and the connection they come from.
    /// </summary>
    public interface IContentGenerator
    {
        /// <summary>
        /// The clients as they are now; null when there are none or they cannot be read.
        /// </summary>
        IClient[] Clients { get; }

        object DataSource { get; }
    }

    public delegate IContentGenerator CreateNewContentGeneratorDelegate();

    /// <summary>
    /// The valid client sessions of a server, read again on every use of Clients. DataSource is
    /// the WMIMethods they are read and written through.
    /// </summary>
    public class SessionContentGenerator : IContentGenerator
    {
        private WMIMethods m_wmimethods;

        public SessionContentGenerator(string server)
        {
            m_wmimethods = new WMIMethods(server);
        }

        public IClient[] Clients
        {
            get
            {
                ManagementObjectCollection sessions = m_wmimethods.GetInstances();
                if (sessions == null)
                    return null;
                List<IClient> clients = new List<IClient>();
                foreach (ManagementObject session in sessions)
                {
                    clients.Add(new DefaultClient(session));
                }
                return clients.ToArray();
            }
        }

        public object DataSource
        {
            get { return m_wmimethods; }
        }
    }

    public class TargetHostNotAccessibleException : Exception
    {
        public TargetHostNotAccessibleException(string server, Exception inner)
            : base("The server " + server + " cannot be reached.", inner)
        {
        }
    }
}
