/*
 * Checks the window's menus with no instruments running: the custom menu hooks, the About box and
 * File Exit. Menu hooks are read from a private static table of CustomMenuItem, keyed by form.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscoveryGUI;
using Agilent.SyntheticGUI.CustomControls;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The window's menus, started with no instrument to find
	/// </summary>
	public class WindowTests : IDisposable
	{
		private MainDlg dlg = new MainDlg();

		public WindowTests()
		{
			dlg.Show();
		}

		public void Dispose()
		{
			dlg.Dispose();
		}

		/// <summary>The forms whose menus are hooked, with their hooks</summary>
		private static Hashtable HookedWindows()
		{
			return (Hashtable)typeof(CustomMenuItem).GetField("HookedWindows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		[Fact]
		public void MenuBarPaintsAndHooksTheForm()
		{
			Exception thrown = null;
			// Exceptions raised while DoEvents paints the menu go to ThreadException, not to the
			// test, so they are caught here and asserted afterwards.
			ThreadExceptionEventHandler handler = (sender, e) => thrown = e.Exception;
			Application.ThreadException += handler;
			Hashtable hooked = HookedWindows();
			// The window appears in the table once its menu bar has been painted.
			bool painted = WaitFor(() => hooked.ContainsKey(dlg));
			Application.ThreadException -= handler;
			Assert.Null(thrown);
			Assert.True(painted);
		}

		[Fact]
		public void DisposingAMenuItemLeavesTheOtherFormsHooked()
		{
			using (Form other = new Form())
			{
				other.Menu = new MainMenu(new MenuItem[] { new CustomMenuItem() });
				other.Menu.MenuItems[0].Text = "Other";
				other.Show();
				Hashtable hooked = HookedWindows();
				Assert.True(WaitFor(() => hooked.ContainsKey(dlg) && hooked.ContainsKey(other)));
				// After disposing one of the window's items, the other form's hook handle must
				// still be nonzero.
				Field<MenuItem>(dlg, "mnuFile").Dispose();
				Assert.NotEqual(IntPtr.Zero, Field<IntPtr>(hooked[other], "mHookHandle"));
			}
		}

		[Fact]
		public void HelpAboutShowsBothVersions()
		{
			string shown = null;
			// PerformClick blocks while the About box is modal. A timer on the same thread
			// therefore finds the box, reads its title and every private string field, and closes
			// it so that the click returns.
			System.Windows.Forms.Timer reader = new System.Windows.Forms.Timer();
			reader.Interval = 200;
			reader.Tick += (sender, e) =>
			{
				Form about = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != dlg);
				if (about == null) return;
				reader.Stop();
				shown = about.Text + string.Concat(about.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
					.Select(field => field.GetValue(about) as string));
				about.Close();
			};
			reader.Start();
			Field<MenuItem>(dlg, "mnuHelpAbout").PerformClick();
			Assert.StartsWith("About", shown);
			Assert.Contains("GUI Version:\t\t" + typeof(MainDlg).Assembly.GetName().Version, shown);
			Assert.Contains("Device Finder Version:\t" + typeof(DeviceMonitor).Assembly.GetName().Version, shown);
		}

		[Fact]
		public void FileExitClosesTheWindowAndStopsTheMonitor()
		{
			DeviceMonitor monitor = Field<DeviceMonitor>(dlg, "monitor");
			Field<MenuItem>(dlg, "mnuFileExit").PerformClick();
			Assert.True(WaitFor(() => dlg.IsDisposed));
			// After Exit, the monitor's receiver thread field must be cleared.
			Assert.Null(Field<Thread>(monitor, "receiver"));
		}
	}
}
