/*
 * Binds WMIMethods to the TPTrackSvc class in root\dalroto on a server.
 */
namespace DalroTo.DotPrint.MiroLin
{
	public class WMITracking : WMIMethods
	{
		public WMITracking(string server)
			: base(server, "TPTrackSvc")
		{
		}
	}
}
