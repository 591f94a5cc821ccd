/*
 * Checks two rules of the device monitor: malformed UDP answers raise errors and change nothing,
 * and the list-changed event fires only when an answer differs. Each test gets its own monitor,
 * started in the constructor with 100 and stopped in Dispose. The tests count errors and change
 * events through the monitor's events. The error handler locks the list before adding to it.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Agilent.Synthetic.DeviceDiscovery;
using InstrumentStandIn;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The rules of the monitor that the list rests on
	/// </summary>
	public class DeviceMonitorTests : IDisposable
	{
		private DeviceMonitor monitor = new DeviceMonitor();
		private ArrayList errors = new ArrayList();
		private int changes = 0;

		public DeviceMonitorTests()
		{
			monitor.OnError += (sender, e) => { lock (errors) errors.Add(e); };
			monitor.DeviceListChanged += (sender, e) => changes++;
			Assert.True(monitor.StartMonitor(100));
		}

		public void Dispose()
		{
			monitor.StopMonitor();
		}

		[Fact]
		public void MalformedAnswersRaiseErrorsAndAddNothing()
		{
			// Binding to loopback on the monitor's port lets the test act as an instrument and
			// receive the DISCOVER request that Update sends.
			using (UdpClient instrument = new UdpClient(new IPEndPoint(IPAddress.Loopback, DeviceMonitor.Port)))
			{
				monitor.Update(2000);
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				Assert.Equal("DISCOVER", Encoding.ASCII.GetString(instrument.Receive(ref from)));
				string whole = new Instrument("00-30-D3-00-00-05", "SIM1000A", "SN1", "x", "127.0.0.5").State();
				// There are four broken answers: plain text, a key with no '=', an answer without
				// its serial number, and an IP that cannot be parsed. Each must give exactly one
				// error, which is why the wait is for four.
				foreach (string answer in new[] { "HELLO", whole.Replace("\nModel=", "\nModel"),
					whole.Replace("\nSerialNumber=SN1", ""), whole.Replace("CurrentIP=127.0.0.5", "CurrentIP=nowhere") })
				{
					byte[] data = Encoding.ASCII.GetBytes(answer);
					instrument.Send(data, data.Length, from);
				}
				Assert.True(WaitFor(() => errors.Count == 4));
			}
			foreach (ErrorEventArgs error in errors)
			{
				Assert.Equal("Error", error.Level.ToString());
				Assert.StartsWith("Malformed answer", error.Message);
			}
			Assert.Empty(monitor.Devices);
			Assert.Equal(0, changes);
		}

		[Fact]
		public void ListChangesOnlyWhenAnAnswerDiffers()
		{
			StandIn standIn = StartInstruments();
			try
			{
				monitor.Update(2000);
				Assert.True(WaitFor(() => monitor.Devices.Count == 2 && changes == 2));
				monitor.Update(2000);
				// This is only a 500 ms pause, so that a late change event would arrive before the
				// count is checked.
				WaitFor(() => false, 500);
				Assert.Equal(2, changes);
				// Turning on the identify flag changes that instrument's answer, so the next
				// Update must count exactly one more change.
				standIn.Instruments[1].IdentifyOn = true;
				monitor.Update(2000);
				Assert.True(WaitFor(() => changes == 3));
			}
			finally
			{
				standIn.Stop();
			}
		}
	}
}
