/*
 * Holds a page index field and a method taking a property sheet and page index; the method only
 * writes a trace log entry.
 */
using DalroTo.Common.Logging;
using Microsoft.ManagementConsole;

namespace DalroTo.DotPrint.MiroLin
{
	public class TabActivationHelper
	{
		private int m_dPageIndex;

		public void ApplyActivePropertyPage(Microsoft.ManagementConsole.PropertySheet parentSheet, int pageIndex)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TabActivationHelper.cpp", 40, "Entering TabActivationHelper::OnSeApplyActivePropertyPagetActive", new object[] {
			});
		}
	}
}
