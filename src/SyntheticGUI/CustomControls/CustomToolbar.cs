/*
 * Draws a ToolBar by hand and turns raw mouse input into button clicks. Hover and press state live
 * in two fields that the mouse handlers update. Each change to either one invalidates the control,
 * and the next OnPaint draws every button from that state through DrawButton. UpdateMouseDown
 * raises OnButtonClick when the left button is released over an enabled button. Only push buttons
 * with an image and separators are drawn; any other button style draws nothing.
 */
using System;
using System.Collections;//arraylist
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls {
	public class CustomToolbar : ToolBar {
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds an index into Buttons, or -1 when no enabled button is under the pointer, so a
		/// disabled button never shows hover.
		/// </summary>
		private int hoverIndex = -1; // currently hovering button
		private bool mouseDown = false; // is mouse currently pressed?

		public CustomToolbar() {
			InitializeComponent();
			SetStyle(ControlStyles.UserMouse, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			// stop the control from flickering
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint 
				| ControlStyles.DoubleBuffer, true);
		}
		#endregion

		protected void DrawButton( Graphics g, ToolBarButton tbb, int index ) {
			Rectangle bounds = tbb.Rectangle;
			// DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps the
			// highlight border inside the button's own rectangle.
			bounds.Width -= 1;
			bounds.Height -= 1;

			bool hover = (index == hoverIndex);
			bool enabled = this.Buttons[index].Enabled;

			switch (tbb.Style) {
				case ToolBarButtonStyle.PushButton: {
					if (tbb.ImageIndex == -1) break;//if no image

					// lift the image while the mouse hovers without pressing
					int o = (hover && !mouseDown) ? -1 : 0;
					Image listImage = base.ImageList.Images[tbb.ImageIndex];
					Bitmap img = new Bitmap(listImage);
					listImage.Dispose();
					img.MakeTransparent(img.GetPixel(0, 0));
					// Centres the image with a one-pixel offset, raised by one more while hovering
					// unpressed; for a 24 px wide button (bounds 23) and a 16 px image, x = Left +
					// 3 + 1 = Left + 4, or Left + 3 when lifted.
					int x = bounds.Left + (bounds.Width - img.Width) / 2 + o + 1;
					int y = bounds.Top + (bounds.Height - img.Height) / 2 + o + 1;

					// A disabled button gets only the greyed image and returns early, with no
					// background, border or overlay.
					if (!enabled) {
						Image disabled = CustomHelper.Disabled(img,
							base.ImageList, tbb.ImageIndex);
						g.DrawImageUnscaled(disabled, x, y, disabled.Width, disabled.Height);
						img.Dispose();
						return;
					}

					// Paints in order: shadow (only when unpressed), then the fill, then the
					// border, then the image last so it sits on top.
					if (hover) {
						if (!mouseDown) {
							Image shadow = CustomHelper.Shadow(img,
								base.ImageList, tbb.ImageIndex);
							g.DrawImageUnscaled(shadow, x + 2, y + 2, img.Width, img.Height);
						}
						if (mouseDown) {
							g.FillRectangle(CustomBrushes.ToolBarHardSelected(bounds), bounds);
						} else {
							g.FillRectangle(CustomBrushes.ToolBarSelected(bounds), bounds);
						}
						using (Pen p = new Pen(CustomColors.ToolBarHighlight)) {
							g.DrawRectangle(p, bounds);
						}
						g.DrawImageUnscaled(img, x, y, img.Width, img.Height);
					} else {
						// An idle button draws its image first and then a Control-coloured fill
						// with OverlayAlpha over it, which fades the image.
						g.DrawImageUnscaled(img, x, y, img.Width, img.Height);
						using (Brush b = new SolidBrush
							(Color.FromArgb(CustomColors.OverlayAlpha, SystemColors.Control))) {
							g.FillRectangle(b, bounds);
						}
					}
					img.Dispose();

				} break;
				case ToolBarButtonStyle.Separator: {

					// A separator is a single vertical line at the horizontal centre of its slot.
					int x = (bounds.Left + bounds.Right) / 2;
					using (Pen p = new Pen(CustomColors.ToolBarSeperator)) {
						g.DrawLine(p, x, bounds.Top + 1, x, bounds.Bottom);
					}

				} break;
			}
		}

		protected override void OnPaint( PaintEventArgs e ) {
			int i = 0;
			// The running index matches positions in Buttons, which is what hoverIndex and
			// DrawButton compare.
			foreach (ToolBarButton tbb in this.Buttons) {
				DrawButton (e.Graphics, tbb, i++);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs pevent) {
			base.OnPaintBackground (pevent);

		}

		protected override void OnMouseMove( MouseEventArgs e) {
			Point pt = new Point(e.X, e.Y);
			int index = GetButtonUnderPoint(pt);
			if (index != -1 && !this.Buttons[index].Enabled) index = -1;

			if (hoverIndex != index) {
				hoverIndex = index;
				this.Invalidate();
			}

			UpdateMouseDown(e);

			base.OnMouseMove (e);
		}

		protected override void OnMouseLeave( EventArgs e ) {
			if (hoverIndex != -1) {
				hoverIndex = -1;
				this.Invalidate();
			}
			// Passing MouseButtons.None clears the pressed state, so leaving the control while the
			// button is held counts as a release at point (0,0).
			UpdateMouseDown(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));

			base.OnMouseLeave (e);
		}

		private int GetButtonUnderPoint( Point pt ) {
			int index = 0;
			foreach (ToolBarButton tbb in this.Buttons) {
				if (tbb.Rectangle.Contains(pt)) return index;
				index++;
			}
			return -1;
		}

		/// <summary>
		/// Sets mouseDown to whether the left button is down in e, and on a down-to-up change
		/// hit-tests the release point to decide whether a click fires.
		/// </summary>
		private void UpdateMouseDown(MouseEventArgs e) {
			bool oldMouseDown = mouseDown;

			if (mouseDown != (e.Button == MouseButtons.Left)) {
				mouseDown = !mouseDown;
				this.Invalidate();
			}

			if (oldMouseDown && !mouseDown) {
				// the mouse was released
				int index = GetButtonUnderPoint(new Point(e.X, e.Y));
				// A disabled button does not click, as it does not light.
				if (index != -1 && this.Buttons[index].Enabled) {
					OnButtonClick(new ToolBarButtonClickEventArgs( this.Buttons[index] ));
				}
			}
		}

		protected override void OnMouseUp( MouseEventArgs e ) {
			UpdateMouseDown (e);
			base.OnMouseUp (e);
		}

		protected override void OnMouseDown( MouseEventArgs e ) {
			UpdateMouseDown (e);
		}
	}
}
