/*
 * Stand-in for the LAN instruments that the program finds, which can't be had here. It listens on
 * 127.0.0.1 at the library's port and plays the instruments given on its command line, each as
 * MAC,Model,SerialNumber,Hostname (two made-up ones by default). It answers DISCOVER with every
 * instrument's state, applies SET, IDENT and TEMPIDENT for the MAC they name, answers those with
 * the new state and prints each command it applied.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Agilent.Synthetic.DeviceDiscovery;

namespace InstrumentStandIn
{
	/// <summary>
	/// One played instrument and its state
	/// </summary>
	public class Instrument
	{
		public string MAC, Model, SerialNumber, Name, IPAddress, SubnetMask, DefaultGateway;
		public bool DHCP = false, IdentifyOn = false;
		/// <summary>
		/// The address it has while DHCP is on
		/// </summary>
		public string LeasedIP;
		public DateTime TempIdentifyEnd = DateTime.MinValue;

		public Instrument(string mac, string model, string serialNumber, string name, string ip)
		{
			MAC = mac;
			Model = model;
			SerialNumber = serialNumber;
			Name = name;
			LeasedIP = IPAddress = ip;
			SubnetMask = "255.0.0.0";
			DefaultGateway = "127.0.0.1";
		}

		public string State()
		{
			return "DEVICE\nMAC=" + MAC + "\nModel=" + Model + "\nSerialNumber=" + SerialNumber +
				"\nCurrentIP=" + (DHCP ? LeasedIP : IPAddress) + "\nCurrentHostname=" + Name + "\nName=" + Name +
				"\nDHCP=" + DHCP + "\nIPAddress=" + IPAddress + "\nSubnetMask=" + SubnetMask +
				"\nDefaultGateway=" + DefaultGateway + "\nIdentifyOn=" + IdentifyOn;
		}

		public void Apply(string verb, Hashtable values)
		{
			switch (verb)
			{
				case "SET":
					Name = (string)values["Name"];
					DHCP = bool.Parse((string)values["DHCP"]);
					IPAddress = (string)values["IPAddress"];
					SubnetMask = (string)values["SubnetMask"];
					DefaultGateway = (string)values["DefaultGateway"];
					break;
				case "IDENT":
					IdentifyOn = bool.Parse((string)values["IdentifyOn"]);
					break;
				case "TEMPIDENT":
					TempIdentifyEnd = DateTime.Now.AddMilliseconds(int.Parse((string)values["Time"]));
					break;
				default:
					throw new FormatException("unknown command " + verb);
			}
		}
	}

	/// <summary>
	/// Answers the program's requests for all played instruments
	/// </summary>
	public class StandIn
	{
		public Instrument[] Instruments;
		private UdpClient client;
		private Thread thread;

		public StandIn(Instrument[] instruments)
		{
			Instruments = instruments;
		}

		public void Start()
		{
			client = new UdpClient(new IPEndPoint(IPAddress.Loopback, DeviceMonitor.Port));
			thread = new Thread(new ThreadStart(Serve));
			thread.Start();
		}

		public void Stop()
		{
			client.Close();
			thread.Join();
		}

		private void Serve()
		{
			while (true)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				string[] lines;
				try
				{
					lines = Encoding.ASCII.GetString(client.Receive(ref from)).Split('\n');
				}
				catch (Exception)
				{
					return;		// closed by Stop
				}
				Hashtable values = new Hashtable();
				for (int i = 1; i < lines.Length; i++)
				{
					int equals = lines[i].IndexOf('=');
					if (equals > 0)
					{
						values[lines[i].Substring(0, equals)] = lines[i].Substring(equals + 1);
					}
				}
				foreach (Instrument instrument in Instruments)
				{
					try
					{
						if (lines[0] != "DISCOVER")
						{
							if (String.Compare(instrument.MAC, (string)values["MAC"], true) != 0)
							{
								continue;
							}
							instrument.Apply(lines[0], values);
							Console.WriteLine(instrument.MAC + ": " + String.Join(" ", lines));
						}
						byte[] answer = Encoding.ASCII.GetBytes(instrument.State());
						client.Send(answer, answer.Length, from);
					}
					catch (Exception e)
					{
						Console.WriteLine(instrument.MAC + ": " + lines[0] + " not applied: " + e.Message);
					}
				}
			}
		}

		public static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				args = new string[] { "00-30-D3-00-00-01,SIM1000A,SN000101,instrument1", "00-30-D3-00-00-02,SIM2000B,SN000202,instrument2" };
			}
			Instrument[] instruments = new Instrument[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				string[] fields = args[i].Split(',');
				instruments[i] = new Instrument(fields[0], fields[1], fields[2], fields[3], "127.0.0." + (i + 2));
				Console.WriteLine("Playing " + fields[1] + " " + fields[0] + " at 127.0.0." + (i + 2));
			}
			new StandIn(instruments).Start();
		}
	}
}
