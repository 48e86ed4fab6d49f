namespace Dalroto.DotPrint.TPConnectMMC
{
    using Microsoft.ManagementConsole;
    using DalroTo.Common;

    /// <summary>
    /// The General property page.
    /// </summary>
    public class SessionManagerPropPage : Microsoft.ManagementConsole.PropertyPage 
    {
        private SessionManagerControl sessionManagerControl;
        private WMIMethods m_wmimethods;
        private string m_server;

        public SessionManagerPropPage(string server)
        {
            m_server = server;
            // Initalize the property page title
            base.Title = "Session Manager";        
            m_wmimethods = new WMIMethods(m_server);

            // The control is given this page so that its edits can set Dirty on it.
            base.Control = sessionManagerControl = new SessionManagerControl(this, m_server);
        }
        /// <summary>
        /// Fills the property page with the current session settings.
        /// </summary>
        protected override void OnInitialize()
        {
            CDbgLog.GetInstance().Log("SessionManagerPropPage.cpp", 44, LogLevel.eLevel_Info, "Initialize SessionManagerPropPage", new object[0]);
            base.OnInitialize();
            // Fills the fields when the page is initialized, which also clears Dirty.
            sessionManagerControl.SetSessionManagerData();
        }
        /// <summary>
        /// Called when Apply is pressed in the parent sheet.
        /// </summary>
        /// <returns>true if the page is OK to close.</returns>
        protected override bool OnApply() 
        {
            CDbgLog.GetInstance().Log("SessionManagerPropPage.cpp", 54, LogLevel.eLevel_Info, "Apply SessionManagerControlsettings", new object[0]);
            // Without changes nothing is written and the page may close.
            if (Dirty) 
            {
                // The settings are written one at a time and stop at the first failure. Values
                // written before that point stay written, and returning false keeps the page open.
                if (!m_wmimethods.InsertIntSetupData("ReconnectTO", sessionManagerControl.GetReconnTo()).IsSuccess())
                {
                    CDbgLog.GetInstance().Log("SessionManagerPropPage.cpp", 61, LogLevel.eLevel_Fatal, "Insert ReconnectTO failed", new object[0]);
                    return false;
                }
                // Standalone setups write only ReconnectTO, because the other two boxes are locked
                // at 0.
                if (!sessionManagerControl.IsStandalone())
                {
                    if (!m_wmimethods.InsertIntSetupData("SessionTO", sessionManagerControl.GetSessionTo()).IsSuccess())
                    {
                        CDbgLog.GetInstance().Log("SessionManagerPropPage.cpp", 69, LogLevel.eLevel_Fatal, "Insert SessionTO failed", new object[0]);
                        return false;
                    }

                    if (!m_wmimethods.InsertIntSetupData("FirstConnectTO", sessionManagerControl.GetFirstConnTo()).IsSuccess())
                    {
                        CDbgLog.GetInstance().Log("SessionManagerPropPage.cpp", 76, LogLevel.eLevel_Fatal, "Insert FirstConnectTO failed", new object[0]);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Called when OK is pressed in the parent sheet.
        /// The page is still able to cancel at this point.
        /// </summary>
        /// <returns>true if the page is OK to close.</returns>
        protected override bool OnOK() 
        {            
            // OK writes the same way as Apply, so a failed write keeps the sheet open.
            return OnApply();
        }

        /// <summary>
        /// Called when Cancel is pressed in the parent sheet.
        /// The page is still able to cancel at this point.
        /// The console may call this method before prompting the user 
        /// to apply any unapplied changes.
        /// </summary>
        /// <returns>true if the page is OK to close.</returns>
        protected override bool QueryCancel() 
        {            
            return true;
        }

        /// <summary>
        /// Called when the parent property sheet is canceled.
        /// QueryCancel has already been called as a predicate.
        /// </summary>
        protected override void OnCancel() 
        {
        }

        /// <summary>
        /// Called when the property page is destroyed after the page
        /// has been added to the property sheet.
        /// </summary>
        protected override void OnDestroy() 
        {
        }    
    }
}
