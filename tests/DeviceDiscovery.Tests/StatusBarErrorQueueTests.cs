/*
 * Tests the status bar's message queue on a real shown form with one panel and the idle text
 * "idle". The tests cover a message giving way to the idle text, a second message waiting its
 * turn, a Fatal message staying, and the mapping of the library's level names.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Agilent.SyntheticGUI.CustomControls;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The message queue of the status bar, as the window places it
	/// </summary>
	public class StatusBarErrorQueueTests : IDisposable
	{
		private Form form = new Form();
		private CustomStatusBar bar = new CustomStatusBar();
		private StatusBarPanel panel = new StatusBarPanel();
		private StatusBarErrorQueue queue = new StatusBarErrorQueue();

		public StatusBarErrorQueueTests()
		{
			bar.Panels.Add(panel);
			bar.ShowPanels = true;
			form.Controls.Add(bar);
			queue.StatusBarPanel = panel;
			queue.IdleMessage = "idle";
			form.Show();
		}

		public void Dispose()
		{
			form.Dispose();
		}

		private object Icon()
		{
			// The bar's private icons list shows whether an icon is drawn. An empty list means
			// none.
			ArrayList icons = Field<ArrayList>(bar, "icons");
			return icons.Count > 0 ? icons[0] : null;
		}

		[Fact]
		public void MessageShowsWithItsIconThenGivesWayToTheIdleText()
		{
			queue.AddError(this, "Info", "Refreshed List");
			Assert.Equal("Refreshed List", panel.Text);
			Assert.NotNull(Icon());
			Assert.True(WaitFor(() => panel.Text == "idle", 4000));
			Assert.Null(Icon());
		}

		[Fact]
		public void MessageAddedWhileAnotherShowsWaitsForIt()
		{
			int windowThread = Thread.CurrentThread.ManagedThreadId, otherThread = 0;
			// This records any thread other than the window's that repaints the bar. It stays 0 if
			// the queued message is shown on the window's thread.
			bar.Invalidated += delegate { if (Thread.CurrentThread.ManagedThreadId != windowThread) otherThread = Thread.CurrentThread.ManagedThreadId; };
			queue.AddError(this, "Info", "first");
			queue.AddError(this, "Info", "second");
			Assert.Equal("first", panel.Text);
			Assert.True(WaitFor(() => panel.Text == "second", 2000));
			// the timer shows the next one on the window's thread
			Assert.Equal(0, otherThread);
		}

		[Fact]
		public void FatalMessageStaysUntilTheNextOne()
		{
			queue.AddError(this, "Fatal", "broken");
			// A 3.5 s pause. The fatal text must still be showing after it.
			WaitFor(() => false, 3500);
			Assert.Equal("broken", panel.Text);
			queue.AddError(this, "Info", "mended");
			Assert.Equal("mended", panel.Text);
		}

		[Fact]
		public void LevelTextsOfTheLibraryAreReadAndAnUnknownOneIsAnError()
		{
			foreach (Agilent.Synthetic.DeviceDiscovery.ErrorLevel level in Enum.GetValues(typeof(Agilent.Synthetic.DeviceDiscovery.ErrorLevel)))
			{
				Assert.Equal(level.ToString(), StatusBarErrorQueue.ErrorInfo.LevelFromString(level.ToString()).ToString());
			}
			Assert.Equal(StatusBarErrorQueue.ErrorLevel.Error, StatusBarErrorQueue.ErrorInfo.LevelFromString("Severe"));
		}
	}
}
