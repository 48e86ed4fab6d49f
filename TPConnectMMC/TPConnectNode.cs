using Microsoft.ManagementConsole;
using DalroTo.Common.Localization;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// The Connection Service node of one server. Its view is the client list; its Properties
    /// show the Session Manager page.
    /// </summary>
    public class TPConnectNode : ScopeNode
    {
        private string m_server;

        public TPConnectNode(string server)
        {
            m_server = server;
            DisplayName = LocalizedResources.GetString("TITLE_ConnectionService");
            // the Connection_SnapIn icon, the first image of the snap-in
            ImageIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Properties;

            FormViewDescription view = new FormViewDescription();
            view.DisplayName = DisplayName;
            view.ViewType = typeof(FormView);
            view.ControlType = typeof(MainResultPaneControl);
            ViewDescriptions.Add(view);
            ViewDescriptions.DefaultIndex = 0;
        }

        public string Server
        {
            get { return m_server; }
        }

        protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
            propertyPageCollection.Add(new SessionManagerPropPage(m_server));
        }
    }
}
