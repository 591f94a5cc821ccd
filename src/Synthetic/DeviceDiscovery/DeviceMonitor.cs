using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Finds instruments on the LAN and keeps the list of found and manually added ones.
	/// Requests are plain text datagrams sent to the port of the instruments: a verb line
	/// (DISCOVER, SET, IDENT or TEMPIDENT), then key=value lines. Each instrument answers with
	/// its state, which a background receiver reads.
	/// </summary>
	public class DeviceMonitor : ErrorCreator
	{
		/// <summary>
		/// UDP port the instruments listen on
		/// </summary>
		public const int Port = 5044;

		/// <summary>
		/// Raised, on the receiver thread or the caller's, when what the device list shows changes
		/// </summary>
		public event EventHandler DeviceListChanged;

		private ArrayList devices = new ArrayList();
		private IPEndPoint target;
		private Socket socket = null;
		private Thread receiver = null;
		private volatile bool running = false;
		private int interval;
		// The last discovery request: instruments that have not answered it within its timeout
		// are dropped
		private DateTime requestTime;
		private int requestTimeout;
		private bool requestPending = false;

		/// <summary>
		/// Requests go to the appSettings key BroadcastAddress of the program's config, or to the
		/// LAN broadcast address
		/// </summary>
		public DeviceMonitor()
		{
			string address = ConfigurationSettings.AppSettings["BroadcastAddress"];
			target = new IPEndPoint((address == null) ? IPAddress.Broadcast : IPAddress.Parse(address), Port);
		}

		/// <summary>
		/// The found and the manual devices
		/// </summary>
		public ICollection Devices
		{
			get
			{
				lock (devices)
				{
					return devices.ToArray();
				}
			}
		}

		/// <summary>
		/// Opens the socket and starts the receiver, which wakes at least every interval ms
		/// </summary>
		/// <returns>false when monitoring could not start</returns>
		public bool StartMonitor(int interval)
		{
			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				socket.Bind(new IPEndPoint(IPAddress.Any, 0));
			}
			catch (SocketException e)
			{
				RaiseError(e.Message);
				return false;
			}
			this.interval = interval;
			running = true;
			receiver = new Thread(new ThreadStart(Receive));
			receiver.IsBackground = true;
			receiver.Start();
			return true;
		}

		/// <summary>
		/// Ends the receiver and closes the socket
		/// </summary>
		public void StopMonitor()
		{
			if (receiver != null)
			{
				running = false;
				receiver.Join();
				receiver = null;
				socket.Close();
			}
		}

		/// <summary>
		/// Sends a discovery request. Found instruments that do not answer it within timeout ms
		/// are dropped.
		/// </summary>
		public void Update(int timeout)
		{
			lock (devices)
			{
				requestTime = DateTime.Now;
				requestTimeout = timeout;
				requestPending = true;
			}
			Send("DISCOVER");
		}

		/// <summary>
		/// Adds a device whose MAC and settings the user types in
		/// </summary>
		public void AddManual()
		{
			ManualSettings manual = new ManualSettings();
			manual.monitor = this;
			lock (devices)
			{
				devices.Add(manual);
			}
			OnDeviceListChanged();
		}

		public void RemoveManual(ManualSettings manual)
		{
			lock (devices)
			{
				devices.Remove(manual);
			}
			OnDeviceListChanged();
		}

		internal void OnDeviceListChanged()
		{
			EventHandler handler = DeviceListChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		internal void Send(string message)
		{
			try
			{
				byte[] data = Encoding.ASCII.GetBytes(message);
				socket.SendTo(data, target);
			}
			catch (Exception e)
			{
				RaiseError("Could not send to " + target + ": " + e.Message);
			}
		}

		/// <summary>
		/// Receiver thread: reads answers and ends timeouts. Nothing is thrown from here.
		/// </summary>
		private void Receive()
		{
			byte[] buffer = new byte[4096];
			while (running)
			{
				try
				{
					bool changed = false;
					if (socket.Poll(interval * 1000, SelectMode.SelectRead))
					{
						EndPoint from = new IPEndPoint(IPAddress.Any, 0);
						int length = socket.ReceiveFrom(buffer, ref from);
						changed = HandleAnswer(Encoding.ASCII.GetString(buffer, 0, length), from);
					}
					if (CheckTimes() || changed)
					{
						OnDeviceListChanged();
					}
				}
				catch (Exception e)
				{
					RaiseError(e.Message);
				}
			}
		}

		/// <returns>whether the list changed</returns>
		private bool HandleAnswer(string answer, EndPoint from)
		{
			ReceivedSettings settings;
			try
			{
				settings = ReceivedSettings.FromAnswer(answer);
			}
			catch (FormatException e)
			{
				RaiseError("Malformed answer from " + from + ": " + e.Message);
				return false;
			}
			lock (devices)
			{
				foreach (DeviceSettings known in devices)
				{
					if (known is ReceivedSettings && known.MAC == settings.MAC)
					{
						return ((ReceivedSettings)known).Refresh(settings);
					}
				}
				settings.monitor = this;
				devices.Add(settings);
			}
			return true;
		}

		/// <summary>
		/// Drops the instruments that did not answer the last request in time, and ends the
		/// 5 second identifies whose time has passed
		/// </summary>
		/// <returns>whether the list changed</returns>
		private bool CheckTimes()
		{
			bool changed = false;
			lock (devices)
			{
				if (requestPending && DateTime.Now >= requestTime.AddMilliseconds(requestTimeout))
				{
					requestPending = false;
					for (int i = devices.Count - 1; i >= 0; i--)
					{
						ReceivedSettings found = devices[i] as ReceivedSettings;
						if (found != null && found.lastAnswer < requestTime)
						{
							devices.RemoveAt(i);
							changed = true;
						}
					}
				}
				foreach (DeviceSettings device in devices)
				{
					if (device.tempIdentifyShown && !device.TempIdentifyActive)
					{
						device.tempIdentifyShown = false;
						changed = true;
					}
				}
			}
			return changed;
		}
	}
}
