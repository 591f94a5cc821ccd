/*
 * Replaces VISAShell.xml beside the test binary with three commands whose programs write to a temp
 * file, and restores the shipped text in Dispose. The commands are checked through the device
 * context menu, the double click and the copy-address items.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscoveryGUI;
using InstrumentStandIn;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The shell commands and VISA addresses of a found instrument, with a command file whose
	/// programs write what they were given
	/// </summary>
	public class VISAShellTests : IDisposable
	{
		private string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VISAShell.xml");
		private string shipped;
		private string output = Path.GetTempFileName();
		private StandIn standIn = StartInstruments();
		private MainDlg dlg;

		public VISAShellTests()
		{
			shipped = File.ReadAllText(file);
			// In this format string, {0} takes the word, and {{IP}} and {{Model}} come out as the
			// literal placeholders {IP} and {Model}. &quot; and &gt; are XML escapes. For "note"
			// the shell runs: echo note {IP} {Model} > output.
			string write = "Program=\"/bin/sh\" Arguments=\"-c &quot;echo {0} {{IP}} {{Model}} &gt; " + output + "&quot;\"";
			// SIM1000A gets Note and the default Open. SIM2000B gets only Missing, whose program
			// does not exist.
			File.WriteAllText(file, "<VISAShell>" +
				"<VISAShellCommand Model=\"SIM1000A\" Action=\"Note\" " + string.Format(write, "note") + " />" +
				"<VISAShellCommand Model=\"SIM2000B\" Action=\"Missing\" Program=\"/nonexistent/program\" />" +
				"<VISAShellCommand Model=\"SIM1000A\" Action=\"Open\" " + string.Format(write, "open") + " Default=\"true\" />" +
				"</VISAShell>");
			// The file is written before Open so the window starts with it in place.
			dlg = Open();
		}

		public void Dispose()
		{
			dlg.Dispose();
			standIn.Stop();
			File.WriteAllText(file, shipped);
			File.Delete(output);
		}

		private MenuItem[] ContextMenu()
		{
			// Calling the popup handler directly fills the menu for the selected row without
			// showing it.
			Call(dlg, "mnuDeviceMenu_Popup", null, EventArgs.Empty);
			return Field<ContextMenu>(dlg, "mnuDeviceMenu").MenuItems.Cast<MenuItem>().ToArray();
		}

		private string Output()
		{
			return File.ReadAllText(output).Trim();
		}

		[Fact]
		public void ContextMenuListsTheModelsCommandsAndRunsThemWithTheIP()
		{
			MenuItem[] items = ContextMenu();
			Assert.Equal(new[] { "&5 Second Identify", "Turn &Identify LED On", "-", "Note", "Open", "-",
				"&Copy VISA Address to Clipboard (IP Address)", "&Copy VISA Address to Clipboard (Hostname)" },
				items.Select(item => item.Text));
			items[3].PerformClick();
			Assert.True(WaitFor(() => Output() == "note 127.0.0.2 SIM1000A"));
		}

		[Fact]
		public void CommandWhoseProgramCantStartIsPassedOver()
		{
			// Selecting the SIM2000B row puts Missing at index 3.
			Rows(dlg).Items[1].Selected = true;
			MenuItem missing = ContextMenu()[3];
			Assert.Equal("Missing", missing.Text);
			// The test passes as long as the click does not throw.
			missing.PerformClick();
		}

		[Fact]
		public void DoubleClickRunsTheDefaultCommand()
		{
			Call(dlg, "lvDevices_DoubleClick", null, EventArgs.Empty);
			Assert.True(WaitFor(() => Output() == "open 127.0.0.2 SIM1000A"));
		}

		[Fact]
		public void CopyVISAAddressPutsItOnTheClipboard()
		{
			MenuItem[] items = ContextMenu();
			items[6].PerformClick();
			Assert.Equal("TCPIP0::127.0.0.2::inst0::instr", Clipboard.GetDataObject().GetData(DataFormats.Text));
			items[7].PerformClick();
			Assert.Equal("TCPIP0::instrument1::inst0::instr", Clipboard.GetDataObject().GetData(DataFormats.Text));
		}
	}
}
