/*
 * Builds the right-click menus for a Microsoft Management Console view and sends each menu click
 * to the print control or the events object. Each Init method creates a new WinForms ContextMenu
 * with new MenuItems, sets localized text and a Click handler on each item, and returns the menu
 * for the caller to attach. Several Init methods assign the same item fields, so those fields hold
 * only the objects from whichever method ran last. Each Click handler writes a trace entry and
 * then calls one method on m_Control or m_TPEvents. Handlers that refresh or change state show a
 * wait cursor around that call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin.MyContextMenu
{
	/// <summary>
	/// Acts as a factory for seven context menus and as the owner of their click handlers. The
	/// handlers are private, so the only way to reach them is through a menu returned by one of the
	/// Init methods.
	/// </summary>
	public class ContextMenus
	{
		/// <summary>
		/// Events object that receives the event-property and event-viewer actions. It is set once
		/// in the constructor and used by two handlers without any null check.
		/// </summary>
		private TPEvents m_TPEvents;
		/// <summary>
		/// Print control that receives the refresh, settings, filter and service actions. The
		/// Background refresh also uses it to find its parent view.
		/// </summary>
		private TPPrintControl2 m_Control;

		// EventItem ContextMenu
		private System.Windows.Forms.ContextMenu CM_EventViewItem;
		/// <summary>
		/// Item 0 of the EventViewItem menu. InitCMBackground reassigns none of the EventViewItem
		/// fields, so these two always come from InitCMEventViewItem.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_EventViewItemProperties;
		private System.Windows.Forms.MenuItem CMI_EventViewItemRefresh;

		// EventView ContextMenu
		private System.Windows.Forms.ContextMenu CM_EventView;
		/// <summary>
		/// Both InitCMEventView and InitCMBackground assign this field and the next two. After both
		/// have run, the field points at whichever menu was built last, while each returned menu
		/// keeps its own item objects.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_EventViewOpenEventViewer;
		private System.Windows.Forms.MenuItem CMI_EventViewAllEvents;
		private System.Windows.Forms.MenuItem CMI_EventViewFilterEvents;
		/// <summary>
		/// Used only by the EventView menu. Its Click goes to the same handler as the item-level
		/// refresh.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_EventViewRefresh;

		// EditSettingsItem ContextMenu
		private System.Windows.Forms.ContextMenu CM_EditSettingsItem;
		/// <summary>
		/// Both InitCMEditSettingsItem and InitCMBackground assign this field. The item keeps the
		/// same text and handler in both menus.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_EditSettingsItemProperties;
		private System.Windows.Forms.MenuItem CMI_EditSettingsItemRefresh;

		// EditSettings ContextMenu
		private System.Windows.Forms.ContextMenu CM_EditSettings;
		/// <summary>
		/// Both InitCMEditSettings and InitCMBackground assign this field and
		/// CMI_EditSettingsRefresh. The Background version of the refresh item gets different text
		/// and a different handler.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_EditSettingsSendConfiguration;
		private System.Windows.Forms.MenuItem CMI_EditSettingsRefresh;

		// ServicesItems ContextMenu
		private System.Windows.Forms.ContextMenu CM_ServicesItems;
		/// <summary>
		/// Start, stop and restart items exist only in the ServicesItems menu. Their handlers
		/// differ only in the integer they pass to RequestServiceState.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_ServicesItemsStartService;
		private System.Windows.Forms.MenuItem CMI_ServicesItemsStopService;
		private System.Windows.Forms.MenuItem CMI_ServicesItemsRestartService;

		// Services ContextMenu
		private System.Windows.Forms.ContextMenu CM_Services;
		/// <summary>
		/// Both InitCMServices and InitCMBackground assign this field.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_ServicesGoToServices;
		/// <summary>
		/// Both InitCMServicesItem and InitCMServices assign this field, so it refers to the
		/// refresh item of whichever services menu was built last.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_ServicesRefresh;

		// Background ContextMenu
		private System.Windows.Forms.ContextMenu CM_Background;

		// Seperators um die verschiedenen ContextMenus zu kennzeichnen
		private System.Windows.Forms.MenuItem CMI_Separator;
		/// <summary>
		/// Only InitCMBackground uses this separator and the next one. That menu needs three
		/// separators, and a MenuItem object can sit in only one place in a menu.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_Separator2;
		/// <summary>
		/// Third separator in the Background menu, placed before the refresh-all item.
		/// </summary>
		private System.Windows.Forms.MenuItem CMI_Separator3;
		

		/// <summary>
		/// Only stores the two collaborators and builds no menus. The menus are created later, when
		/// the caller asks for them.
		/// </summary>
		public ContextMenus(TPPrintControl2 control, TPEvents Events)
		{
			// Every handler dereferences this field or m_TPEvents, so passing null here surfaces
			// as an exception on the first click, not at construction.
			m_Control = control;
			m_TPEvents = Events;

		}

		/// <summary>
		/// Returns a three-entry menu: Properties at 0, a separator at 1 and Refresh at 2. Each
		/// call returns a new menu, so calling it twice gives two independent menus with separate
		/// handler subscriptions.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMEventViewItem()
		{
            // Trace entry written each time the menu is built, not each time it is shown.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 39, "Entering ContextMenus::InitCMEventViewItem");

			// The menu and its items are created before AddRange. The properties are set
			// afterwards on the same objects, so the added items pick up the text and handlers.
			CM_EventViewItem = new System.Windows.Forms.ContextMenu();
			CMI_EventViewItemProperties = new MenuItem();
			CMI_EventViewItemRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			// In WinForms, a MenuItem whose Text is "-" is drawn as a separator line and does not
			// act as a clickable command.
			CMI_Separator.Text = "-";
			
			// Untermenu definieren
			CM_EventViewItem.MenuItems.AddRange(new MenuItem[] { CMI_EventViewItemProperties,
                                                                 CMI_Separator,
                                                                 CMI_EventViewItemRefresh });

			// Erzeuge die MenuItems
			CMI_EventViewItemProperties.Index = 0;
			// Names are assigned as they stand. The code here never looks an item up by Name, so
			// repeated names in other menus do not affect clicks.
			CMI_EventViewItemProperties.Name = "EventItemProperties";
			// The text is looked up once, when the menu is built. A string obtained later from the
			// resources only shows up in a menu built by a later call.
			CMI_EventViewItemProperties.Text = LocalizedResources.GetString("STRING_Properties");
			CMI_EventViewItemProperties.Click += new EventHandler(EventViewItemProperties_Click);

			// Index is 2, not 1, because the separator occupies position 1. Each Index value
			// matches the item's position in the AddRange array, so setting it moves nothing.
			CMI_EventViewItemRefresh.Index = 2;
			CMI_EventViewItemRefresh.Name = "EventItemRefresh";
			CMI_EventViewItemRefresh.Text = LocalizedResources.GetString("STRING_RefreshEvents");
			CMI_EventViewItemRefresh.Click += new EventHandler(EventViewItemRefresh_Click);

			// Returns the same object that is stored in CM_EventViewItem. The caller owns
			// attaching and showing it.
			return CM_EventViewItem;
		}

		/// <summary>
		/// Returns five entries in this order: open viewer (0), all events (1), filter (2),
		/// separator (3), refresh (4).
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMEventView()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 91, "Entering ContextMenus::InitCMEventView");

			CM_EventView = new System.Windows.Forms.ContextMenu();
			CMI_EventViewAllEvents = new System.Windows.Forms.MenuItem();
			CMI_EventViewFilterEvents = new System.Windows.Forms.MenuItem();
			CMI_EventViewRefresh = new MenuItem();
			CMI_EventViewOpenEventViewer = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			// A new separator object is made for every menu. This keeps each returned menu's
			// separator separate from the one in a previously returned menu.
			CMI_Separator.Text = "-";
			
			// Untermenu definieren
			CM_EventView.MenuItems.AddRange(new MenuItem[] { CMI_EventViewOpenEventViewer,
                                               CMI_EventViewAllEvents,
                                               CMI_EventViewFilterEvents,
                                               CMI_Separator,
                                               CMI_EventViewRefresh });


			// Erzeuge die MenuItems
			CMI_EventViewOpenEventViewer.Index = 0;
			CMI_EventViewOpenEventViewer.Name = "EventItemProperties";
            CMI_EventViewOpenEventViewer.Text = LocalizedResources.GetString("STRING_Go_to_Event_Viewer");
			CMI_EventViewOpenEventViewer.Click += new EventHandler(EventViewOpenEventViewer_Click);

			CMI_EventViewAllEvents.Index = 1;
			CMI_EventViewAllEvents.Name = "EventItemProperties";
            CMI_EventViewAllEvents.Text = LocalizedResources.GetString("STRING_Show_all_Events");
			CMI_EventViewAllEvents.Click += new EventHandler(EventViewAllEvents_Click);

			CMI_EventViewFilterEvents.Index = 2;
			CMI_EventViewFilterEvents.Name = "EventItemRefresh";
            CMI_EventViewFilterEvents.Text = LocalizedResources.GetString("STRING_Filter_Events");
			CMI_EventViewFilterEvents.Click += new EventHandler(EventViewFilterEvents_Click);

			// Index 4 follows the three commands and the separator at 3.
			CMI_EventViewRefresh.Index = 4;
			CMI_EventViewRefresh.Name = "EventRefresh";
            CMI_EventViewRefresh.Text = LocalizedResources.GetString("STRING_RefreshEvents");
			// Uses the same handler as the item-level refresh, so both menus call
			// m_Control.RefreshEvents.
			CMI_EventViewRefresh.Click += new EventHandler(EventViewItemRefresh_Click);

			return CM_EventView;
		}

		/// <summary>
		/// Returns a three-entry menu with the same layout as the EventViewItem menu: settings at
		/// 0, separator at 1, server-settings refresh at 2.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMEditSettingsItem()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 169, "Entering ContextMenus::InitCMEditSettingsItem");

			CM_EditSettingsItem = new System.Windows.Forms.ContextMenu();
			CMI_EditSettingsItemProperties = new MenuItem();
			CMI_EditSettingsItemRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			CMI_Separator.Text = "-";
			
			// Untermenu definieren
			CM_EditSettingsItem.MenuItems.AddRange(new MenuItem[] { CMI_EditSettingsItemProperties,
                                                                     CMI_Separator,
                                                                     CMI_EditSettingsItemRefresh });

			// Erzeuge die MenuItems
			CMI_EditSettingsItemProperties.Index = 0;
			CMI_EditSettingsItemProperties.Name = "EditSettingsItemProperties";
			CMI_EditSettingsItemProperties.Text = LocalizedResources.GetString("STRING_EditSettings");
			// The same handler is attached again when InitCMBackground builds its own settings
			// item.
			CMI_EditSettingsItemProperties.Click += new EventHandler(EditSettingsItemProperties_Click);

			CMI_EditSettingsItemRefresh.Index = 2;
			CMI_EditSettingsItemRefresh.Name = "EditSettingsItemRefresh";
			CMI_EditSettingsItemRefresh.Text = LocalizedResources.GetString("STRING_RefreshServerSettings");
			CMI_EditSettingsItemRefresh.Click += new EventHandler(EditSettingsItemRefresh_Click);

			return CM_EditSettingsItem;
		}

		/// <summary>
		/// Returns send-configuration at 0, a separator at 1 and a server-settings refresh at 2.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMEditSettings()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 226, "Entering ContextMenus::InitCMEditSettings");

			CM_EditSettings = new System.Windows.Forms.ContextMenu();
			CMI_EditSettingsSendConfiguration = new System.Windows.Forms.MenuItem();
			CMI_EditSettingsRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			CMI_Separator.Text = "-";
			
			// Untermenu definieren
			CM_EditSettings.MenuItems.AddRange(new MenuItem[] { CMI_EditSettingsSendConfiguration,
                                                                CMI_Separator,
                                                                CMI_EditSettingsRefresh });


			// Erzeuge die MenuItems
			CMI_EditSettingsSendConfiguration.Index = 0;
			CMI_EditSettingsSendConfiguration.Name = "EditSettingsSendConfiguration";
			CMI_EditSettingsSendConfiguration.Text = LocalizedResources.GetString("STRING_SendConfiguration");
			CMI_EditSettingsSendConfiguration.Click += new EventHandler(EditSettingsSendConfiguration_Click);

			CMI_EditSettingsRefresh.Index = 2;
			CMI_EditSettingsRefresh.Name = "EditSettingsRefresh";
			CMI_EditSettingsRefresh.Text = LocalizedResources.GetString("STRING_RefreshServerSettings");
			// Uses the item-level handler, so this refresh calls m_Control.RefreshServerSettings,
			// the same as the EditSettingsItem menu.
			CMI_EditSettingsRefresh.Click += new EventHandler(EditSettingsItemRefresh_Click);

			return CM_EditSettings;
		}
		/// <summary>
		/// Returns start, stop, restart, a separator and a services refresh. The refresh is created
		/// into the CMI_ServicesRefresh field, which InitCMServices also uses.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMServicesItem()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 271, "Entering ContextMenus::InitCMServicesItem");

			CM_ServicesItems = new System.Windows.Forms.ContextMenu();
			CMI_ServicesItemsStartService = new System.Windows.Forms.MenuItem();
			CMI_ServicesItemsStopService = new System.Windows.Forms.MenuItem();
			CMI_ServicesItemsRestartService = new System.Windows.Forms.MenuItem();
			// Replaces whatever CMI_ServicesRefresh held before. Menus returned earlier still hold
			// their own item.
			CMI_ServicesRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			CMI_Separator.Text = "-";
            			
			// Untermenu definieren
			CM_ServicesItems.MenuItems.AddRange(new MenuItem[] { CMI_ServicesItemsStartService,
                                                                 CMI_ServicesItemsStopService,
                                                                 CMI_ServicesItemsRestartService,
                                                                 CMI_Separator,
                                                                 CMI_ServicesRefresh });


			// Erzeuge die MenuItems
			CMI_ServicesItemsStartService.Index = 0;
			CMI_ServicesItemsStartService.Name = "ServicesItemsStartService";
			CMI_ServicesItemsStartService.Text = LocalizedResources.GetString("STRING_Start");
			CMI_ServicesItemsStartService.Click += new EventHandler(ServicesItemsStartService_Click);

			CMI_ServicesItemsStopService.Index = 1;
			CMI_ServicesItemsStopService.Name = "ServicesItemsStopService";
			CMI_ServicesItemsStopService.Text = LocalizedResources.GetString("STRING_Stop");
			CMI_ServicesItemsStopService.Click += new EventHandler(ServicesItemsStopService_Click);

			CMI_ServicesItemsRestartService.Index = 2;
			CMI_ServicesItemsRestartService.Name = "ServicesItemsRestartService";
			CMI_ServicesItemsRestartService.Text = LocalizedResources.GetString("STRING_Restart");
			CMI_ServicesItemsRestartService.Click += new EventHandler(ServicesItemsRestartService_Click);

			// Index 4: the three service commands take 0–2 and the separator takes 3.
			CMI_ServicesRefresh.Index = 4;
			CMI_ServicesRefresh.Name = "ServicesRefresh";
			CMI_ServicesRefresh.Text = LocalizedResources.GetString("STRING_RefreshServices");
			CMI_ServicesRefresh.Click += new EventHandler(ServicesRefresh_Click);

			return CM_ServicesItems;
		}
		/// <summary>
		/// Returns a go-to-services entry at 0, a separator at 1 and a services refresh at 2. The
		/// trace text passed below is logged exactly as written.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMServices()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 350, "Entering ContextMenus::InitCMEditSettings");

			CM_Services = new System.Windows.Forms.ContextMenu();
			CMI_ServicesGoToServices = new System.Windows.Forms.MenuItem();
			// A new refresh item replaces the one InitCMServicesItem stored. Its handler is the
			// same, so both menus trigger m_Control.RefreshServices.
			CMI_ServicesRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			CMI_Separator.Text = "-";
			
			// Untermenu definieren
			CM_Services.MenuItems.AddRange(new MenuItem[] { CMI_ServicesGoToServices,
                                                             CMI_Separator,
                                                            CMI_ServicesRefresh });

			// Erzeuge die MenuItems
			CMI_ServicesGoToServices.Index = 0;
			CMI_ServicesGoToServices.Name = "ServicesGoToServices";
            CMI_ServicesGoToServices.Text = LocalizedResources.GetString("STRING_Services");
			CMI_ServicesGoToServices.Click += new EventHandler(ServicesGoToServices_Click);

			CMI_ServicesRefresh.Index = 2;
			CMI_ServicesRefresh.Name = "ServicesRefresh";
			CMI_ServicesRefresh.Text = LocalizedResources.GetString("STRING_RefreshServices");
			CMI_ServicesRefresh.Click += new EventHandler(ServicesRefresh_Click);

			return CM_Services;
		}
		/// <summary>
		/// Builds the ten-entry menu that combines event, service and settings commands. Positions
		/// work out as follows: event commands 0–2, separator 3, services 4, separator 5, settings
		/// commands 6–7, separator 8, refresh-all 9.
		/// </summary>
		public System.Windows.Forms.ContextMenu InitCMBackground()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 407, "Entering ContextMenus::InitCMBackground");

			CM_Background = new System.Windows.Forms.ContextMenu();
			// Creates new objects into fields that InitCMEventView, InitCMServices,
			// InitCMEditSettingsItem and InitCMEditSettings also assign. After this call those
			// fields refer to the Background menu's items.
			CMI_EventViewOpenEventViewer = new System.Windows.Forms.MenuItem();
			CMI_EventViewAllEvents = new System.Windows.Forms.MenuItem();
			CMI_EventViewFilterEvents = new System.Windows.Forms.MenuItem();
			CMI_ServicesGoToServices = new System.Windows.Forms.MenuItem();
			CMI_EditSettingsItemProperties = new System.Windows.Forms.MenuItem();
			CMI_EditSettingsSendConfiguration = new System.Windows.Forms.MenuItem();
			CMI_EditSettingsRefresh = new MenuItem();
			
			// Seperator erstellen
			CMI_Separator = new MenuItem();
			CMI_Separator.Text = "-";
			// Three separate separator objects are needed because one MenuItem can appear in only
			// one place. Separator2 and Separator3 are used only here.
			CMI_Separator2 = new MenuItem();
			CMI_Separator2.Text = "-";
			CMI_Separator3 = new MenuItem();
			CMI_Separator3.Text = "-";
            			
			// Untermenu definieren
			CM_Background.MenuItems.AddRange(new MenuItem[] { CMI_EventViewOpenEventViewer, 
                                                              CMI_EventViewAllEvents,
                                                              CMI_EventViewFilterEvents,
                                                              CMI_Separator,
                                                              CMI_ServicesGoToServices,
                                                              CMI_Separator2,
                                                              CMI_EditSettingsItemProperties,
                                                              CMI_EditSettingsSendConfiguration,
                                                              CMI_Separator3,
                                                               CMI_EditSettingsRefresh });

			// Erzeuge die MenuItems
			CMI_EventViewOpenEventViewer.Index = 0;
			CMI_EventViewOpenEventViewer.Name = "EventItemProperties";
            CMI_EventViewOpenEventViewer.Text = LocalizedResources.GetString("STRING_Go_to_Event_Viewer");
			CMI_EventViewOpenEventViewer.Click += new EventHandler(EventViewOpenEventViewer_Click);

			CMI_EventViewAllEvents.Index = 1;
			CMI_EventViewAllEvents.Name = "EventItemProperties";
            CMI_EventViewAllEvents.Text = LocalizedResources.GetString("STRING_Show_all_Events");
			CMI_EventViewAllEvents.Click += new EventHandler(EventViewAllEvents_Click);

			CMI_EventViewFilterEvents.Index = 2;
			CMI_EventViewFilterEvents.Name = "EventItemRefresh";
            CMI_EventViewFilterEvents.Text = LocalizedResources.GetString("STRING_Filter_Events");
			CMI_EventViewFilterEvents.Click += new EventHandler(EventViewFilterEvents_Click);


			// Index 4 comes straight after the first separator at 3.
			CMI_ServicesGoToServices.Index = 4;
			CMI_ServicesGoToServices.Name = "ServicesGoToServices";
            CMI_ServicesGoToServices.Text = LocalizedResources.GetString("STRING_Services");
			CMI_ServicesGoToServices.Click += new EventHandler(ServicesGoToServices_Click);


			// Index 6 follows the second separator at 5. The two settings commands stay adjacent
			// at 6 and 7.
			CMI_EditSettingsItemProperties.Index = 6;
			CMI_EditSettingsItemProperties.Name = "EditSettingsItemProperties";
			CMI_EditSettingsItemProperties.Text = LocalizedResources.GetString("STRING_EditSettings");
			CMI_EditSettingsItemProperties.Click += new EventHandler(EditSettingsItemProperties_Click);

			CMI_EditSettingsSendConfiguration.Index = 7;
			CMI_EditSettingsSendConfiguration.Name = "EditSettingsSendConfiguration";
			CMI_EditSettingsSendConfiguration.Text = LocalizedResources.GetString("STRING_SendConfiguration");
			CMI_EditSettingsSendConfiguration.Click += new EventHandler(EditSettingsSendConfiguration_Click);

			// Index 9 places this item last, after the third separator at 8.
			CMI_EditSettingsRefresh.Index = 9;
			CMI_EditSettingsRefresh.Name = "EditSettingsRefresh";
			// In this menu the item reuses the settings refresh field but gets refresh-all text
			// and the refresh-all handler below, not the server-settings refresh.
			CMI_EditSettingsRefresh.Text = LocalizedResources.GetString("STRING_RefreshAll");
			CMI_EditSettingsRefresh.Click += new EventHandler(EditSettingsRefreshAll_Click);

			return CM_Background;
		}
		

		#region EventViewItem ContextMenu Ereignisbehandlung

		
		/// <summary>
		/// Opens the properties of the selected event through m_TPEvents. It sets no wait cursor,
		/// unlike the refresh handlers.
		/// </summary>
		private void EventViewItemProperties_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 71, "Entering ContextMenus::EventViewItemProperties_Click");

			m_TPEvents.OpenEventProperties();
		}

		/// <summary>
		/// Shared by the refresh items in both the EventViewItem and EventView menus.
		/// </summary>
		private void EventViewItemRefresh_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 80, "Entering ContextMenus::EventViewItemRefresh_Click");

			// The wait cursor is shown only while the synchronous RefreshEvents call runs. It is
			// set back to Default as soon as that call returns.
			Cursor.Current = Cursors.WaitCursor;
			m_Control.RefreshEvents();
			Cursor.Current = Cursors.Default;
		
		}
		#endregion

		#region EventView ContextMenu Ereignisbehandlung
		/// <summary>
		/// Reloads all events through m_Control, with a wait cursor while the call runs.
		/// </summary>
		private void EventViewAllEvents_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 146, "Entering ContextMenus::EventViewAllEvents_Click");

			Cursor.Current = Cursors.WaitCursor;
			m_Control.RefreshAllEvents();
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Opens the event filter dialog. There is no wait cursor because the dialog itself takes
		/// over the interaction.
		/// </summary>
		private void EventViewFilterEvents_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 157, "Entering ContextMenus::EventViewFilterEvents_Click");

			m_Control.OpenEventFilterDialog();
		}
		/// <summary>
		/// Forwards to m_TPEvents, not to m_Control. This handler and EventViewItemProperties_Click
		/// are the only ones that use that object.
		/// </summary>
		private void EventViewOpenEventViewer_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 137, "Entering ContextMenus::EventViewOpenEventViewer_Click");

			m_TPEvents.OpenEventViewer();
		}
		#endregion



		#region EditSettingsItem Ereignisbehandlung


		/// <summary>
		/// Opens the settings properties with two fixed flags. Both menus that contain this item
		/// pass the same values.
		/// </summary>
		private void EditSettingsItemProperties_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 201, "Entering ContextMenus::EditSettingsItemProperties_Click");

			m_Control.ShowTrackingSpoolerAndThinShareProperties(true, false);
		}

		/// <summary>
		/// Reloads server settings with a wait cursor. Both the EditSettingsItem and EditSettings
		/// refresh items use it.
		/// </summary>
		private void EditSettingsItemRefresh_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 210, "Entering ContextMenus::EditSettingsItemRefresh_Click");

			Cursor.Current = Cursors.WaitCursor;
            m_Control.RefreshServerSettings();
			Cursor.Current = Cursors.Default;
		}
		#endregion

		#region EditSettings Ereignisbehandlung
		/// <summary>
		/// Sends the configuration through m_Control with no wait cursor. Any progress feedback is
		/// left to the called method.
		/// </summary>
		private void EditSettingsSendConfiguration_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 258, "Entering ContextMenus::EditSettingsSendConfiguration_Click");

			m_Control.SendConfiguration();
		}
		#endregion

		#region ServicesItems Ereignisbehandlung
		/// <summary>
		/// Requests service state 0 from the control. The start, stop and restart handlers differ
		/// only in this argument (0, 1 or 2), so the number chosen here decides which action runs.
		/// </summary>
		private void ServicesItemsStartService_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 316, "Entering ContextMenus::ServicesItemsStartService_Click");

			Cursor.Current = Cursors.WaitCursor;
            m_Control.RequestServiceState(0);
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Same pattern as the start handler, passing 1 to RequestServiceState.
		/// </summary>
		private void ServicesItemsStopService_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 327, "Entering ContextMenus::ServicesItemsStopService_Click");

			Cursor.Current = Cursors.WaitCursor;
            m_Control.RequestServiceState(1);
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Same pattern again, passing 2 to RequestServiceState.
		/// </summary>
		private void ServicesItemsRestartService_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 338, "Entering ContextMenus::ServicesItemsRestartService_Click");

			Cursor.Current = Cursors.WaitCursor;
            m_Control.RequestServiceState(2);
			Cursor.Current = Cursors.Default;
		}
		#endregion

		#region Services Ereignisbehandlung
		/// <summary>
		/// Switches to the services view through m_Control. It is reachable from both the Services
		/// menu and the Background menu.
		/// </summary>
		private void ServicesGoToServices_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 382, "Entering ContextMenus::ServicesGoToServices_Click");

			m_Control.GotoServicesViewer();
		}
		/// <summary>
		/// Reloads the service list with a wait cursor. Both services menus route their refresh
		/// item here.
		/// </summary>
		private void ServicesRefresh_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 391, "Entering ContextMenus::ServicesRefresh_Click");

			Cursor.Current = Cursors.WaitCursor;
			m_Control.RefreshServices();
			Cursor.Current = Cursors.Default;
		}
		#endregion

		#region Background Ereignisbehandlung
		/// <summary>
		/// Refreshes everything by going through the console tree instead of calling a single
		/// control method.
		/// </summary>
		private void EditSettingsRefreshAll_Click(object sender, EventArgs e)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ContextMenuMainView.cpp", 488, "Entering ContextMenus::EditSettingsRefreshAll_Click");

			// Casts the parent view to an MMC View and its ScopeNode to CRootNode before calling
			// TriggerRefreshEvent. If the parent view is not a View or its scope node is not a
			// CRootNode, the cast throws.
			Cursor.Current = Cursors.WaitCursor;
			((CRootNode)((Microsoft.ManagementConsole.View)m_Control.GetParentView()).ScopeNode).TriggerRefreshEvent();
			Cursor.Current = Cursors.Default;
		}

		#endregion


	}
}
