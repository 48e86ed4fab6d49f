using System.Globalization;
using System.Threading;

namespace DalroTo.Common.Localization
{
	// Sets the UI culture of the calling thread: worker threads do not inherit it, and the
	// installer wants the installing machine's language.
	public class TPLocal
	{
		public static void SetCurrentUICulture(bool bUseUserCulture)
		{
			Thread.CurrentThread.CurrentUICulture = bUseUserCulture ? CultureInfo.CurrentUICulture : CultureInfo.InstalledUICulture;
		}
	}
}
