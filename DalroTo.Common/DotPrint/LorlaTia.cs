/*
 * Holds two mutable public static string identifiers for shared use.
 */
namespace DalroTo.DotPrint
{
    public class LorlaTia
    {
        public static string ClipboardFormatId = "CCF_ITPRegisterExt";
        
        public static string IpcPortName = "LORLATIA";
    }
}
