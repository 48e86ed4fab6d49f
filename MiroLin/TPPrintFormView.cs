/*
 * Ties the root node's form view lifecycle to the control's refresh handling. Showing the view
 * registers the control's refresh handler and enables the Refresh verb. Hiding and shutdown
 * unregister that handler, and shutdown also saves the collapsible panel status. Initialization
 * and each console refresh ask the root node to raise its refresh event; initialization sets the
 * server name first.
 */
using System.ServiceProcess;

using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System.Security.Principal;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;

using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Form view of the root node that turns console show, hide, refresh and shutdown into calls on
    /// the TPPrintControl2 and CRootNode.
    /// </summary>
    public class TPPrintFormView : FormView
    {
        public TPPrintFormView()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 21, "Entering TPPrintFormView::TPPrintFormView");
        }

        ///////////////////////////////////////////////////////////////////////
        // protected methods

        protected override void OnShow()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 42, "Entering TPPrintFormView::OnShow");

            ((TPPrintControl2)this.Control).RegisterRefreshEventHandler();

            if (ScopeNode != null)
            {
                // The |= adds Refresh while keeping any verbs already enabled on the node.
                ScopeNode.EnabledStandardVerbs |= StandardVerbs.Refresh;
            }
        }

        protected override void OnHide()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 56, "Entering TPPrintFormView::OnHide");

            ((TPPrintControl2)this.Control).UnregisterRefreshEventHandler();
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 27, "Entering TPPrintFormView::OnInitialize");

            // Sets an empty selection and enables Refresh on it, so the verb is offered even when
            // nothing is selected.
            SelectionData.Update(null, false, null, null);
            // The server name is set before the refresh event is raised, so the first refresh runs
            // after the name is set.
            SelectionData.EnabledStandardVerbs = StandardVerbs.Refresh;

            ((CRootNode)this.ScopeNode).TriggerSetServerName();
            ((CRootNode)this.ScopeNode).TriggerRefreshEvent();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 69, "Entering TPPrintFormView::OnShutdown");

            // Guards both calls when no control exists at shutdown.
            if (this.Control != null)
            {
                ((TPPrintControl2)this.Control).UnregisterRefreshEventHandler();
                ((TPPrintControl2)this.Control).SaveCollPanelStatus();
            }
        }

        /// <summary>
        /// Routes the console's Refresh verb to the same root node event used during
        /// initialization.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPPrintFormView.h", 84, "Entering TPPrintFormView::OnRefresh");

            ((CRootNode)this.ScopeNode).TriggerRefreshEvent();
        }
    }
}
