using System;
using System.Collections;
using System.ComponentModel;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// An instrument with its LAN settings, as the LAN Settings grid shows and edits them.
	/// Commands go to the monitor's address and name the MAC, so the instrument is reached
	/// whatever its IP.
	/// </summary>
	public class DeviceSettings
	{
		internal DeviceMonitor monitor;
		protected string mac = "";
		protected string model = "";
		protected string serialNumber = "";
		protected string name = "*";
		protected bool dhcp = false;
		protected string ipAddress = "";
		protected string subnetMask = "";
		protected string defaultGateway = "";
		protected bool identifyOn = false;
		/// <summary>
		/// Set when a LAN setting is typed in, cleared when the settings are sent. While set, the
		/// instrument's answers leave the LAN settings alone.
		/// </summary>
		protected bool edited = false;
		private DateTime tempIdentifyEnd = DateTime.MinValue;
		/// <summary>
		/// Whether the list was told of a running 5 second identify whose end it has not been told
		/// of yet
		/// </summary>
		internal bool tempIdentifyShown = false;

		[Category("LAN Settings"), Description("Hostname of the instrument, \"*\" when unknown")]
		public string Name
		{
			get { return name; }
			set { name = value; edited = true; }
		}

		[Category("Instrument"), Description("MAC address of the instrument")]
		public string MAC
		{
			get { return mac; }
		}

		[Category("Instrument"), Description("Model of the instrument")]
		public string Model
		{
			get { return model; }
		}

		[Category("Instrument"), Description("Serial number of the instrument")]
		public string SerialNumber
		{
			get { return serialNumber; }
		}

		[Category("LAN Settings"), Description("Whether the instrument gets its address from a DHCP server")]
		public bool DHCP
		{
			get { return dhcp; }
			set { dhcp = value; edited = true; }
		}

		[Category("LAN Settings"), Description("IP address used when DHCP is off")]
		public string IPAddress
		{
			get { return ipAddress; }
			set { ipAddress = value; edited = true; }
		}

		[Category("LAN Settings"), Description("Subnet mask used when DHCP is off")]
		public string SubnetMask
		{
			get { return subnetMask; }
			set { subnetMask = value; edited = true; }
		}

		[Category("LAN Settings"), Description("Default gateway used when DHCP is off")]
		public string DefaultGateway
		{
			get { return defaultGateway; }
			set { defaultGateway = value; edited = true; }
		}

		/// <summary>
		/// State of the identify LED; setting it turns the LED on or off
		/// </summary>
		[Browsable(false)]
		public bool IdentifyOn
		{
			get { return identifyOn; }
			set
			{
				identifyOn = value;
				monitor.Send("IDENT\nMAC=" + mac + "\nIdentifyOn=" + value);
				monitor.OnDeviceListChanged();
			}
		}

		/// <summary>
		/// True while a TempIdentify runs
		/// </summary>
		[Browsable(false)]
		public bool TempIdentifyActive
		{
			get { return DateTime.Now < tempIdentifyEnd; }
		}

		/// <summary>
		/// Lights the identify LED for the given time
		/// </summary>
		public void TempIdentify(int milliseconds)
		{
			tempIdentifyEnd = DateTime.Now.AddMilliseconds(milliseconds);
			tempIdentifyShown = true;
			monitor.Send("TEMPIDENT\nMAC=" + mac + "\nTime=" + milliseconds);
			monitor.OnDeviceListChanged();
		}

		/// <summary>
		/// Sends the LAN settings to the instrument
		/// </summary>
		public void SendSettings()
		{
			edited = false;
			monitor.Send("SET\nMAC=" + mac + "\nName=" + name + "\nDHCP=" + dhcp + "\nIPAddress=" + ipAddress +
				"\nSubnetMask=" + subnetMask + "\nDefaultGateway=" + defaultGateway);
		}
	}

	/// <summary>
	/// An instrument that answered discovery
	/// </summary>
	public class ReceivedSettings : DeviceSettings
	{
		private System.Net.IPAddress currentIP;
		private string currentHostname;
		internal DateTime lastAnswer = DateTime.Now;

		[Category("Instrument"), Description("IP address the instrument reported")]
		public System.Net.IPAddress CurrentIP
		{
			get { return currentIP; }
		}

		[Category("Instrument"), Description("Hostname the instrument reported")]
		public string CurrentHostname
		{
			get { return currentHostname; }
		}

		/// <summary>
		/// Reads an instrument's answer: a line "DEVICE", then key=value lines
		/// </summary>
		/// <exception cref="FormatException">The answer is malformed</exception>
		internal static ReceivedSettings FromAnswer(string answer)
		{
			string[] lines = answer.Split('\n');
			if (lines[0] != "DEVICE")
			{
				throw new FormatException("not an instrument's answer");
			}
			Hashtable values = new Hashtable();
			for (int i = 1; i < lines.Length; i++)
			{
				int equals = lines[i].IndexOf('=');
				if (equals < 0)
				{
					throw new FormatException("no value in \"" + lines[i] + "\"");
				}
				values[lines[i].Substring(0, equals)] = lines[i].Substring(equals + 1);
			}

			ReceivedSettings settings = new ReceivedSettings();
			settings.mac = Value(values, "MAC");
			settings.model = Value(values, "Model");
			settings.serialNumber = Value(values, "SerialNumber");
			settings.currentIP = System.Net.IPAddress.Parse(Value(values, "CurrentIP"));
			settings.currentHostname = Value(values, "CurrentHostname");
			settings.name = Value(values, "Name");
			settings.dhcp = bool.Parse(Value(values, "DHCP"));
			settings.ipAddress = Value(values, "IPAddress");
			settings.subnetMask = Value(values, "SubnetMask");
			settings.defaultGateway = Value(values, "DefaultGateway");
			settings.identifyOn = bool.Parse(Value(values, "IdentifyOn"));
			return settings;
		}

		private static string Value(Hashtable values, string key)
		{
			if (!values.ContainsKey(key))
			{
				throw new FormatException("no " + key);
			}
			return (string)values[key];
		}

		/// <summary>
		/// Takes what the instrument reported in a new answer. LAN settings typed in and not sent
		/// stay.
		/// </summary>
		/// <returns>whether anything changed</returns>
		internal bool Refresh(ReceivedSettings answer)
		{
			string before = State();
			lastAnswer = DateTime.Now;
			model = answer.model;
			serialNumber = answer.serialNumber;
			currentIP = answer.currentIP;
			currentHostname = answer.currentHostname;
			identifyOn = answer.identifyOn;
			if (!edited)
			{
				name = answer.name;
				dhcp = answer.dhcp;
				ipAddress = answer.ipAddress;
				subnetMask = answer.subnetMask;
				defaultGateway = answer.defaultGateway;
			}
			return State() != before;
		}

		private string State()
		{
			return String.Join("\n", new string[] { model, serialNumber, currentIP.ToString(), currentHostname,
				identifyOn.ToString(), name, dhcp.ToString(), ipAddress, subnetMask, defaultGateway });
		}
	}

	/// <summary>
	/// An instrument added by hand, whose MAC and LAN settings are typed in
	/// </summary>
	public class ManualSettings : DeviceSettings
	{
		[Category("Instrument"), Description("MAC address of the instrument")]
		public new string MAC
		{
			get { return mac; }
			set { mac = value; }
		}
	}
}
