/*
 * Checks MainDlg's instrument list end to end against a StandIn playing two instruments over UDP.
 * Each test opens the window, acts through its buttons, its handlers or a selected device's
 * properties, and then polls until the instrument's state or the list cells show the result.
 * Because answers arrive on the monitor's receiver thread, the checks after a request use WaitFor
 * rather than asserting at once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscoveryGUI;
using InstrumentStandIn;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The window's jobs on the instrument list, against the instrument stand-in
	/// </summary>
	public class DeviceListTests : IDisposable
	{
		/// <summary>
		/// Built anew for each test instance; Dispose stops it, so the instruments' port is free
		/// for the next test's bind.
		/// </summary>
		private StandIn standIn = StartInstruments();
		private MainDlg dlg;

		public void Dispose()
		{
			// dlg stays null when Open throws.
			if (dlg != null) dlg.Dispose();
			standIn.Stop();
		}

		[Fact]
		public void StartListsBothInstruments()
		{
			dlg = Open();
			// Columns are name, IP, MAC, model, serial and identify state. The IP comes from
			// instrument i being played at 127.0.0.(i+2).
			Assert.Equal(new[] { "instrument1", "127.0.0.2", "00-30-D3-00-00-01", "SIM1000A", "SN000101", "" }, RowTexts(0));
			Assert.Equal(new[] { "instrument2", "127.0.0.3", "00-30-D3-00-00-02", "SIM2000B", "SN000202", "" }, RowTexts(1));
			Assert.Equal("Refreshed List", Field<StatusBarPanel>(dlg, "sbpErrors").Text);
			Assert.Equal("instrument1", ((DeviceSettings)Field<PropertyGrid>(dlg, "pgLANSettings").SelectedObject).Name);
		}

		[Fact]
		public void ColumnClickSortsAndASecondClickReverses()
		{
			// Set before Open, so the first answer already carries it. Rows start in answer order
			// with zeta first, and an ascending sort on column 0 puts instrument2 ahead of it.
			standIn.Instruments[0].Name = "zeta";
			dlg = Open();
			Assert.Equal("zeta", Cell(dlg, 0, 0));
			Call(dlg, "lvDevices_ColumnClick", null, new ColumnClickEventArgs(0));
			Assert.Equal("instrument2", Cell(dlg, 0, 0));
			Call(dlg, "lvDevices_ColumnClick", null, new ColumnClickEventArgs(0));
			Assert.Equal("zeta", Cell(dlg, 0, 0));
		}

		[Fact]
		public void IPColumnPutsFoundInstrumentsFirstAndTheOthersInMACOrder()
		{
			dlg = Open();
			Button(dlg, "btnAddDeviceManually").PerformClick();
			Button(dlg, "btnAddDeviceManually").PerformClick();
			ManualSettings[] manual = Field<DeviceMonitor>(dlg, "monitor").Devices.OfType<ManualSettings>().ToArray();
			// Given MACs in the reverse of their adding order, so the row order shows that MAC
			// order decides.
			manual[0].MAC = "00-30-D3-00-00-09";
			manual[1].MAC = "00-30-D3-00-00-08";
			// Column 1 is the IP, which the manual rows show as Unknown.
			Call(dlg, "lvDevices_ColumnClick", null, new ColumnClickEventArgs(1));
			Assert.Equal(new[] { "00-30-D3-00-00-01", "00-30-D3-00-00-02", "00-30-D3-00-00-08", "00-30-D3-00-00-09" },
				Rows(dlg).Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text));
		}

		[Fact]
		public void ContinuousRefreshTurnsOnAndOff()
		{
			dlg = Open();
			Button button = Button(dlg, "btnContinuousUpdate");
			System.Windows.Forms.Timer timer = Field<System.Windows.Forms.Timer>(dlg, "tmrRefreshHoldoff");
			button.PerformClick();
			Assert.Equal("Stop &Continuous Refresh", button.Text);
			Assert.Equal("Continuous Refresh", Field<StatusBarPanel>(dlg, "sbpMain").Text);
			Assert.True(timer.Enabled);
			button.PerformClick();
			Assert.Equal("&Continuous Refresh", button.Text);
			Assert.Equal("Manual Refresh", Field<StatusBarPanel>(dlg, "sbpMain").Text);
			Assert.False(timer.Enabled);
		}

		[Fact]
		public void SentSettingsReachTheInstrumentAndShowAfterTheRefresh()
		{
			dlg = Open();
			DeviceSettings device = Selected(dlg);
			device.Name = "bench1";
			device.IPAddress = "127.0.0.9";
			// typed and not sent: the instrument's answers leave it
			Button(dlg, "btnUpdate").PerformClick();
			// A condition that is never true waits out the 500 ms, giving the refresh's answers
			// time to arrive. The typed address must survive them while edited is set.
			WaitFor(() => false, 500);
			Assert.Equal("127.0.0.9", device.IPAddress);

			// Sending clears edited, so later answers overwrite the LAN settings again, as the
			// rename below shows.
			Button(dlg, "btnSendSettings").PerformClick();
			Assert.True(WaitFor(() => standIn.Instruments[0].IPAddress == "127.0.0.9" && standIn.Instruments[0].Name == "bench1"));
			// The StandIn answers the SET with its new state. With DHCP off, it reports IPAddress
			// as the current IP, so no further discovery is needed.
			Assert.True(WaitFor(() => Cell(dlg, 0, 0) == "bench1" && Cell(dlg, 0, 1) == "127.0.0.9"));

			// once sent, what the instrument reports shows again
			standIn.Instruments[0].Name = "renamed";
			Button(dlg, "btnUpdate").PerformClick();
			Assert.True(WaitFor(() => Cell(dlg, 0, 0) == "renamed"));
		}

		[Fact]
		public void ListChangeFromTheMonitorsThreadReachesTheListOnTheWindowsThread()
		{
			dlg = Open();
			// with no selection, the list update selects the first row
			Rows(dlg).SelectedItems.Clear();
			int windowThread = Thread.CurrentThread.ManagedThreadId, updateThread = 0;
			Rows(dlg).SelectedIndexChanged += delegate { updateThread = Thread.CurrentThread.ManagedThreadId; };
			standIn.Instruments[1].Name = "renamed";
			Button(dlg, "btnUpdate").PerformClick();
			Assert.True(WaitFor(() => updateThread != 0 && Cell(dlg, 1, 0) == "renamed"));
			// The change is raised on the receiver thread, so an equal id shows the window moved
			// the list update onto its own thread.
			Assert.Equal(windowThread, updateThread);
		}

		[Fact]
		public void ToggleIdentTurnsTheLEDOnAndOff()
		{
			dlg = Open();
			Button toggle = Button(dlg, "btnToggleIdent");
			toggle.PerformClick();
			Assert.True(WaitFor(() => standIn.Instruments[0].IdentifyOn));
			Assert.Equal("On", Cell(dlg, 0, 5));
			Assert.Equal("Turn Off Ident LED", toggle.Text);
			// its answer is in before the LED goes off again
			WaitFor(() => false, 300);
			toggle.PerformClick();
			Assert.True(WaitFor(() => !standIn.Instruments[0].IdentifyOn));
			Assert.Equal("", Cell(dlg, 0, 5));
			Assert.Equal("Turn On Ident LED", toggle.Text);
		}

		[Fact]
		public void FiveSecondIdentifyShowsAndEndsByItself()
		{
			dlg = Open();
			Button(dlg, "btnTempIdent").PerformClick();
			// A TempIdentifyEnd in the future shows the TEMPIDENT reached instrument 1.
			Assert.True(WaitFor(() => standIn.Instruments[0].TempIdentifyEnd > DateTime.Now));
			Assert.Equal("5 sec", Cell(dlg, 0, 5));
			Assert.False(Button(dlg, "btnTempIdent").Enabled || Button(dlg, "btnToggleIdent").Enabled);
			// Allows for the 5 seconds plus the receiver's wake-up. CheckTimes reports the end
			// once TempIdentifyActive turns false.
			Assert.True(WaitFor(() => Cell(dlg, 0, 5) == "", 7000));
			Assert.True(Button(dlg, "btnTempIdent").Enabled && Button(dlg, "btnToggleIdent").Enabled);
		}

		[Fact]
		public void ManualDeviceIsAddedSentSettingsAndRemoved()
		{
			dlg = Open();
			Button(dlg, "btnAddDeviceManually").PerformClick();
			Assert.Equal(3, Rows(dlg).Items.Count);
			ListViewItem row = Rows(dlg).Items[0];
			Assert.Equal("Unknown", row.SubItems[0].Text);
			Assert.Equal("Unknown", row.SubItems[1].Text);

			row.Selected = true;
			ManualSettings manual = (ManualSettings)Selected(dlg);
			// Instrument 2's MAC, so the SET reaches it. The manual row stays separate from the
			// found one, because answers only match ReceivedSettings.
			manual.MAC = "00-30-D3-00-00-02";
			manual.IPAddress = "127.0.0.7";
			Button(dlg, "btnSendSettings").PerformClick();
			Assert.True(WaitFor(() => standIn.Instruments[1].IPAddress == "127.0.0.7"));
			// the refresh after the send is done before the row is picked again
			WaitFor(() => false, 1500);

			// Tag holds the row's device, so only the manual row ends up selected.
			foreach (ListViewItem item in Rows(dlg).Items) item.Selected = item.Tag == manual;
			Call(dlg, "lvDevices_KeyDown", null, new KeyEventArgs(Keys.Delete));
			Assert.Equal(2, Rows(dlg).Items.Count);
			Assert.All(Rows(dlg).Items.Cast<ListViewItem>(), item => Assert.IsType<ReceivedSettings>(item.Tag));
		}

		[Fact]
		public void InstrumentThatStopsAnsweringIsDropped()
		{
			dlg = Open();
			// Serve reads Instruments for every request, so instrument2 stops answering. It is
			// dropped once the discovery's timeout passes without its answer.
			standIn.Instruments = new[] { standIn.Instruments[0] };
			Button(dlg, "btnUpdate").PerformClick();
			Assert.True(WaitFor(() => Rows(dlg).Items.Count == 1));
			Assert.Equal("instrument1", Cell(dlg, 0, 0));
		}

		[Fact]
		public void ResizingSpreadsTheLowerButtonsOverTheWidth()
		{
			dlg = Open();
			dlg.Width = 800;
			Application.DoEvents();
			// Leaves two 4-pixel gaps; e.g. a 776-pixel panel gives 256 and lefts of 0, 260 and
			// 520.
			int width = (Field<Panel>(dlg, "panelButtons").Width - 8) / 3;
			Assert.True(width > 200);
			foreach (string name in new[] { "btnUpdate", "btnContinuousUpdate", "btnAddDeviceManually" })
			{
				Assert.Equal(width, Button(dlg, name).Width);
			}
			Assert.Equal(new[] { 0, width + 4, 2 * width + 8 },
				new[] { Button(dlg, "btnUpdate").Left, Button(dlg, "btnContinuousUpdate").Left, Button(dlg, "btnAddDeviceManually").Left });
		}

		/// <summary>
		/// The six column texts of one row of dlg.
		/// </summary>
		private string[] RowTexts(int row)
		{
			string[] texts = new string[6];
			for (int i = 0; i < 6; i++) texts[i] = Cell(dlg, row, i);
			return texts;
		}
	}
}
