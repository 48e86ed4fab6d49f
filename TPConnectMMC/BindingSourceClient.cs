using System;
using System.ComponentModel;
using DalroTo.Common.Localization;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// Names the localized string that heads the column of a bound property; a grid that makes
    /// its own columns shows it as the header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BindingSourceColumnAttribute : DisplayNameAttribute
    {
        public BindingSourceColumnAttribute(string resourceId)
        {
            ResourceId = resourceId;
        }

        public string ResourceId { get; private set; }

        public override string DisplayName
        {
            get { return LocalizedResources.GetString(ResourceId); }
        }
    }

    /// <summary>
    /// A client as a grid row. Edits of TPUID and AuthId go to the client behind it.
    /// </summary>
    public class BindingSourceClient
    {
        private IClient m_client;

        public BindingSourceClient(IClient client)
        {
            m_client = client;
        }

        public IClient GetBackingData()
        {
            return m_client;
        }

        [BindingSourceColumn("COLUMN_Address")]
        public string Address { get { return m_client.Address; } }

        [BindingSourceColumn("COLUMN_TPUID")]
        public uint TPUID { get { return m_client.TPUID; } set { m_client.TPUID = value; } }

        [BindingSourceColumn("COLUMN_AuthId")]
        public uint AuthId { get { return m_client.AuthId; } set { m_client.AuthId = value; } }

        [BindingSourceColumn("COLUMN_LastConnectionStartTime")]
        public DateTime? LastConnectionStartTime { get { return m_client.LastConnectionStartTime; } }

        [BindingSourceColumn("COLUMN_LastConnectionEndTime")]
        public DateTime? LastConnectionEndTime { get { return m_client.LastConnectionEndTime; } }

        [BindingSourceColumn("COLUMN_Valid")]
        public bool Valid { get { return m_client.Valid; } }

        [BindingSourceColumn("COLUMN_Connected")]
        public bool Connected { get { return m_client.Connected; } }

        [BindingSourceColumn("COLUMN_Locked")]
        public bool Locked { get { return m_client.Locked; } }

        [BindingSourceColumn("COLUMN_ThinClient")]
        public bool ThinClient { get { return m_client.ThinClient; } }
    }

    public class BindingSourceList : BindingList<BindingSourceClient>
    {
    }
}
