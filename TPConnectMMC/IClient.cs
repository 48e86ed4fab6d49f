using System;
using System.Management;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// A client session of the connection service (WMI class ActiveSessions). TPUID and AuthId
    /// are what the user edits; the rest is what the service reports.
    /// </summary>
    public interface IClient
    {
        uint TPUID { get; set; }
        uint AuthId { get; set; }
        string Address { get; }
        DateTime? LastConnectionStartTime { get; }
        DateTime? LastConnectionEndTime { get; }
        bool Valid { get; }
        bool Connected { get; }
        bool Locked { get; }
        bool ThinClient { get; }
    }

    /// <summary>
    /// A client read from an ActiveSessions instance; null gives a new, empty client.
    /// </summary>
    public class DefaultClient : IClient
    {
        public DefaultClient(ManagementBaseObject session)
        {
            if (session == null)
                return;
            TPUID = Convert.ToUInt32(session["TPUID"]);
            AuthId = Convert.ToUInt32(session["AuthKey"]);
            Address = (string)session["Address"];
            LastConnectionStartTime = ToDateTime(session["LastConnectionStartTime"]);
            LastConnectionEndTime = ToDateTime(session["LastConnectionEndTime"]);
            Valid = Convert.ToBoolean(session["IsValid"]);
            Connected = Convert.ToBoolean(session["Connected"]);
            Locked = Convert.ToBoolean(session["Locked"]);
            ThinClient = Convert.ToBoolean(session["ThinClient"]);
        }

        // WMI gives times as CIM datetime strings; an empty one means "never".
        private static DateTime? ToDateTime(object dmtf)
        {
            if (string.IsNullOrEmpty((string)dmtf))
                return null;
            return ManagementDateTimeConverter.ToDateTime((string)dmtf);
        }

        public uint TPUID { get; set; }
        public uint AuthId { get; set; }
        public string Address { get; private set; }
        public DateTime? LastConnectionStartTime { get; private set; }
        public DateTime? LastConnectionEndTime { get; private set; }
        public bool Valid { get; private set; }
        public bool Connected { get; private set; }
        public bool Locked { get; private set; }
        public bool ThinClient { get; private set; }
    }
}
