using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalroto.DotPrint.TPConnectMMC {
    public class EditClientListDialog : System.Windows.Forms.Form {

        #region Windows-Form-Designer-generierter Programmcode

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditClientListDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvMain = new System.Windows.Forms.DataGridView();
            this.Address = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TPUID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AuthID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastConnectionStartTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastConnectionEndTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Valid = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Connected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Locked = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ThinClient = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lDesc = new System.Windows.Forms.Label();
            this.lCompName = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvMain
            // 
            this.dgvMain.AllowUserToOrderColumns = true;
            resources.ApplyResources(this.dgvMain, "dgvMain");
            this.dgvMain.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvMain.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Address,
            this.TPUID,
            this.AuthID,
            this.LastConnectionStartTime,
            this.LastConnectionEndTime,
            this.Valid,
            this.Connected,
            this.Locked,
            this.ThinClient});
            this.dgvMain.GridColor = System.Drawing.SystemColors.AppWorkspace;
            this.dgvMain.Name = "dgvMain";
            this.dgvMain.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.dgvMain_SortCompare);
            this.dgvMain.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvMain_ColumnHeaderMouseClick);
            this.dgvMain.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvMain_CellValidated);
            this.dgvMain.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvMain_CellValidating);
            this.dgvMain.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvMain_CellEndEdit);
            this.dgvMain.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvMain_DataError);
            this.dgvMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvMain_KeyDown);
            // 
            // Address
            // 
            this.Address.DataPropertyName = "Address";
            resources.ApplyResources(this.Address, "Address");
            this.Address.Name = "Address";
            this.Address.ReadOnly = true;
            // 
            // TPUID
            // 
            this.TPUID.DataPropertyName = "TPUID";
            resources.ApplyResources(this.TPUID, "TPUID");
            this.TPUID.Name = "TPUID";
            // 
            // AuthID
            // 
            this.AuthID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.AuthID.DataPropertyName = "AuthId";
            resources.ApplyResources(this.AuthID, "AuthID");
            this.AuthID.MaxInputLength = 7;
            this.AuthID.Name = "AuthID";
            this.AuthID.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // LastConnectionStartTime
            // 
            this.LastConnectionStartTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.LastConnectionStartTime.DataPropertyName = "LastConnectionStartTime";
            resources.ApplyResources(this.LastConnectionStartTime, "LastConnectionStartTime");
            this.LastConnectionStartTime.Name = "LastConnectionStartTime";
            this.LastConnectionStartTime.ReadOnly = true;
            // 
            // LastConnectionEndTime
            // 
            this.LastConnectionEndTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.LastConnectionEndTime.DataPropertyName = "LastConnectionEndTime";
            resources.ApplyResources(this.LastConnectionEndTime, "LastConnectionEndTime");
            this.LastConnectionEndTime.Name = "LastConnectionEndTime";
            this.LastConnectionEndTime.ReadOnly = true;
            // 
            // Valid
            // 
            this.Valid.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Valid.DataPropertyName = "Valid";
            resources.ApplyResources(this.Valid, "Valid");
            this.Valid.Name = "Valid";
            this.Valid.ReadOnly = true;
            // 
            // Connected
            // 
            this.Connected.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Connected.DataPropertyName = "Connected";
            resources.ApplyResources(this.Connected, "Connected");
            this.Connected.Name = "Connected";
            this.Connected.ReadOnly = true;
            // 
            // Locked
            // 
            this.Locked.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Locked.DataPropertyName = "Locked";
            resources.ApplyResources(this.Locked, "Locked");
            this.Locked.Name = "Locked";
            this.Locked.ReadOnly = true;
            // 
            // ThinClient
            // 
            this.ThinClient.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ThinClient.DataPropertyName = "ThinClient";
            resources.ApplyResources(this.ThinClient, "ThinClient");
            this.ThinClient.Name = "ThinClient";
            this.ThinClient.ReadOnly = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // lDesc
            // 
            resources.ApplyResources(this.lDesc, "lDesc");
            this.lDesc.Name = "lDesc";
            // 
            // lCompName
            // 
            resources.ApplyResources(this.lCompName, "lCompName");
            this.lCompName.Name = "lCompName";
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // EditClientListDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.lCompName);
            this.Controls.Add(this.lDesc);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.dgvMain);
            this.Name = "EditClientListDialog";
            this.Shown += new System.EventHandler(this.EditClientListDialog_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Member declarations

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dgvMain;
        private System.Windows.Forms.BindingSource m_source;
        private BindingSourceList m_datasource;
        private DataGridViewTextBoxColumn Address;
        private DataGridViewTextBoxColumn TPUID;
        private DataGridViewTextBoxColumn AuthID;
        private DataGridViewTextBoxColumn LastConnectionStartTime;
        private DataGridViewTextBoxColumn LastConnectionEndTime;
        private DataGridViewCheckBoxColumn Valid;
        private DataGridViewCheckBoxColumn Connected;
        private DataGridViewCheckBoxColumn Locked;
        private DataGridViewCheckBoxColumn ThinClient;
        private Button btnOk;
        private Button btnCancel;
        private Label lDesc;
        private Button btnDelete;
        private Label lCompName;
        private Button btnApply;

        private CreateNewContentGeneratorDelegate m_content;
        private MainResultPaneControl m_main;
        private string m_serverName;
        private int m_selectedTPUID;

        private int m_oldValue;
        private bool m_invalidCidVal;
        private bool m_dirty;
        private Button btnRefresh;
        private ToolTip toolTip;
        
        #endregion

        void OnAddingNew(object inst, AddingNewEventArgs args) 
        {
            args.NewObject = new BindingSourceClient(new DefaultClient(null));
            
        }

        public EditClientListDialog(MainResultPaneControl main, CreateNewContentGeneratorDelegate content, string strServerName, int selectedTPUID)
        {
            m_content = content;
            m_main = main;
            m_serverName = strServerName;
            m_selectedTPUID = selectedTPUID;
            bool initialized = false;
            try
            {
                InitializeComponent();
                ApplyContent(m_content());
                lCompName.Text = strServerName;
                toolTip.SetToolTip(btnDelete, DalroTo.Common.Localization.LocalizedResources.GetString("TOOLTIP_RemoveRow"));
                toolTip.SetToolTip(btnRefresh, DalroTo.Common.Localization.LocalizedResources.GetString("TOOLTIP_RefreshTable"));
                m_invalidCidVal = false;
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }      
        }

        /// <summary>
        /// Returns the current list of clients displayed by the editor
        /// </summary>
        public System.Collections.Generic.IEnumerable<IClient> Clients
        {
            get
            {
                System.Collections.Generic.List<IClient> list = new System.Collections.Generic.List<IClient>(m_datasource.Count);
                foreach(BindingSourceClient client in m_datasource)
                {
                    list.Add(client.GetBackingData());
                }
                return list;
            }
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Method for apply resources to dgv object. Columnes must have a propertyname that is equivalent to an existing propertyname of the propertytype.
        /// </summary>
        /// <param name="dgv">The DataGridView object where to applay the resources</param>
        /// <param name="propertyType">the propertytype with the properties, where each propertyname equivalent to a columnename</param>
        private void ApplyColumnLabelsFromResources(DataGridView dgv, Type propertyType)
        {
            System.Reflection.PropertyInfo[] props = propertyType.GetProperties();
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                string propName = col.DataPropertyName;
                BindingSourceColumnAttribute attr = null;
                foreach (System.Reflection.PropertyInfo prop in props)
                {
                    if (prop.Name == propName)
                    {
                        attr = (BindingSourceColumnAttribute)prop.GetCustomAttributes(typeof(BindingSourceColumnAttribute), true)[0];
                        break;
                    }
                }
                if (attr != null)
                {
                    col.HeaderText = DalroTo.Common.Localization.LocalizedResources.GetString(attr.ResourceId);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            btnApply_Click(sender, e);
        }

        private void RemoveFromList(IClient client, System.Collections.Generic.IList<IClient> list)
        {
            if (list is System.Collections.Generic.List<IClient>)
            {
                System.Collections.Generic.List<IClient> GenericList = (System.Collections.Generic.List<IClient>)list;
                for (int i = GenericList.Count - 1; i >= 0; i--)
                {
                    if (GenericList[i].TPUID == client.TPUID)
                    {
                        GenericList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_source.Count > 0 && m_source.Current != null)
                {
                    foreach (DataGridViewCell selectedCell in dgvMain.SelectedCells)
                    {
                        dgvMain.Rows[selectedCell.RowIndex].Selected = true;
                    }
                    foreach (DataGridViewRow selectedRow in dgvMain.SelectedRows)
                    {
                        if (selectedRow.Index < m_source.Count)
                        {
                            BindingSourceClient row = (BindingSourceClient)m_source[selectedRow.Index];
                            m_source.Remove(row);
                        }
                    }                }
            }
            catch (Exception)
            {
            }
            m_dirty = true;
            btnApply.Enabled = true;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            IContentGenerator content = m_content();

            TPConnectionService service = new TPConnectionService(m_serverName);

            //Erst mal TPService starten, der kann sonst den Apply kaputtspielen, weil er nicht initialisiert ist.
            if (!service.IsRunning() && !service.Start())
            {
                //Und versuchen, den Content neu anzuzeigen...
                try
                {
                    m_main.ViewContent(content);
                }
                catch (TargetHostNotAccessibleException)
                {
                    MessageBox.Show(string.Format(DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ERROR_NoConnection"), m_serverName), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ERROR_Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Cursor = oldCursor;
                    this.DialogResult = DialogResult.None; //Einen Fensterschließy ver-unmöglichen
                    return;
                }
            }

            // Clients, die aktuell auf dem Server stehen
            IClient[] original_clients = content.Clients;
            System.Collections.Generic.IList<IClient> list = null;
            if (original_clients != null)
            {
                list = new System.Collections.Generic.List<IClient>(original_clients);
            }

            // Clients in der Tabelle
            System.Collections.Generic.IEnumerable<IClient> clients = Clients;

            // Connection-Object instansieren
            WMIMethods conn = (WMIMethods)content.DataSource;

            try
            {
                foreach (IClient client in clients)
                {
                    if (client.TPUID > 0)
                    {
                        WMIResult result = conn.EditInstance(client.TPUID, Convert.ToInt32(client.AuthId));
                        if (!result.IsSuccess())
                        {
                            result = conn.CreateInstance(client.TPUID, Convert.ToInt32(client.AuthId));
                            if (!result.IsSuccess())
                            {
                                // Error while creating client, server says berzerk: the dialog stays open with the edits
                                MessageBox.Show(this, result.ToString(), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ERROR_Error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                this.DialogResult = DialogResult.None;
                                Cursor = oldCursor;
                                return;
                            }
                        }
                        // Remove client from "original_clients"
                        if (list != null)
                        {
                            RemoveFromList(client, list);
                        }
                    }
                }

                // Remove all remaults of clients which was not in "Clients".
                if (list != null)
                {
                    foreach (IClient remainingClient in list)
                    {
                        // Client loeschen
                        conn.DeleteInstance(remainingClient.TPUID);
                    }
                }
                // Aktualisieren der Informationen
                m_dirty = false;
                btnApply.Enabled = false;
                m_main.ViewContent(content);
            }
            finally
            {
                Cursor = oldCursor;
            }

        }

        private void dgvMain_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {

            if (e.CellValue1.GetType() == e.CellValue2.GetType() && e.CellValue1.GetType() == typeof(string))
            {
                e.SortResult = String.Compare((string)e.CellValue1, (string)e.CellValue2);
            }

            if (e.CellValue1.GetType() == e.CellValue2.GetType() && e.CellValue1.GetType() == typeof(int))
            {
                int i = (int)e.CellValue1;
                e.SortResult = i.CompareTo((int)e.CellValue2);
            }
        }

        private void dgvMain_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ApplyContent(m_content());
        }

        private void ApplyContent(IContentGenerator content)
        {
            DataGridViewColumn sortedColumn = dgvMain.SortedColumn;
            ListSortDirection sortDirection = ListSortDirection.Ascending;
            if (sortedColumn != null)
            {
                sortDirection = (dgvMain.SortOrder == SortOrder.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }

            m_datasource = new BindingSourceList();
            IClient[] clients = content.Clients;
            if (clients != null)
            {
                for (int i = 0; i < clients.Length; i++)
                {
                    m_datasource.Add(new BindingSourceClient(clients[i]));
                }
            }
            m_source = new BindingSource(m_datasource, null);
            m_source.AllowNew = true;
            m_source.AddingNew += new AddingNewEventHandler(OnAddingNew);
            dgvMain.CancelEdit();
            dgvMain.AutoGenerateColumns = false;
            dgvMain.DataSource = m_source;
            if (sortedColumn != null)
            {
                dgvMain.Sort(sortedColumn, sortDirection);
            }
        }

        private void SelectRowOfTPUID(int tpuid)
        {
            if (tpuid > 0)
            {
                try
                {
                    dgvMain.ClearSelection();
                    foreach (DataGridViewRow row in dgvMain.Rows)
                    {
                        int id = 0;
                        int.TryParse(row.Cells[1].Value.ToString(), out id);
                        if (id == tpuid)
                        {
                            row.Selected = true;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    dgvMain.ClearSelection();
                }
            }
        }

        private void dgvMain_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            m_dirty = true;
            btnApply.Enabled = true;
        }

        private void dgvMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                    ApplyContent(m_content());
            }
        }

        private void dgvMain_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Exception != null)
            {
                MessageBox.Show(this, DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ERROR_OnlyNumbers"), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ERROR_Error"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            e.Cancel = true;
        }

        private void dgvMain_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                DataGridView dgv = (DataGridView)sender;
                if (dgv[1, e.RowIndex].Value != null)
                {
                    uint rowTPUID = 1;
                    uint.TryParse(dgv[1, e.RowIndex].Value.ToString(), out rowTPUID);
                    uint val;
                    bool successful = uint.TryParse(e.FormattedValue.ToString(), out val);

                    //if row is empty, edit TPUID, then enter old value, this will delete the row
                    if (e.ColumnIndex == 1 && rowTPUID == 0 && val == 0 && successful && dgv.RowCount > 1)
                    {
                        e.Cancel = true;
                        dgv.CancelEdit();
                        dgv.ClearSelection();
                    }

                    //else if not successful and we are not editing the commandline row...
                    else if (e.ColumnIndex == 1 && !successful && dgv.RowCount > 1)
                    {
                        MessageBox.Show(this, DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ERROR_OnlyNumbers"), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ERROR_Error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                    }

                    //if not filled out (on valid row)...
                    else if (e.ColumnIndex != 1 && rowTPUID == 0 && dgv.RowCount > 1 && !m_invalidCidVal)
                    {
                        e.Cancel = true;
                        m_invalidCidVal = true; //so we don't get infinate loop
                        dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[1];
                        dgv.BeginEdit(true);
                    }

                    //There? ...but the new value is zero.
                    else if (rowTPUID > 0 && val == 0 && e.ColumnIndex == 1)
                    {
                        MessageBox.Show(this, DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ERROR_OnlyNumbers"), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ERROR_Error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        dgv.CancelEdit();
                    }
                }
            }
            catch (Exception)
            {
                e.Cancel = true;
            }
        }

        private void EditClientListDialog_Shown(object sender, EventArgs e)
        {
            SelectRowOfTPUID(m_selectedTPUID);
        }

        private void dgvMain_CellStateChanged(object sender, DataGridViewCellStateChangedEventArgs e)
        {
        }

        private void dgvMain_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            m_invalidCidVal = false;
        }

    }
}
