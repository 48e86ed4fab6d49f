/*
 * Keeps two lists of names, services and events, and stores them as XML in config.xml in the
 * executing assembly's folder. Load deserializes that file through XmlSerializer. When reading or
 * parsing fails for any reason, Load falls back to LoadDefaults, which fills both lists from
 * built-in arrays. Save writes the current lists back to the same path, so a later Load returns
 * them instead of the defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace DalroTo.DotPrint.MiroLin
{
    [System.Serializable]
    public class ConfigData
    {
        List<string> servicesList;
        List<string> eventsList;

        /// <summary>
        /// XmlSerializer reads and writes these public properties as XML elements; it does not
        /// touch the private fields behind them.
        /// </summary>
        public List<string> services { get { return servicesList; } set { servicesList = value; } }
        public List<string> events { get { return eventsList; } set { eventsList = value; } }

        /// <summary>
        /// Both lists start empty, so LoadDefaults can append to them directly without null checks.
        /// </summary>
        private ConfigData()
        {
            servicesList = new List<string>();
            eventsList = new List<string>();
        }
        public static ConfigData Load()
        {
            ConfigData configData = null;
            try
            {
                // The path is built from the assembly location rather than the working directory,
                // so Load and Save use the same file however the program is started.
                System.IO.StreamReader sr = new System.IO.StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.xml"));
                try
                {
                    XmlSerializer xmlS = new XmlSerializer(typeof(ConfigData));
                    configData = (ConfigData)xmlS.Deserialize(sr);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Closing in finally releases the file even when deserialization throws,
                    // before the outer catch swaps in the defaults.
                    sr.Close();
                }
            }
            catch (Exception)
            {
                // A missing file, no read access or malformed XML all end up here, so Load returns
                // defaults instead of throwing; those defaults are not written to disk.
                configData = LoadDefaults();
            }
            return configData;
        }
        public void Save()
        {
            try
            {
                // This overwrites config.xml beside the assembly, where Load reads it; any failure,
                // such as no write access to that folder, reaches the caller.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.xml"));
                try
                {
                    XmlSerializer xmlS = new XmlSerializer(typeof(ConfigData));
                    xmlS.Serialize(sw, this);
                }
                finally
                {
                    sw.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Builds a fresh instance and appends the built-in event and service names in array order.
        /// </summary>
        static ConfigData LoadDefaults()
        {
            ConfigData configData = new ConfigData();

            string[] monitoringEvents = new string[] { 
                    "DalroTo HA",
                    "TPWinPrint", 
                    "TPAutoConnSvc", 
                    "TPConnect", 
                    "TPSpoolSrv", 
                    "TPVCGateway", 
                    "TPTrackSvc", 
                    "TPLicMMC", 
                    "TPPrn", 
                    "TPLPDSrv", 
                    "TPWinSpl", 
                    "DalroTo", 
                    "Thn32svc", 
                    "DalroTo AutoConnect", 
                    "Spooler", 
                    "Management Center", 
                    "PrintSpooler", 
                    "Cortado License and User Configuration Service", 
                    "TP License and User Configuration Service", 
                    "cclucs", 
                    "Microsoft-Windows-PrintService", 
                    "DalroTo HA" 
            };

            string[] monitoringServices = new string[] { 
                    "TPConnect", 
                    "TPAutoConnSvc", 
                    "DalroTo", 
                    "TPSpoolSrv", 
                    "TPPrn", 
                    "TPVCGateway", 
                    "TPVLSvc", 
                    "Spooler", 
                    "TPTrackSvc", 
                    "Thn32svc", 
                    "TPLPDSrv", 
                    "TPLicMMC", 
                    "TPPrn", 
                    "TPWinSpl", 
                    "TPPrintSvc", 
                    "cclucs", 
                    "TPTransport", 
                    "TPLPDaemon"
            };


            configData.events.AddRange(monitoringEvents);
            configData.services.AddRange(monitoringServices);

            return configData;
        }
    }
}
