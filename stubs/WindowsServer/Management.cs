// Stands in for System.Management, the WMI client, talking to the stand-in servers of Machine.cs. Only the classes
// and members the product calls; WQL only as the product writes it: SELECT * FROM C [WHERE p = v [AND ...]].
// Providers: the stored instances (root\cimv2, root\dalroto; Win32_Service is the service table), StdRegProv in
// root\default on the machine's registry values, and the static method ActiveSessions.CreateSession.
// Errors as a Windows client gets them: a host that does not answer gives COMException 0x800706BA "The RPC server
// is unavailable"; a namespace the server lacks (root\MSCluster: no cluster) ManagementException InvalidNamespace;
// a missing class NotFound (InvalidClass in a query); an unknown method InvalidMethod.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using WindowsServer;

namespace System.Management
{
	/// <summary>
	/// Turns WMI calls into reads and writes on a Machine's XML. ManagementScope.Bind resolves the
	/// server and checks the namespace, and every class, searcher and method call starts with it,
	/// so an unknown host or namespace fails at that call. ManagementClass.GetInstances and
	/// ManagementObjectSearcher.Get return a collection whose query runs lazily, on the first Count
	/// or enumeration, and then keeps its list; an InvalidQuery or InvalidClass error therefore
	/// appears only while enumerating. Each ManagementObject wraps one Instance element, converts
	/// its attributes through the class's Types spec, and writes them back on Put. Every XML access
	/// holds a lock on the Machine, and every change is saved at once.
	/// </summary>
	public enum AuthenticationLevel { Unchanged = -1, Default = 0, None = 1, Connect = 2, Call = 3, Packet = 4, PacketIntegrity = 5, PacketPrivacy = 6 }

	public enum ManagementStatus
	{
		NoError = 0, Failed = -2147217407, NotFound = -2147217406, AccessDenied = -2147217405, InvalidNamespace = -2147217394,
		InvalidClass = -2147217392, ReadOnly = -2147217388, InvalidQuery = -2147217385, AlreadyExists = -2147217383, InvalidMethod = -2147217362
	}

	public class ManagementException : SystemException
	{
		// The message WMI gives, e.g. "Invalid namespace ".
		internal ManagementException(ManagementStatus status) : base(Regex.Replace(status.ToString(), "(?<=[a-z])[A-Z]", m => " " + m.Value.ToLowerInvariant()) + " ")
		{
			ErrorCode = status;
		}

		public ManagementStatus ErrorCode { get; }
	}

	public class ManagementNamedValueCollection : Dictionary<string, object> { }

	public class ManagementOptions
	{
		public ManagementNamedValueCollection Context { get; set; }
		public TimeSpan Timeout { get; set; }
	}

	public class ConnectionOptions : ManagementOptions
	{
		public AuthenticationLevel Authentication { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
	}

	public class ObjectGetOptions : ManagementOptions
	{
		public ObjectGetOptions() { }
		public ObjectGetOptions(ManagementNamedValueCollection context) { Context = context; }
	}

	public class EnumerationOptions : ManagementOptions
	{
		public EnumerationOptions() { }
		/// <summary>
		/// This constructor drops blockSize, rewindable, returnImmediatley, useAmendedQualifiers,
		/// ensureLocatable, prototypeOnly and directRead, which the real EnumerationOptions keeps
		/// as properties.
		/// </summary>
		public EnumerationOptions(ManagementNamedValueCollection context, TimeSpan timeout, int blockSize, bool rewindable, bool returnImmediatley, bool useAmendedQualifiers, bool ensureLocatable, bool prototypeOnly, bool directRead, bool enumerateDeep)
		{
			Context = context;
			Timeout = timeout;
			EnumerateDeep = enumerateDeep;
		}
		public bool EnumerateDeep { get; set; }
	}

	public class PutOptions : ManagementOptions { }

	public class InvokeMethodOptions : ManagementOptions { }

	public class ManagementPath
	{
		public ManagementPath() { }

		/// <summary>"\\server\namespace[:Class]", "namespace:Class" or "Class".</summary>
		public ManagementPath(string path)
		{
			if (path.StartsWith(@"\\"))
			{
				int end = (path + @"\").IndexOf('\\', 2);
				Server = path.Substring(2, end - 2);
				path = path.Substring(Math.Min(end + 1, path.Length));
			}
			int colon = path.IndexOf(':');
			if (colon >= 0)
			{
				NamespacePath = path.Substring(0, colon);
				ClassName = path.Substring(colon + 1);
			}
			else if (Server != "" || path.Contains(@"\"))
				NamespacePath = path;
			else
				ClassName = path;
		}

		public string Server { get; set; } = "";
		public string NamespacePath { get; set; } = "";
		public string ClassName { get; set; } = "";
	}

	public class ManagementScope
	{
		public ManagementScope(string path) : this(new ManagementPath(path)) { }
		public ManagementScope(ManagementPath path) : this(path, null) { }
		public ManagementScope(ManagementPath path, ConnectionOptions options)
		{
			Path = new ManagementPath { Server = path.Server, NamespacePath = path.NamespacePath == "" ? @"root\cimv2" : path.NamespacePath };
			Options = options ?? new ConnectionOptions();
		}

		public ManagementPath Path { get; }
		public ConnectionOptions Options { get; set; }
		public bool IsConnected { get; private set; }

		public void Connect()
		{
			// Connect and Bind never read Options, so the Username, Password and Authentication
			// level are not checked and any credentials connect, unlike WMI, which authenticates
			// them.
			Bind();
			IsConnected = true;
		}

		internal Machine Bind()
		{
			Machine m = Machine.Find(Path.Server) ?? throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
			lock (m)
				if (!m.HasNamespace(Path.NamespacePath))
					throw new ManagementException(ManagementStatus.InvalidNamespace);
			return m;
		}

		internal XElement Class(Machine m, string name, ManagementStatus missing) => m.Class(Path.NamespacePath, name) ?? throw new ManagementException(missing);

		internal List<ManagementObject> Instances(Machine m, string name, ManagementStatus missing)
		{
			lock (m)
				return Class(m, name, missing).Elements("Instance").Select(e => new ManagementObject(m, e)).ToList();
		}
	}

	public class PropertyData
	{
		internal PropertyData(string name, object value)
		{
			Name = name;
			Value = value;
		}
		public string Name { get; }
		public object Value { get; }
	}

	public class ManagementBaseObject : IDisposable
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Dispose is empty in this stub, while the real class releases its underlying WMI object.
		/// </summary>
		public void Dispose() { }

		/// <summary>An object with the properties of a spec "P=Boolean Q" (System type names, default String), all null.</summary>
		internal ManagementBaseObject(string spec)
		{
			foreach (string p in (spec ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] nt = p.Split('=');
				types[nt[0]] = Type.GetType("System." + (nt.Length > 1 ? nt[1] : "String"));
				values[nt[0]] = null;
			}
		}

		public object this[string propertyName]
		{
			get => GetPropertyValue(propertyName);
			set => SetPropertyValue(propertyName, value);
		}

		public IEnumerable<PropertyData> Properties => values.Select(v => new PropertyData(v.Key, v.Value));

		public object GetPropertyValue(string propertyName) => values.TryGetValue(propertyName, out object v) ? v : throw new ManagementException(ManagementStatus.NotFound);

		/// <summary>Converts the value to the property's type, as WMI does.</summary>
		public void SetPropertyValue(string propertyName, object propertyValue)
		{
			if (!values.ContainsKey(propertyName))
				throw new ManagementException(ManagementStatus.NotFound);
			values[propertyName] = To(types.TryGetValue(propertyName, out Type t) ? t : typeof(string), propertyValue);
		}

		static object To(Type t, object v)
		{
			if (v == null || !t.IsArray)
				return v == null ? null : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			object[] items = v is string s ? (s == "" ? new string[0] : s.Split('|')) : ((IEnumerable)v).Cast<object>().ToArray();
			Array a = Array.CreateInstance(t.GetElementType(), items.Length);
			for (int i = 0; i < items.Length; i++)
				a.SetValue(To(t.GetElementType(), items[i]), i);
			return a;
		}

		internal static string Text(object v) => v is Array a ? string.Join("|", a.Cast<object>()) : Convert.ToString(v, CultureInfo.InvariantCulture);
	}

	public class ManagementObject : ManagementBaseObject
	{
		readonly Machine machine;
		readonly XElement element;

		internal ManagementObject(Machine m, XElement e) : base((string)e.Parent.Attribute("Types"))
		{
			machine = m;
			element = e;
			if (e.Attribute("PendingUntil") != null)
				m.Settle(e);
			foreach (XAttribute a in e.Attributes())
			{
				values[a.Name.LocalName] = null;
				SetPropertyValue(a.Name.LocalName, a.Value);
			}
		}

		public void Put() => Put(null);

		public void Put(PutOptions options)
		{
			lock (machine)
			{
				foreach (KeyValuePair<string, object> v in values)
					element.SetAttributeValue(v.Key, v.Value == null ? null : Text(v.Value));
				machine.Save();
			}
		}

		public void Delete()
		{
			lock (machine)
			{
				element.Remove();
				machine.Save();
			}
		}
	}

	public delegate void ObjectReadyEventHandler(object sender, ObjectReadyEventArgs e);

	public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

	public class ObjectReadyEventArgs : EventArgs
	{
		internal ObjectReadyEventArgs(ManagementBaseObject o) { NewObject = o; }
		public ManagementBaseObject NewObject { get; }
	}

	public class CompletedEventArgs : EventArgs
	{
		internal CompletedEventArgs(ManagementStatus status) { Status = status; }
		public ManagementStatus Status { get; }
	}

	public class ManagementOperationObserver
	{
		public event ObjectReadyEventHandler ObjectReady;
		public event CompletedEventHandler Completed;

		internal void Deliver(ManagementObjectCollection objects)
		{
			ManagementStatus status = ManagementStatus.NoError;
			try
			{
				foreach (ManagementObject o in objects)
					ObjectReady?.Invoke(this, new ObjectReadyEventArgs(o));
			}
			catch (Exception e)
			{
				status = e is ManagementException me ? me.ErrorCode : ManagementStatus.Failed;
			}
			Completed?.Invoke(this, new CompletedEventArgs(status));
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		readonly Lazy<List<ManagementObject>> items;

		internal ManagementObjectCollection(Func<List<ManagementObject>> query) { items = new Lazy<List<ManagementObject>>(query); }

		public int Count => items.Value.Count;

		public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(items.Value);

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public void Dispose() { }

		public class ManagementObjectEnumerator : IEnumerator, IDisposable
		{
			readonly List<ManagementObject> list;
			int index = -1;

			internal ManagementObjectEnumerator(List<ManagementObject> list) { this.list = list; }

			public ManagementBaseObject Current => list[index];
			object IEnumerator.Current => Current;
			public bool MoveNext() => ++index < list.Count;
			public void Reset() => index = -1;
			public void Dispose() { }
		}
	}

	public class ManagementClass
	{
		// In- and out-parameters ("name=Type ...") of the methods the providers serve, by "Class.Method".
		static readonly Dictionary<string, string[]> methods = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			["StdRegProv.GetDWORDValue"] = new[] { "hDefKey=UInt32 sSubKeyName sValueName", "uValue=UInt32" },
			["StdRegProv.SetDWORDValue"] = new[] { "hDefKey=UInt32 sSubKeyName sValueName uValue=UInt32", "" },
			["StdRegProv.GetStringValue"] = new[] { "hDefKey=UInt32 sSubKeyName sValueName", "sValue" },
			["StdRegProv.SetStringValue"] = new[] { "hDefKey=UInt32 sSubKeyName sValueName sValue", "" },
			["StdRegProv.CreateKey"] = new[] { "hDefKey=UInt32 sSubKeyName", "" },
			["StdRegProv.CheckAccess"] = new[] { "hDefKey=UInt32 sSubKeyName uRequired=UInt32", "bGranted=Boolean" },
			["StdRegProv.EnumValues"] = new[] { "hDefKey=UInt32 sSubKeyName", "sNames=String[] Types=Int32[]" },
			["ActiveSessions.CreateSession"] = new[] { "TPUID=UInt32 AuthKey=UInt32", "" },
		};
		static readonly string[] hives = { "HKCR", "HKCU", "HKLM", "HKU", "", "HKCC" };

		readonly ManagementScope scope;
		readonly string name;

		public ManagementClass(ManagementPath path) : this(new ManagementScope(path), path, null) { }

		public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
		{
			this.scope = scope;
			name = path.ClassName;
			Options = options ?? new ObjectGetOptions();
		}

		public ObjectGetOptions Options { get; set; }

		public ManagementObjectCollection GetInstances() => GetInstances((EnumerationOptions)null);

		public ManagementObjectCollection GetInstances(EnumerationOptions options)
		{
			Machine m = scope.Bind();
			lock (m)
				scope.Class(m, name, ManagementStatus.NotFound);
			return new ManagementObjectCollection(() => scope.Instances(m, name, ManagementStatus.NotFound));
		}

		/// <summary>Delivers the instances on a worker thread, as WMI's sink does.</summary>
		public void GetInstances(ManagementOperationObserver watcher, EnumerationOptions options)
		{
			ManagementObjectCollection objects = GetInstances(options);
			ThreadPool.QueueUserWorkItem(_ => watcher.Deliver(objects));
		}

		public ManagementBaseObject GetMethodParameters(string methodName)
		{
			Machine m = scope.Bind();
			lock (m)
				scope.Class(m, name, ManagementStatus.NotFound);
			return new ManagementBaseObject(Signature(methodName)[0]);
		}

		string[] Signature(string method) => methods.TryGetValue(name + "." + method, out string[] s) ? s : throw new ManagementException(ManagementStatus.InvalidMethod);

		public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
		{
			Machine m = scope.Bind();
			ManagementBaseObject outParams = new ManagementBaseObject("ReturnValue=UInt32 " + Signature(methodName)[1]);
			lock (m)
			{
				XElement cls = scope.Class(m, name, ManagementStatus.NotFound);
				if (name.Equals("ActiveSessions", StringComparison.OrdinalIgnoreCase))
				{
					string id = ManagementBaseObject.Text(inParameters["TPUID"]);
					if (cls.Elements("Instance").Any(e => Machine.Is(e, "TPUID", id)))
						throw new ManagementException(ManagementStatus.AlreadyExists);
					cls.Add(new XElement("Instance", new XAttribute("TPUID", id), new XAttribute("AuthKey", ManagementBaseObject.Text(inParameters["AuthKey"])),
						new XAttribute("IsValid", true), new XAttribute("Connected", false), new XAttribute("Locked", false), new XAttribute("ThinClient", false)));
					outParams["ReturnValue"] = 0;
				}
				else
					outParams["ReturnValue"] = Registry(m, methodName, inParameters, outParams);
				m.Save();
			}
			return outParams;
		}

		/// <summary>StdRegProv: returns 0, or 2 (ERROR_FILE_NOT_FOUND) for a missing key or value.</summary>
		static uint Registry(Machine m, string method, ManagementBaseObject inParams, ManagementBaseObject outParams)
		{
			string key = hives[(uint)(inParams["hDefKey"] ?? 0x80000002u) - 0x80000000u] + @"\" + ((string)inParams["sSubKeyName"] ?? "").Trim('\\');
			List<XElement> under = m.Root.Elements("Registry").Where(e => Machine.Is(e, "Key", key) || ((string)e.Attribute("Key")).StartsWith(key + @"\", StringComparison.OrdinalIgnoreCase)).ToList();
			List<XElement> values = under.Where(e => Machine.Is(e, "Key", key) && e.Attribute("Name") != null).ToList();
			string valueName = method.EndsWith("Value") ? (string)inParams["sValueName"] : null;
			XElement value = values.FirstOrDefault(e => Machine.Is(e, "Name", valueName));
			string type = method.Contains("DWORD") ? "DWORD" : "SZ";
			if (method == "CreateKey")
			{
				if (under.Count == 0)
					m.Root.Add(new XElement("Registry", new XAttribute("Key", key)));
				return 0;
			}
			if (under.Count == 0)
				return 2;
			switch (method)
			{
				case "CheckAccess":
					outParams["bGranted"] = true;
					return 0;
				case "EnumValues":
					outParams["sNames"] = values.Count == 0 ? null : values.Select(e => (string)e.Attribute("Name")).ToArray();
					outParams["Types"] = values.Count == 0 ? null : values.Select(e => Machine.Is(e, "Type", "DWORD") ? 4 : 1).ToArray();
					return 0;
				case "GetDWORDValue":
				case "GetStringValue":
					if (value == null || !Machine.Is(value, "Type", type))
						return 2;
					outParams[type == "SZ" ? "sValue" : "uValue"] = (string)value.Attribute("Value");
					return 0;
				default:
					if (value == null)
						m.Root.Add(value = new XElement("Registry", new XAttribute("Key", key), new XAttribute("Name", valueName)));
					value.SetAttributeValue("Type", type);
					value.SetAttributeValue("Value", ManagementBaseObject.Text(inParams[type == "SZ" ? "sValue" : "uValue"]));
					return 0;
			}
		}
	}

	public static class ManagementDateTimeConverter
	{
		/// <summary>A CIM datetime "yyyyMMddHHmmss.ffffff+UUU" (UUU: minutes east of UTC) as local time.</summary>
		public static DateTime ToDateTime(string dmtfDate)
		{
			DateTime utc = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			return utc.AddMinutes(-int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture)).ToLocalTime();
		}
	}

	public class ObjectQuery
	{
		public ObjectQuery(string query) { QueryString = query; }
		public string QueryString { get; set; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		readonly ManagementScope scope;
		readonly ObjectQuery query;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope, query, null) { }

		/// <summary>
		/// The options argument is dropped here, while the real searcher keeps it in its Options
		/// property.
		/// </summary>
		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
		{
			this.scope = scope;
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			Machine m = scope.Bind();
			return new ManagementObjectCollection(() =>
			{
				Match q = Regex.Match(query.QueryString, @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				List<Match> conditions = (q.Groups[2].Success ? Regex.Split(q.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase) : new string[0])
					.Select(c => Regex.Match(c, @"^\s*(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)""|(\w+))\s*$")).ToList();
				if (!q.Success || conditions.Any(c => !c.Success))
					throw new ManagementException(ManagementStatus.InvalidQuery);
				return scope.Instances(m, q.Groups[1].Value, ManagementStatus.InvalidClass).Where(o => conditions.All(c =>
					o.values.TryGetValue(c.Groups[1].Value, out object v) && string.Equals(ManagementBaseObject.Text(v), c.Groups[2].Value + c.Groups[3].Value + c.Groups[4].Value, StringComparison.OrdinalIgnoreCase))).ToList();
			});
		}

		public void Dispose() { }
	}
}
