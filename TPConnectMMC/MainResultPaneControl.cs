/*
 * Shows the client sessions of one server as rows of a read-only grid and opens the client list
 * dialog from them. Initialize takes the server from the TPConnectNode, loads this snap-in's
 * strings, reads the sessions through a SessionContentGenerator and binds them as a
 * BindingSourceList. If the server cannot be reached, it shows an error box instead.
 */
using System;
using System.Management;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using DalroTo.Common.Localization;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// The view of the Connection Service node: the client sessions of the server. The Edit
    /// button, or a double click on a row, opens them in the EditClientListDialog.
    /// </summary>
    public class MainResultPaneControl : UserControl, IFormViewControl
    {
        private DataGridView m_grid = new DataGridView();
        private Button m_edit = new Button();
        private string m_server;

        public MainResultPaneControl()
        {
            m_grid.Dock = DockStyle.Fill;
            m_grid.ReadOnly = true;
            m_grid.AllowUserToAddRows = false;
            m_grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            m_grid.BackgroundColor = System.Drawing.SystemColors.Window;
            m_grid.CellDoubleClick += delegate { EditClientList(); };
            m_edit.Dock = DockStyle.Bottom;
            m_edit.Click += delegate { EditClientList(); };
            // The button is added after the filled grid, so it is docked first at the bottom and
            // the grid fills only the space above it.
            Controls.Add(m_grid);
            Controls.Add(m_edit);
        }

        public void Initialize(FormView view)
        {
            // The cast expects the view to belong to a TPConnectNode, whose constructor registers
            // this control type.
            m_server = ((TPConnectNode)view.ScopeNode).Server;
            InitializeResources();
            m_edit.Text = LocalizedResources.GetString("BUTTON_EditClientList");
            try
            {
                ViewContent(CreateContent());
            }
            catch (TargetHostNotAccessibleException)
            {
                MessageBox.Show(string.Format(LocalizedResources.GetString("MESSAGE_ERROR_NoConnection"), m_server), LocalizedResources.GetString("TITLE_ERROR_Error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // The strings are kept per thread, and the console's thread also serves other snap-ins.
        private static void InitializeResources()
        {
            // false picks the installed UI culture rather than the user's, so the strings follow
            // the machine's language.
            TPLocal.SetCurrentUICulture(false);
            LocalizedResources.Initialize("DalroTo.DotPrint.TPConnectMMC.TPConnectMMC");
        }

        private IContentGenerator CreateContent()
        {
            return new SessionContentGenerator(m_server);
        }

        /// <summary>
        /// Shows the clients of the content; throws TargetHostNotAccessibleException when there
        /// are none because the server cannot be reached.
        /// </summary>
        public void ViewContent(IContentGenerator content)
        {
            IClient[] clients = content.Clients;
            // Null can mean either no sessions or an unreadable server, so a fresh connect to the
            // same WMI namespace tells the two apart. If the connect fails, the throw carries its
            // error; if it succeeds, the grid is bound to an empty list.
            if (clients == null)
            {
                try
                {
                    new ManagementScope("\\\\" + m_server + "\\root\\dalroto").Connect();
                }
                catch (Exception e)
                {
                    throw new TargetHostNotAccessibleException(m_server, e);
                }
            }
            BindingSourceList list = new BindingSourceList();
            foreach (IClient client in clients ?? new IClient[0])
            {
                list.Add(new BindingSourceClient(client));
            }
            m_grid.DataSource = list;
        }

        private void EditClientList()
        {
            // Without a current row, TPUID 0 goes to the dialog; the dialog also gets
            // CreateContent so it can read the sessions again.
            BindingSourceClient selected = m_grid.CurrentRow == null ? null : (BindingSourceClient)m_grid.CurrentRow.DataBoundItem;
            InitializeResources();
            using (EditClientListDialog dialog = new EditClientListDialog(this, CreateContent, m_server, selected == null ? 0 : (int)selected.TPUID))
            {
                dialog.ShowDialog(this);
            }
        }
    }
}
