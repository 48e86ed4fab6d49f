/*
 * Shows the details of one event row from a caller-supplied ListView whose items carry TLogEvent
 * objects in their Tag. The caller sets the server with SetServer and then passes the list and a
 * row index to SetEventPropertiesList. ShowCurrentEvent reads the TLogEvent at that index; if it
 * has a record ID, it first queries the event log on m_Server to fill in the message and category,
 * then hands ten strings to SetEventProperties. The Up and Down buttons move the index through the
 * list and redisplay. Closing only hides the form, so one instance can be reused.
 */
using System;
using System.ComponentModel;


using System.IO;
using System.Resources;
using System.Diagnostics;

using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Xml;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.ExceptionServices;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
    public partial class EventPropertiesDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Index of the row shown; the Up and Down handlers keep it between 0 and Count - 1.
        /// </summary>
        private int m_ListIndex;
        /// <summary>
        /// The caller's list, kept by reference and never disposed here; every navigation reads
        /// rows from it.
        /// </summary>
        private System.Windows.Forms.ListView m_EventsListView;
        /// <summary>
        /// Computer name for the EventLogSession; it is read when a query runs, so the latest
        /// SetServer value is used.
        /// </summary>
        private string m_Server;

        public EventPropertiesDialog()
            : base()
        {
            m_ListIndex = 0;

            // If InitializeComponent throws, the finally block disposes the half-built form before
            // the exception propagates.
            bool constructed = false;
            try
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 26, "Entering EventPropertiesDialog::EventPropertiesDialog", new object[0]);
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        #region Dispose

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base form is disposed even if DisposeComponents
            // throws.
            if (disposing)
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            else
                base.Dispose(false);
        }

        private void DisposeComponents()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 35, "Entering EventPropertiesDialog::~EventPropertiesDialog", new object[0]);
            if (components != null)
            {
                components.Dispose();
            }
        }

        #endregion

        public void SetEventPropertiesList(ListView EventsListView, int index)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 324, "Entering EventPropertiesDialog::SetEventPropertiesList", new object[0]);

            // A null list or a negative index is only logged, and the previous list and index stay
            // in place. An index past the end is accepted here, and ShowCurrentEvent then shows
            // nothing new.
            if ((null != EventsListView) && (index >= 0))
            {
                m_EventsListView = EventsListView;
                m_ListIndex = index;
                ShowCurrentEvent();
            }
            else
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "EventPropertiesDialog.cpp", 328, "Wrong event list index or no event list present", new object[0]);
        }

        /// <summary>
        /// Shows the row at m_ListIndex; an event read by record ID gets its message and category
        /// from the server first.
        /// </summary>
        private void ShowCurrentEvent()
        {
            // Example: index 5 in a three-row list returns at once, and the labels keep their
            // previous text.
            if (m_ListIndex >= m_EventsListView.Items.Count)
            {
                return;
            }
            // Each item's Tag must hold a TLogEvent. The object is updated in place, so messages
            // fetched from the server stay on the list's event.
            TLogEvent elog = (TLogEvent)m_EventsListView.Items[m_ListIndex].Tag;
            // -1 is TLogEvent's default for "no record ID"; only events with a real ID are looked
            // up on the server. A failed lookup is logged, and the row is still shown with
            // whatever fields it already has.
            if (elog.m_iEventRecordId >= 0)
            {
                try
                {
                    AddMissingPropertiesToCurrentEvent(elog);
                }
                catch (Exception ex)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "EventPropertiesDialog.cpp", 340, "Could not read the event from the server: {0}", new object[] { ex.Message });
                }
            }
            // The field is a boxed ValueType; an unset value unboxes to a null DateTime?, which
            // leaves both the date and the time blank.
            DateTime? time = (DateTime?)elog.m_dtTimeGenerated;
            // The order here must match the positions SetEventProperties reads: date, time, type,
            // source, category, ID, user, computer, message, log name.
            SetEventProperties(new string[] {
                time.HasValue ? time.Value.ToShortDateString() : "",
                time.HasValue ? time.Value.ToLongTimeString() : "",
                elog.m_EntryType.ToString(), elog.m_sSource, elog.m_sCategory, elog.m_iEventID.ToString(),
                elog.m_sUserName, elog.m_sMachineName, elog.m_sMessage, elog.m_sLogname });
        }

        /// <summary>
        /// Only stores the name; it takes effect the next time an event with a record ID is shown.
        /// </summary>
        public void SetServer(String Server)
        {
            m_Server = Server;
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify the contents
        /// of this method with the code editor.
        /// </summary>
        protected void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventPropertiesDialog));
            this.label_ComputerValue = new System.Windows.Forms.Label();
            this.label_UserValue = new System.Windows.Forms.Label();
            this.label_Computer = new System.Windows.Forms.Label();
            this.label_User = new System.Windows.Forms.Label();
            this.label_EventIDValue = new System.Windows.Forms.Label();
            this.label_CategoryValue = new System.Windows.Forms.Label();
            this.label_SourceValue = new System.Windows.Forms.Label();
            this.label_EventID = new System.Windows.Forms.Label();
            this.label_Category = new System.Windows.Forms.Label();
            this.label_Source = new System.Windows.Forms.Label();
            this.label_TypeValue = new System.Windows.Forms.Label();
            this.label_Type = new System.Windows.Forms.Label();
            this.button_Close = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.label_TimeValue = new System.Windows.Forms.Label();
            this.label_Time = new System.Windows.Forms.Label();
            this.label_DateValue = new System.Windows.Forms.Label();
            this.label_Date = new System.Windows.Forms.Label();
            this.label_LogNameValue = new System.Windows.Forms.Label();
            this.label_LogName = new System.Windows.Forms.Label();
            this.button_Copy = new System.Windows.Forms.Button();
            this.button_Up = new System.Windows.Forms.Button();
            this.button_Down = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_ComputerValue
            // 
            resources.ApplyResources(this.label_ComputerValue, "label_ComputerValue");
            this.label_ComputerValue.Name = "label_ComputerValue";
            // 
            // label_UserValue
            // 
            resources.ApplyResources(this.label_UserValue, "label_UserValue");
            this.label_UserValue.Name = "label_UserValue";
            // 
            // label_Computer
            // 
            resources.ApplyResources(this.label_Computer, "label_Computer");
            this.label_Computer.Name = "label_Computer";
            // 
            // label_User
            // 
            resources.ApplyResources(this.label_User, "label_User");
            this.label_User.Name = "label_User";
            // 
            // label_EventIDValue
            // 
            resources.ApplyResources(this.label_EventIDValue, "label_EventIDValue");
            this.label_EventIDValue.Name = "label_EventIDValue";
            // 
            // label_CategoryValue
            // 
            resources.ApplyResources(this.label_CategoryValue, "label_CategoryValue");
            this.label_CategoryValue.Name = "label_CategoryValue";
            // 
            // label_SourceValue
            // 
            resources.ApplyResources(this.label_SourceValue, "label_SourceValue");
            this.label_SourceValue.Name = "label_SourceValue";
            // 
            // label_EventID
            // 
            resources.ApplyResources(this.label_EventID, "label_EventID");
            this.label_EventID.Name = "label_EventID";
            // 
            // label_Category
            // 
            resources.ApplyResources(this.label_Category, "label_Category");
            this.label_Category.Name = "label_Category";
            // 
            // label_Source
            // 
            resources.ApplyResources(this.label_Source, "label_Source");
            this.label_Source.Name = "label_Source";
            // 
            // label_TypeValue
            // 
            resources.ApplyResources(this.label_TypeValue, "label_TypeValue");
            this.label_TypeValue.Name = "label_TypeValue";
            // 
            // label_Type
            // 
            resources.ApplyResources(this.label_Type, "label_Type");
            this.label_Type.Name = "label_Type";
            // 
            // button_Close
            // 
            resources.ApplyResources(this.button_Close, "button_Close");
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Close.Name = "button_Close";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.richTextBox1);
            this.panel1.Controls.Add(this.label_TimeValue);
            this.panel1.Controls.Add(this.label_Time);
            this.panel1.Controls.Add(this.label_DateValue);
            this.panel1.Controls.Add(this.label_Date);
            this.panel1.Controls.Add(this.label_LogNameValue);
            this.panel1.Controls.Add(this.label_LogName);
            this.panel1.Controls.Add(this.label_Category);
            this.panel1.Controls.Add(this.label_EventIDValue);
            this.panel1.Controls.Add(this.label_EventID);
            this.panel1.Controls.Add(this.label_CategoryValue);
            this.panel1.Controls.Add(this.label_SourceValue);
            this.panel1.Controls.Add(this.label_ComputerValue);
            this.panel1.Controls.Add(this.label_Source);
            this.panel1.Controls.Add(this.label_Type);
            this.panel1.Controls.Add(this.label_TypeValue);
            this.panel1.Controls.Add(this.label_UserValue);
            this.panel1.Controls.Add(this.label_Computer);
            this.panel1.Controls.Add(this.label_User);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panel1.Name = "panel1";
            // 
            // richTextBox1
            // 
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            // 
            // label_TimeValue
            // 
            resources.ApplyResources(this.label_TimeValue, "label_TimeValue");
            this.label_TimeValue.Name = "label_TimeValue";
            // 
            // label_Time
            // 
            resources.ApplyResources(this.label_Time, "label_Time");
            this.label_Time.Name = "label_Time";
            // 
            // label_DateValue
            // 
            resources.ApplyResources(this.label_DateValue, "label_DateValue");
            this.label_DateValue.Name = "label_DateValue";
            // 
            // label_Date
            // 
            resources.ApplyResources(this.label_Date, "label_Date");
            this.label_Date.Name = "label_Date";
            // 
            // label_LogNameValue
            // 
            resources.ApplyResources(this.label_LogNameValue, "label_LogNameValue");
            this.label_LogNameValue.Name = "label_LogNameValue";
            // 
            // label_LogName
            // 
            resources.ApplyResources(this.label_LogName, "label_LogName");
            this.label_LogName.Name = "label_LogName";
            // 
            // button_Copy
            // 
            resources.ApplyResources(this.button_Copy, "button_Copy");
            this.button_Copy.Name = "button_Copy";
            this.button_Copy.UseVisualStyleBackColor = true;
            this.button_Copy.Click += new System.EventHandler(this.button_Copy_Click);
            // 
            // button_Up
            // 
            resources.ApplyResources(this.button_Up, "button_Up");
            this.button_Up.Name = "button_Up";
            this.button_Up.UseVisualStyleBackColor = true;
            this.button_Up.Click += new System.EventHandler(this.button_Up_Click);
            // 
            // button_Down
            // 
            resources.ApplyResources(this.button_Down, "button_Down");
            this.button_Down.Name = "button_Down";
            this.button_Down.UseVisualStyleBackColor = true;
            this.button_Down.Click += new System.EventHandler(this.button_Down_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.panel1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // EventPropertiesDialog
            // 
            this.AcceptButton = this.button_Close;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.button_Close;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button_Down);
            this.Controls.Add(this.button_Up);
            this.Controls.Add(this.button_Copy);
            this.Controls.Add(this.button_Close);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventPropertiesDialog";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.EventPropertiesDialog_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EventPropertiesDialog_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private Label label_Type;
        private Label label_TypeValue;
        private Button button_Close;
        private Label label_Category;
        private Label label_Source;
        private Label label_EventIDValue;
        private Label label_CategoryValue;
        private Label label_SourceValue;
        private Label label_EventID;
        private Label label_Computer;
        private Label label_User;
        private Label label_ComputerValue;
        private Label label_UserValue;
        private Panel panel1;
        private Button button_Copy;
        private Button button_Up;
        private Button button_Down;
        private Label label_LogName;
        private Label label_LogNameValue;
        /// <summary>
        /// Guarded against null in DisposeComponents.
        /// </summary>
        private System.ComponentModel.Container components;
        private TabControl tabControl1;
        private RichTextBox richTextBox1;

        private Label label_DateValue;
        private Label label_TimeValue;
        private Label label_Time;
        private Label label_Date;
        private TabPage tabPage1;

        /// <summary>
        /// Maps array elements to controls by position, so the array needs at least ten elements;
        /// element 8 goes to the rich text box that the Copy button reads.
        /// </summary>
        private void SetEventProperties(string[] PropertiesArray)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 58, "Entering EventPropertiesDialog::SetEventProperties", new object[0]);
            label_DateValue.Text = PropertiesArray[0];
            label_TimeValue.Text = PropertiesArray[1];
            label_TypeValue.Text = PropertiesArray[2];
            label_SourceValue.Text = PropertiesArray[3];
            label_CategoryValue.Text = PropertiesArray[4];
            label_EventIDValue.Text = PropertiesArray[5];
            label_UserValue.Text = PropertiesArray[6];
            label_ComputerValue.Text = PropertiesArray[7];
            richTextBox1.Text = PropertiesArray[8];
            label_LogNameValue.Text = PropertiesArray[9];
        }

        /// <summary>
        /// Builds message text from the event's XML. It appends the inner XML of every element
        /// under EventData, except elements named Binary, each followed by two newlines. If that
        /// yields nothing, it falls back to UserData. Any parse or query error is logged, and an
        /// empty string is returned.
        /// </summary>
        public string GetEventMessageFromEventXMLData(string sXML)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 258, "Entering TPEvents::GetEventMessageFromEventXMLData", new object[0]);
            try
            {
                XmlDocument xmldoc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch external entities or DTDs.
                xmldoc.XmlResolver = null;
                // Renaming the default namespace declaration (xmlns="..." becomes xmlns:fo="...")
                // leaves the elements without a namespace, so the unprefixed XPath expressions
                // below can match them. Every occurrence of the text is replaced.
                xmldoc.LoadXml(sXML.Replace("xmlns", "xmlns:fo"));
                xmldoc.CreateNavigator().MoveToRoot();

                const string sEventDataNodes = "//EventData//*";
                XmlNodeList xmlDataMessageNodeList = xmldoc.SelectNodes(sEventDataNodes);
                const string sUserDataNodes = "//UserData//*";
                XmlNodeList xmlUserDataMessageNodeList = xmldoc.SelectNodes(sUserDataNodes);

                string sMsg = "";

                if (null != xmlDataMessageNodeList)
                {
                    foreach (XmlNode node in xmlDataMessageNodeList)
                    {
                        // Binary elements hold raw data rather than readable text, so they are
                        // left out of the message.
                        if (0 != String.Compare(node.Name, "Binary"))
                        {
                            sMsg += (node.InnerXml +"\n\n");
                        }
                    }
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "EventPropertiesDialog.cpp", 287, "using text from event data: '{0}'", new object[] { sMsg });
                }

                // sMsg starts as "" and is never set to null, so this branch runs exactly when
                // EventData contributed no text.
                if ((sMsg == null) || (sMsg == ""))
                {
                    if (null != xmlUserDataMessageNodeList)
                    {
                        // For UserData, the content one level below each matched element is
                        // appended, again separated by two newlines.
                        foreach (XmlNode node in xmlUserDataMessageNodeList)
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                sMsg += (childNode.InnerXml + "\n\n");
                            }
                            // Runs once after the nested loops, not once per node.
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "EventPropertiesDialog.cpp", 305, "using text from user data: '{0}'", new object[] { sMsg });
                    }
                }
                return sMsg;
                
            }
            catch(Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "EventPropertiesDialog.cpp", 313, "could not parse XML of event data. error: {0}", new object[] { e.ToString() });
            }
            return "";        
        }

        /// <summary>
        /// Looks up on m_Server the records matching both the event ID and the record ID, and
        /// writes their message and category into elog. Each returned record overwrites the
        /// previous values, so the last record read wins. Exceptions from the query propagate to
        /// ShowCurrentEvent, which logs them.
        /// </summary>
        private void AddMissingPropertiesToCurrentEvent(TLogEvent elog)
        {
            //create query that matches System/EventID and System/EventRecordID since the names of the event categories are
            //otherwise not localized to be displayed in the current locale
            int ieventrecordid = elog.m_iEventRecordId;
            int iEventID = elog.m_iEventID;
            // Example: event ID 372 with record ID 120 gives the filter *[System/EventID=372 and
            // System/EventRecordID=120] in each Select element across the listed logs.
            string queryTemplate =
                "<QueryList>"
                +   "<Query Id=\"0\" >"
                +       "<Select Path=\"Microsoft-Windows-PrintService/Admin\">*[System/EventID=" + iEventID + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +       "<Select Path=\"Application\">*[System/EventID=" + iEventID + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +       "<Select Path=\"System\">*[System/EventID=" + iEventID + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +   "</Query>"
                +   "<Query Id=\"1\" >"
                +       "<Select Path=\"Microsoft-Windows-PrintService/Admin\">*[System/EventID=" + iEventID  + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +       "<Select Path=\"Microsoft-Windows-PrintService/Admin\">*[System/EventID=" + iEventID  + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +       "<Select Path=\"Microsoft-Windows-PrintService/Operational\">*[System/EventID=" + iEventID  + " and System/EventRecordID=" + ieventrecordid + "]</Select>"
                +   "</Query>"
                + "</QueryList>";


            
            // The path is empty with PathType.LogName because the logs to read are named in the
            // structured query's Select elements.
            EventLogQuery query = new EventLogQuery("", PathType.LogName, queryTemplate);

            EventLogSession session = new EventLogSession(m_Server);
            query.Session = session;

            EventLogReader reader = new EventLogReader(query);           
            EventRecord record = reader.ReadEvent();
            while (null != record)
            {                
                    var eventLogRecord = (EventLogRecord)record;

                    //try to get message text directly
                    string message = record.FormatDescription();

                    //if that fails, parse the XML to extract the message and other data
                    if ((message == null) || (message == String.Empty))
                    {
                        // When FormatDescription returns null or empty, the text is taken from the
                        // record's XML instead.
                        message = GetEventMessageFromEventXMLData(record.ToXml());
                    }

                    // Trim removes the trailing "\n\n" added by GetEventMessageFromEventXMLData;
                    // for example, "Done\n\n" becomes "Done".
                    message = message.Trim();
                    //Set the parsed event message text in the event
                    elog.m_sMessage = message;

                    // TaskDisplayName can throw EventLogNotFoundException; in that case the
                    // category becomes "N/A" and the record's message is still kept.
                    try
                    {
                        //try to get the event category string
                        elog.m_sCategory = eventLogRecord.TaskDisplayName;
                    }
                    catch (EventLogNotFoundException enfe)
                    {
                        //the event category cannot be directly read from the event message provider because your language is not installed. In that case it is simply not
                        //displayed
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "EventPropertiesDialog.cpp", 248, "Could not read the TaskDisplayName/Event Category for EventID={0}: {1}", new object[] { eventLogRecord.Id, enfe.ToString() });
                        const string errorCategory = "N/A";
                        elog.m_sCategory = errorCategory;
                    }
                    // Each record is disposed before the next one is read.
                    record.Dispose();
                    record = reader.ReadEvent();
            }      
            reader.Dispose();
            session.Dispose();
        }

        private void button_Close_Click(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 47, "Entering EventPropertiesDialog::button_OK_Click", new object[0]);
            // Sets OK even though the designer gives this button Cancel, then hides the form
            // rather than closing it.
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void button_Up_Click(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 347, "Entering EventPropertiesDialog::button_Up_Click", new object[0]);
            // At the first row, the index drops to -1 and is put back to 0 without redisplaying,
            // so the view stays the same.
            m_ListIndex--;
            if (m_ListIndex < 0)
            {
                m_ListIndex = 0;
            }
            else
            {
                ShowCurrentEvent();
            }
        }

        private void button_Down_Click(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 360, "Entering EventPropertiesDialog::button_Down_Click", new object[0]);
            m_ListIndex++;
            // Example: with three rows the maximum is 2, so Down at index 2 goes to 3, is clamped
            // back to 2, and nothing is redrawn. With an empty list the index becomes -1.
            Int32 iCountMinusOne = m_EventsListView.Items.Count  - 1;
            if (m_ListIndex > iCountMinusOne)
            {
                m_ListIndex = iCountMinusOne;
            }
            else
            {
                ShowCurrentEvent();
            }
        }

        private void button_Copy_Click(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 374, "Entering EventPropertiesDialog::button_Copy_Click", new object[0]);
            // Copies only the message text; passing true keeps the data on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(richTextBox1.Text, true);
        }

        private void EventPropertiesDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 384, "Entering EventPropertiesDialog::EventPropertiesDialog_FormClosing", new object[0]);
            // Cancels each closing request it receives and hides instead, so the instance and its
            // list reference survive; the owner has to dispose it explicitly.
            e.Cancel = true;
            Hide();
        }

        private void EventPropertiesDialog_Shown(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "EventPropertiesDialog.cpp", 397, "Entering EventPropertiesDialog::EventPropertiesDialog_Shown", new object[0]);
            // Gives the Close button focus once the form is visible, so Enter or Space triggers it
            // at once.
            button_Close.Focus();
        }


    }
}
