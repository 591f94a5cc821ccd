/*
 * Shared helpers for the tests. They reach private fields and methods of the window and controls
 * by reflection, wait on conditions while pumping window messages, and start two loopback
 * instruments. The window helpers read the private lvDevices list, so Open expects the instruments
 * to be running already.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscoveryGUI;
using InstrumentStandIn;
using Xunit;

// The tests share the instruments' port and the display
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceDiscovery.Tests
{
	static class Helpers
	{
		public static T Field<T>(object owner, string name)
		{
			// Only non-public instance fields found from the runtime type are searched. A wrong
			// name makes GetField return null, and the call then fails with a
			// NullReferenceException.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static void Call(object owner, string name, params object[] args)
		{
			owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}

		/// <summary>Pumps the window's messages until the condition holds</summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			// The condition is checked before any pumping, so a condition that already holds
			// returns at once.
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				// DoEvents runs the window's timers and queued invokes on this thread while the
				// test waits.
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// A timeout returns false instead of throwing, so callers decide whether to assert or
			// simply pause.
			return true;
		}

		/// <summary>The stand-in's two default instruments</summary>
		public static StandIn StartInstruments()
		{
			StandIn standIn = new StandIn(new[] {
				new Instrument("00-30-D3-00-00-01", "SIM1000A", "SN000101", "instrument1", "127.0.0.2"),
				new Instrument("00-30-D3-00-00-02", "SIM2000B", "SN000202", "instrument2", "127.0.0.3") });
			standIn.Start();
			return standIn;
		}

		/// <summary>The program's window, shown, once it lists both instruments</summary>
		public static MainDlg Open()
		{
			MainDlg dlg = new MainDlg();
			dlg.Show();
			Assert.True(WaitFor(() => Rows(dlg).Items.Count == 2));
			return dlg;
		}

		public static ListView Rows(MainDlg dlg)
		{
			return Field<ListView>(dlg, "lvDevices");
		}

		public static string Cell(MainDlg dlg, int row, int column)
		{
			return Rows(dlg).Items[row].SubItems[column].Text;
		}

		public static DeviceSettings Selected(MainDlg dlg)
		{
			// This throws if no row is selected.
			return (DeviceSettings)Rows(dlg).SelectedItems[0].Tag;
		}

		public static Button Button(MainDlg dlg, string name)
		{
			return Field<Button>(dlg, name);
		}
	}
}
