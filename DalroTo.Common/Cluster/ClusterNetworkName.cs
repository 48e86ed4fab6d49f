/*
 * Wraps a WMI object for a cluster network name and caches two strings from it: its public Name
 * property and the Name entry of its embedded PrivateProperties object. A null object throws
 * ArgumentException. Any failure while reading resets both strings to empty, so the two properties
 * never throw and return empty on error.
 */
using System;
using System.Management;

namespace DalroTo.Common.Cluster
{
  class ClusterNetworkName
  {
    protected String strName;
    protected String strNetworkName;


    public ClusterNetworkName(ManagementObject networkName)
    {
      strName = String.Empty;
      strNetworkName = String.Empty;

      if (null == networkName)
        throw new ArgumentException("Invalid network name object specified.");

      try
      {
        // Get public properties of the network name
        strName = (String)networkName["Name"];

        // Get private properties
        ManagementBaseObject privateProps = (ManagementBaseObject)networkName.GetPropertyValue("PrivateProperties");

        if (null != privateProps)
          strNetworkName = (String)privateProps["Name"];
      }
      catch (Exception)
      {
        strName = String.Empty;
        strNetworkName = String.Empty;
      }
    }

    public String Name { get { return strName; } }
    public String NetworkName { get { return strNetworkName; } }
  }
}
