using System;
using System.Net;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Holds a license server's management address in two forms: a legacy URL in mngntUrl, or parts
    /// that are put together into a URI when proto and path are both set.
    /// </summary>
    public class LicenseServerAddress
    {
        /// <summary>
        /// The protocol being used by the Management URL.
        /// </summary>
        public String proto;
        /// <summary>
        /// The DNS name or IP address being used by the Management URL.
        /// </summary>
        public String address;
        /// <summary>
        /// The port number being used by the Management URL. If it is 0, 80
        /// or 65535, no port colon appears in the rendered address.
        /// </summary>
        public UInt16 port;
        /// <summary>
        /// The root of the management path for the license server.
        /// </summary>
        public String path;
        /// <summary>
        /// The legacy URL for an upgradeable license server's management address.
        /// </summary>
        public String mngntUrl;
        /// <summary>
        /// Set TRUE if the address member is read-only.
        /// </summary>
        public Boolean addressIsReadOnly;
        /// <summary>
        /// Set TRUE if the port member is read-only.
        /// </summary>
        public Boolean portIsReadOnly;
        /// <summary>
        /// Set TRUE if the mngntUrl member is read-only.
        /// </summary>
        public Boolean mngntUrlIsReadOnly;

        /// <summary>
        /// Only this constructor sets the read-only flags; the other constructors leave them false.
        /// </summary>
        public LicenseServerAddress(
               String addr, UInt16 prt, String url,
               bool addrRO, bool prtRO, bool urlRO )
        {
            proto = null;
            address = addr;
            port = prt;
            path = null;
            mngntUrl = url;
            addressIsReadOnly = addrRO;
            portIsReadOnly = prtRO;
            mngntUrlIsReadOnly = urlRO;
        }

        /// <summary>
        /// proto and path are null, so ToString always returns mngntUrl for an instance built this
        /// way.
        /// </summary>
        public LicenseServerAddress(String addr, UInt16 prt, String url)
        {
            proto = null;
            address = addr;
            port = prt;
            path = null;
            mngntUrl = url;
        }
        public LicenseServerAddress(
               String pro, String addr, UInt16 prt, String pth, String url)
        {
            proto = pro;
            address = addr;
            port = prt;
            path = pth;
            mngntUrl = url;
        }

        /// <summary>
        /// Render the address as a string, either as a legacy Management URL
        /// or as a RESTful URI, where <c>proto</c> was set; add brackets
        /// around IPv6 addresses when possible.
        /// </summary>
        public override String ToString()
        {
            if (proto != null && path != null)
            {
                IPAddress ipAddr = null;
                String host = address;
                // Only addresses that parse as IPv6 get brackets; DNS names and IPv4 addresses are
                // used unchanged. The brackets go into the rendered text only; the address field
                // keeps its value, so Equals compares what was set.
                if ((IPAddress.TryParse(address, out ipAddr)) &&
                    (ipAddr.AddressFamily ==
                     System.Net.Sockets.AddressFamily.InterNetworkV6))
                {
                    host = String.Format( "[{0}]", ipAddr.ToString() );
                }
                return String.Format( "{0}://{1}{2}{3}",
                                       proto,
                                       host,
                                       ( ( port > 0 ) && ( port < 65535 ) && ( port != 80 ) ) ? ( ":" + Convert.ToString( port ) ) : "",
                                       path );
            }
            return mngntUrl;
        }

        /// <summary>
        /// proto and path are not compared, so two instances that render to different URIs can
        /// still be equal. A null other throws NullReferenceException.
        /// </summary>
        public bool Equals( LicenseServerAddress other )
        {
            return ( other.address == address &&
                     other.port == port &&
                     other.mngntUrl == mngntUrl );
        }
    }
}
