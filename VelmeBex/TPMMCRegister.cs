using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Drawing;
using System.Windows.Forms;

using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;

using DalroTo.Common.Logging;
using DalroTo.Common.UIComponents.ObjectPicker;
using INC = DalroTo.DotPrint.INC;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// Class which is managing the MMC snap-ins and theis nodes. 
	/// </summary>
	/// <remarks>This is a singleton class.</remarks>
	[ComVisible(true)]
	[Guid("CC1D2F8A-5E32-4def-95D4-1B31F8E00357")]
	public class TPMMCRegister : INC.ITPMMCRegister
	{
		#region Variables

		/// <summary>Expected width and height of the snap-in icon in pixel.</summary>
		private const int SIZE_SNAP_IN_ICON = 32;

		/// <summary>The single instance of this class.</summary>
		private static TPMMCRegister instance;

		/// <summary>The container of the available extensions.</summary>
		Dictionary<String, Extension> _registeredExtensions;
		/// <summary>The container of the mounted extensions.</summary>
		List<MachineNode> _mountedExtensions;

		/// <summary>Reference to ITPSnapInExtNET interface.</summary>
		public INC.ITPSnapInExtNET tpSnapInExtNET;

		/// <summary>Reference to the channel which registered.</summary>
		private IpcClientChannel _ipcClientChannel;

		#endregion Variables

		#region Properties

		/// <summary>
		/// Property to retrieve this instance.
		/// </summary>
		static public TPMMCRegister Instance
		{
			get
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 327, "Entered TPMMCRegister::Instance::get()");

				// Created on first access. The private constructor fills both collections, so
				// callers never see them as null.
				if (null == instance)
				{
					instance = new TPMMCRegister();
				}

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 334, "Returning TPMMCRegister::Instance::get()");

				return instance;
			}
		}

		/// <summary>
		/// Property to retrieve the container of the available extension.
		/// </summary>
		/// <remarks>The key of the dictionary is the GUID of the extension and the value 
		/// is an instance of the class Extension containing the needed information.</remarks>
		public Dictionary<String, Extension> RegisteredExtensions
		{
			get
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 342, "Entered TPMMCRegister::RegisteredExtensions::get()");

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 344, "Returning TPMMCRegister::RegisteredExtensions::get()");

				return _registeredExtensions;
			}
			set
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 353, "Entered TPMMCRegister::RegisteredExtensions::set()");

				_registeredExtensions = value;

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 357, "Leave TPMMCRegister::RegisteredExtensions::set()");
			}
		}

		/// <summary>Retrieve the collection of mounted extensions.</summary>
		/// <remarks>Each MachineNode represents a mounted extension with the GUID, the machine name
		/// and internal handle.</remarks>
		public List<MachineNode> MountedExtensions
		{
			get
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 364, "Entered TPMMCRegister::MountedExtensions::get()");

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 365, "Returning TPMMCRegister::MountedExtensions::get()");

				return _mountedExtensions;
			}
			set
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 374, "Entered TPMMCRegister::MountedExtensions::set()");

				_mountedExtensions = value;

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 378, "Leave TPMMCRegister::MountedExtensions::set()");
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Returns the information about the extension, which should be registered.
		/// This information will be stored in the field "_registeredExtensions" and is used to mount the extensions.
		/// </summary>
		/// <param name="name">Refers to the display name of the MMC snap-in.</param>
		/// <param name="singleton"></param>
		/// <param name="guid">Refers to the GUID of the managed extension, which is used in the case of 
		/// IPC to connect to the extension.</param>
		/// <param name="dwPriority">Refers to the priority of the extension. The lower values have 
		/// higher priority and will be shown first.</param>
		/// <param name="hImage">Refers to the icon, which is used for the root node of the snap-in.
		/// The view of the icon has to be in the format 32 x 32 px. Otherwise a warning is logged.</param>
		/// <param name="pSnapInExt"></param>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		public virtual void RegisterExtension(string name, int singleton, string guid, ulong dwPriority, ulong hImage, object pSnapInExt)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 64, "Entered TPMMCRegister::RegisterExtension() with name {0}", name);

			// A null pSnapInExt casts to null, which later means "reach this extension over IPC by
			// GUID". An object that does not implement the interface throws here, outside the try,
			// so the caller gets the exception.
			INC.ITPSnapInExt iTPSnapInExt = (INC.ITPSnapInExt)pSnapInExt;

			try
			{
				// The native icon handle crosses the COM boundary as a 64-bit integer and is
				// turned back into a pointer for Icon.FromHandle.
				System.IntPtr hIcon = new System.IntPtr((long)hImage);
				Icon icon = Icon.FromHandle(hIcon);
				// A wrong size is only logged. Registration still goes on with the icon as it is.
				if (icon.Size.Height != SIZE_SNAP_IN_ICON || icon.Size.Width != SIZE_SNAP_IN_ICON)
				{
					var message = string.Format("Icon format is wrong. Excepted are {0} x {0} pixel. The current dimension is: {1} x {2}",
						SIZE_SNAP_IN_ICON, icon.Height, icon.Width);
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPMMCRegister.cpp", 78, message);
				}

				// Dictionary.Add throws on a GUID that is already registered. The catch logs it,
				// so the first registration stays and the duplicate is dropped. A nonzero
				// singleton value becomes true.
				_registeredExtensions.Add(guid, new Extension(name, System.Convert.ToBoolean(singleton), dwPriority, iTPSnapInExt, icon.ToBitmap()));
			}
			catch (Exception ex)
			{
				var message = string.Format("Extension could not registered. Original exception: {0}.", ex.ToString());
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPMMCRegister.cpp", 87, message);
			}

			// Raised after the try/catch, so subscribers are notified even when registration
			// failed.
			TriggerNewExtensionRegistered();

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 97, "Leaved TPMMCRegister::RegisterExtension()");
		}

		/// <summary>
		/// Removes the machine.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <param name="hNode">The handle to node.</param>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		public virtual void RemoveMachine(string guid, ulong hNode)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 187, "Entered TPMMCRegister::RemoveMachine()");

			MachineNode machineForDel = null;

			// search the existing machine node in mounted extensions to remove it
			foreach (MachineNode node in TPMMCRegister.Instance.MountedExtensions)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 193, "___ node: {0}; {1}; {2}",
					node._guid, System.Convert.ToString(node._hNode), node._machine);

				// The loop does not stop on a match, so with several equal pairs the last one is
				// removed. With no match machineForDel stays null and the dictionary lookup below
				// throws, so only a mounted GUID/handle pair may be passed.
				if (node._guid == guid && node._hNode == hNode)
				{
					machineForDel = node;
				}
			}

			// Look up the extension in the dictionary
			INC.ITPSnapInExt iTPSnapInExt = TPMMCRegister.Instance.RegisteredExtensions[machineForDel._guid]._pSnapInExt;

			// The extension is told first and the list is updated afterwards. If that call throws,
			// the node stays in the mounted list and the console is not marked modified.
			if (null != iTPSnapInExt)
			{
				// RemoveMachine will be execute directly
				iTPSnapInExt.RemoveMachine(machineForDel._hNode);
			}
			else
			{
				// build the connection to remote object
				INC.ITPSnapInExt remoteSnapInExt = RemotingManager.ConnectRemoteObject(machineForDel._guid);

				// RemoveMachine will be call remote
				remoteSnapInExt.RemoveMachine(machineForDel._hNode);
			}

			// remove MachineNode instance from internal collection
			_mountedExtensions.Remove(machineForDel);

			// tells that something has changed and the MMC should be saved
			TPSnapIn.TriggerSetModified();

			// for update the result view
			TPFormViewContent.TriggerEnabledProperty(machineForDel._guid);

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 231, "Leaved TPMMCRegister::RemoveMachine()");
		}

		/// <summary>
		/// Adds the child node.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <param name="machine">The machine.</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool AddChildNode(string guid, string machine)
		{
			// when machine name already in internal collection then method will be leaved immediately
			bool returnValue = true;

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 109, "Entered TPMMCRegister::AddChildNode()");

			// An unregistered GUID returns false before any extension call, and the mounted list
			// is left unchanged.
			if (!TPMMCRegister.Instance.RegisteredExtensions.ContainsKey(guid))
			{
				String strErr = String.Format("The extension with the GUID: {0}, which you try to mount, is not registered.", guid);
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPMMCRegister.cpp", 119, strErr);
				return false;
			}

			// A GUID/machine pair that is already mounted skips the extension call and still
			// returns true, because returnValue starts as true.
			if (!TPMMCRegister.Instance.Contains(guid, machine))
			{
				try
				{
					// AddMachine fills this handle. It is stored in the MachineNode and later
					// given back to RemoveMachine to identify the node.
					ulong ulInternalHandle = 0;

					// Look up the extension in the dictionary
					Extension extension = TPMMCRegister.Instance.RegisteredExtensions[guid];

					// A null reference means the extension registered without an in-process
					// object, so the call goes through IPC.
					if (null != extension._pSnapInExt)
					{
						// AddMachine will be execute directly
						extension._pSnapInExt.AddMachine(machine, ref ulInternalHandle);
					}
					else
					{
						// build the connection to the remote object
						INC.ITPSnapInExt remoteSnapInExt = RemotingManager.ConnectRemoteObject(guid);

						// AddMachine will be execute remote
						remoteSnapInExt.AddMachine(machine, ref ulInternalHandle);
					}

					// add the new instance of machine node to collection
					TPMMCRegister.Instance._mountedExtensions.Add(new MachineNode(guid, machine, ulInternalHandle));

					// tells that something has changed and the MMC should be saved
					TPSnapIn.TriggerSetModified();

					// the machine will be added and the method will be leaved
					return true;
				}
				catch (Exception ex)
				{
					// log that the machine could not be added
					var message = string.Format("The extension with the GUID: '{0}', could not mount.\nOriginal exception: {1}.", guid, ex.ToString());
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPMMCRegister.cpp", 169, message);

					// On failure nothing is added. The mounted list only holds machines that the
					// extension accepted.
					returnValue = false;
				}
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 178, "Returning TPMMCRegister::AddChildNode()");

			return returnValue;
		}

		/// <summary>
		/// Determines whether the extension can be mounted multiple times.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <returns>
		/// 	<c>true</c> if the extension can be mounted multiple times; otherwise, <c>false</c>.
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsSingleton(string guid)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 243, "Entered TPMMCRegister::IsSingleton()");

			bool returnValue = true;

			//
			// Look up the extension in the dictionary
			//
			try
			{
				// An unregistered GUID throws KeyNotFoundException here and ends up as false.
				returnValue = TPMMCRegister.Instance.RegisteredExtensions[guid]._singleton;
			}
			catch (Exception)
			{
				returnValue = false;
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 258, "Returning TPMMCRegister::IsSingleton()");

			return returnValue;
		}

		/// <summary>
		/// Determines whether the specified extension is mounted.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <returns>
		/// 	<c>true</c> if the specified extension is mounted; otherwise, <c>false</c>.
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsMounted(string guid)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 266, "Entered TPMMCRegister::IsMounted()");

			//
			// search the mounted extensions for the GUID
			//
			foreach (MachineNode node in TPMMCRegister.Instance.MountedExtensions)
			{
				// Returns at the first match, so the exit trace below is only written when nothing
				// matches.
				if (node._guid == guid)
				{
					return true;
				}
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 276, "Returning TPMMCRegister::IsMounted()");

			return false;
		}

		/// <summary>
		/// Returns list of all mounted extension for given GUID.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		public List<MachineNode> GetMountedExtensions(string guid)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 286, "Entered TPMMCRegister::GetMountedExtensions()");

			// A new list is returned, so adding to or removing from it does not change the mounted
			// collection. The nodes themselves are shared.
			List<MachineNode> tmp = new List<MachineNode>();
			//
			// collect the mounted extensions with the GUID
			//
			foreach (MachineNode node in _mountedExtensions)
			{
				if (guid == node._guid)
				{
					tmp.Add(node);
				}
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 298, "Returning TPMMCRegister::GetMountedExtensions()");

			return tmp;
		}

		/// <summary>
		/// Determines whether the specified extension contains machine.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <param name="machine">The machine.</param>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Contains(string guid, string machine)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 306, "Entered TPMMCRegister::Contains()");

			bool bReturn = false;

			foreach (MachineNode node in GetMountedExtensions(guid))
			{
				// Machine names are compared with ordinal string equality, so names differing only
				// in case count as different machines and can both be mounted.
				if (node._machine == machine)
				{
					bReturn = true;
				}
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 319, "Returning TPMMCRegister::Contains()");

			return bReturn;
		}

		#endregion Methods

		#region Events

		/// <summary>
		/// Occurs when [new extension registered].
		/// </summary>
		static public event EventHandler NewExtensionRegistered; 

		#endregion Events

		#region Event Invocators

		/// <summary>
		/// Triggers the new extension registered event.
		/// </summary>
		public void TriggerNewExtensionRegistered()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 388, "Entered TPMMCRegister::TriggerNewExtensionRegistered::set()");

			EventArgs e = new EventArgs();

			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation. The event is static and keeps its
			// subscribers alive.
			EventHandler handler = NewExtensionRegistered;
			if (null != handler)
				handler(this, e);

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 392, "Leave TPMMCRegister::TriggerNewExtensionRegistered::set()");
		}

		#endregion Event Invocators

		#region Constructor, Destructor

		/// <summary>
		/// Private constructor. 
		/// </summary>
		private TPMMCRegister()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 52, "Entered TPMMCRegister::CTOR()");

			//
			// Instantiate the container for the extensions, which are available.
			//
			_registeredExtensions = new Dictionary<String, Extension>();

			//
			// Instantiate the collection for the mounted extensions
			//
			_mountedExtensions = new List<MachineNode>();

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPMMCRegister.cpp", 57, "Leaved TPMMCRegister::CTOR()");
		}

		/// <summary>
		/// An explicit static constructor, even an empty one, stops the type from being marked
		/// beforefieldinit.
		/// </summary>
		static TPMMCRegister()
		{
		}
			
		#endregion Constructor, Destructor
	}
}
