/*
 * Drives ExampleForm's toolbar through its protected mouse handlers and checks which button gets
 * hovered or clicked. Each test gets a new form, shown and pumped once before any button rectangle
 * is read, and disposes it afterwards. The toolbar is the one the form builds: Open, a separator,
 * and a disabled Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.SyntheticGUI.CustomControls;
using CustomToolbarExample;
using Xunit;
using static DeviceDiscovery.Tests.Helpers;

namespace DeviceDiscovery.Tests
{
	/// <summary>
	/// The toolbar of the example: buttons 0 and 2, a separator between them, button 2 disabled
	/// </summary>
	public class CustomToolbarTests : IDisposable
	{
		private ExampleForm form = new ExampleForm();
		private CustomToolbar toolbar;

		public CustomToolbarTests()
		{
			form.Show();
			Application.DoEvents();
			toolbar = Field<CustomToolbar>(form, "toolbar");
		}

		public void Dispose()
		{
			form.Dispose();
		}

		/// <summary>
		/// Sends one event to the named handler at the centre of the button's rectangle, with one
		/// click and no wheel delta; e.g. X 0 and width 24 give x 12.
		/// </summary>
		private void Mouse(string handler, MouseButtons button, int index)
		{
			Rectangle bounds = toolbar.Buttons[index].Rectangle;
			Call(toolbar, handler, new MouseEventArgs(button, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
		}

		[Fact]
		public void PressAndReleaseOverAnEnabledButtonClicksIt()
		{
			ToolBarButton clicked = null;
			toolbar.ButtonClick += (sender, e) => clicked = e.Button;
			Mouse("OnMouseDown", MouseButtons.Left, 0);
			Assert.Null(clicked);
			// as Mono delivers a release: the button that went up, then a move with none held
			Mouse("OnMouseUp", MouseButtons.Left, 0);
			Mouse("OnMouseMove", MouseButtons.None, 0);
			Assert.Same(toolbar.Buttons[0], clicked);
		}

		[Fact]
		public void DisabledButtonIsNeverHoveredNorClicked()
		{
			bool clicked = false;
			toolbar.ButtonClick += (sender, e) => clicked = true;
			Mouse("OnMouseMove", MouseButtons.None, 0);
			Assert.Equal(0, Field<int>(toolbar, "hoverIndex"));
			Mouse("OnMouseMove", MouseButtons.None, 2);
			// Index 2 is the disabled Save button, so moving over it leaves no hovered index (-1)
			// rather than 2.
			Assert.Equal(-1, Field<int>(toolbar, "hoverIndex"));
			Mouse("OnMouseDown", MouseButtons.Left, 2);
			Mouse("OnMouseUp", MouseButtons.Left, 2);
			Mouse("OnMouseMove", MouseButtons.None, 2);
			Assert.False(clicked);
		}
	}
}
