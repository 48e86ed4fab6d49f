namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Cluster role of a server. The names for one meaning share its value: stand-alone is 0.
	/// </summary>
	public enum CLUSTER_STATE
	{
		NA = 0,
		CLUSTER_NONE = NA,
		NONE = NA,
		STAND_ALONE = NA,
		ERROR = 1,
		CLUSTER_ERROR = ERROR,
		SETTINGS_NOT_ACTIVE = 2,
		TRACKINGSTATUS_NOT_ACTIVE = 3,
		CLUSTER_NOT_INSTALLED = 4,
		CLUSTER_ROOTNODE = 5,
		ACTIVE = 6,
		PASSIVE = 7,
		IS_PASSIVE = 8
	}

	public enum BACKGROUND_WORKER_TASKS
	{
		BW_REFRESH_DATA,
		BW_REFRESH_SERVICES,
		BW_REFRESH_SETTINGS,
		BW_REFRESH_EVENTS,
		BW_START_SERVICE,
		BW_STOP_SERVICE,
		BW_RESTART_SERVICE
	}

	/// <summary>
	/// Server versions in release order.
	/// </summary>
	public enum WindowsVersion
	{
		WindowsServer2003,
		WindowsServer2008,
		WindowsServer2008R2,
		WindowsServer2012,
		WindowsServer2012R2,
		WindowsServer2016
	}

	/// <summary>
	/// .NET Framework versions in release order.
	/// </summary>
	public enum FrameworkVersion
	{
		NotInstalled,
		Net2_0,
		Net3_0,
		Net3_5,
		Net4_0,
		Net4_8,
		Net5_0orGreater
	}
}

namespace DalroTo.DotPrint.MiroLin.ServiceManager
{
	/// <summary>
	/// Progress commands: "2" reports the services refreshed.
	/// </summary>
	public enum RecursiveServicesCommand
	{
		START_SERVICES = 0,
		STOP_SERVICES = 1,
		RESTART_SERVICES = 2
	}
}
