/*
 * Collects status data for one server into public properties: the license server address, three
 * spooler flags as localized on/off/error text, tracking info, and ThinShare settings. Each Fetch
 * method builds a helper from the server name given to the constructor and stores what it returns
 * in the matching field. FetchAll runs the four fetches in sequence. Values stay at their defaults
 * until the matching Fetch runs or a caller sets them. The parameterless constructor leaves the
 * server name null, and the helpers receive it unchanged.
 */
using System;
using System.Text;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    public class TPSettings
    {
        private LicenseServerAddress m_licenseServer;
        public LicenseServerAddress licenseServer
        {
            get { return m_licenseServer; }
            set { m_licenseServer = value; }
        }

        private string[] m_spoolerFlags;
        public string[] spoolerFlags
        {
            get { return m_spoolerFlags; }
            set { m_spoolerFlags = value; }
        }

        private string[] m_trackingInfo;
        public string[] trackingInfo
        {
            get { return m_trackingInfo; }
            set { m_trackingInfo = value; }
        }
        // ThinShare 
        private object[] m_thinShareInfo;
        public object[] thinShareInfo
        {
            get { return m_thinShareInfo; }
            set { m_thinShareInfo = value; }
        }

        private int m_thinShareStatus;
        public int thinShareStatus
        {
            get { return m_thinShareStatus; }
            set { m_thinShareStatus = value; }
        }


        private string m_Server;

        public TPSettings(string server)
        {
            m_Server = server;
        }

        public TPSettings()
        {

        }


        public void FetchLicenseServer()
        {
            // get License server address
            LicenseServerHelper lsHelper = new LicenseServerHelper(m_Server);
            m_licenseServer = lsHelper.GetLicenseServerAddress(); 
        }

        public void FetchSpoolerFlags()
        {
            // Localization must be ready before any strings are looked up. On failure this throws
            // before the spoolerFlags field is touched.
            if ( !LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization") )
            {
                throw new Exception("Localization failed!");
            }

            // init before pulling
            string[] result = new string[3];
            // The array is stored before it is filled, so if the query below throws, the field
            // keeps all three "off" defaults.
            m_spoolerFlags = result;
            result[0] = LocalizedResources.GetString("STRING_off");
            result[1] = LocalizedResources.GetString("STRING_off");
            result[2] = LocalizedResources.GetString("STRING_off");

            int spoolerFlagsRaw = new WMISpoolerFlags(m_Server).GetSpoolerFlagsValue();
            if ( WMISpoolerFlags.SPOOLER_FLAGS_ERROR != spoolerFlagsRaw ) // query returned no error
            {
                // On little-endian platforms bytes[0] is the lowest byte, and only its bits 0 to 2
                // are read. For example, a raw value of 5 sets 0x01 and 0x04, giving on, off, on.
                byte[] bytes = BitConverter.GetBytes(spoolerFlagsRaw);

                if (0 != (bytes[0] & 0x01))
                    result[0] = LocalizedResources.GetString("STRING_on");

                if (0 != (bytes[0] & 0x02))
                    result[1] = LocalizedResources.GetString("STRING_on");

                if (0 != (bytes[0] & 0x04))
                    result[2] = LocalizedResources.GetString("STRING_on");
            }
            else
            {
                // The error sentinel marks all three flags as errors rather than off.
                result[0] = LocalizedResources.GetString("STRING_Error");
                result[1] = LocalizedResources.GetString("STRING_Error");
                result[2] = LocalizedResources.GetString("STRING_Error");
            }
        }


        public void FetchTrackingInfo()
        {
            m_trackingInfo = WMITrackingHelper.GetTrackingInfo(m_Server);
        }


        public void FetchThinShareInfo()
        {
            ThinShareHelper helper = new ThinShareHelper(m_Server);

            // get the ThinShare configuration
            m_thinShareStatus = (int)helper.GetThinShareSettings();

            // translate to viewable format
            m_thinShareInfo = helper.GetHumanReadableThinShareSettings();
        }


        public void FetchAll()
        {
            // The fetches run in order, so an exception from one, such as a localization failure,
            // stops the ones after it.
            FetchLicenseServer();
            FetchSpoolerFlags();
            FetchTrackingInfo();
            FetchThinShareInfo();
        }

    }

}
