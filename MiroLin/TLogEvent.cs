using System;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Holds one event log entry as shown in the properties dialog; the fields are public and also
    /// set directly, bypassing the paired get/set methods.
    /// </summary>
    public class TLogEvent
    {
        public TLogEvent()
        {
            // The time starts as a boxed empty DateTime?, which boxes to null, so TimeGenerated()
            // returns null until a time is set.
            m_dtTimeGenerated = new DateTime?();
            m_EntryType = global::System.Diagnostics.EventLogEntryType.Information;
            m_sSource = "";
            m_sCategory = "";
            // -1 marks an event ID that has not been set; the same holds for the record ID below.
            m_iEventID = -1;
            m_sUserName = "";
            m_sMachineName = "";
            m_sMessage = "";
            m_iEventRecordId = -1;
            m_sLogname = "";
        }

        public void EntryType(System.Diagnostics.EventLogEntryType val) { m_EntryType = val; }
        public System.Diagnostics.EventLogEntryType EntryType() { return m_EntryType; }

        public void EventID(int val) { m_iEventID = val; }
        public int EventID() { return m_iEventID; }

        /// <summary>
        /// Accepts any value type, so the stored time is not checked to be a DateTime.
        /// </summary>
        public void TimeGenerated(ValueType val) { m_dtTimeGenerated = val; }
        public ValueType TimeGenerated() { return m_dtTimeGenerated; }

        public void Source(string val) { m_sSource = val; }
        public string Source() { return m_sSource; }

        public void Category(string val) { m_sCategory = val; }
        public string Category() { return m_sCategory; }

        public void UserName(string val) { m_sUserName = val; }
        public string UserName() { return m_sUserName; }

        public void MachineName(string val) { m_sMachineName = val; }
        public string MachineName() { return m_sMachineName; }

        public void Message(string val) { m_sMessage = val; }
        public string Message() { return m_sMessage; }

        public void EventRecordID(int val) { m_iEventRecordId = val; }
        public int EventRecordID() { return m_iEventRecordId; }

        public void Logname(string val) { m_sLogname = val; }
        public string Logname() { return m_sLogname; }

        /// <summary>
        /// Declared as ValueType, so a DateTime is kept boxed and callers must cast it back.
        /// </summary>
        public ValueType m_dtTimeGenerated;	//!< date and time the log event was generated
        public global::System.Diagnostics.EventLogEntryType m_EntryType;	//!< specifies the log event's type
        public string m_sSource;				//!< specifies the event source which provides the event
        public string m_sCategory;			//!< Get the event category for this event log entry(if available).
        public int m_iEventID;				//!< specifies the event's identifier
        public string m_sUserName;			//!< user that caused the loge vent (System when operation system caused it)
        public string m_sMachineName;			//!< machine name where the log entry originated
        public string m_sMessage;				//!< event's explicit descriptive message
        public int m_iEventRecordId;			//!<Value that uniquely identifies the event record
        public string m_sLogname;				//!<Logname of the log where the event is logged in
    }
}
