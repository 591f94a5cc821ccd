using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// Status bar that paints its own panels: a border, an optional icon at the left, and the text
	/// clipped with an ellipsis.
	/// </summary>
	public class CustomStatusBar : StatusBar
	{
		private System.ComponentModel.Container components = null;

		// each panel can display an icon. this ArrayList contains the
		// Bitmap of the current icon for each panel. set an object to
		// null to not draw an icon at all
		private ArrayList icons = new ArrayList();

		public CustomStatusBar()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// this calls is needed for the control to draw itself correctly
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Panels not in this bar are ignored. The icon is copied and the copy is owned here, so
		/// the caller keeps its own image and may dispose it.
		/// </summary>
		public void SetIcon( StatusBarPanel panel, Image icon )
		{
			if( this.Panels.Contains( panel ) ) {
				int panelIndex = this.Panels.IndexOf( panel );
				// Pad the list so that every panel index up to this one has a slot.
				while( panelIndex >= icons.Count )
					icons.Add( null );

				// Dispose the old copy before it is replaced, so each panel only ever holds one
				// bitmap.
				if( icons[panelIndex] != null )
					((Image)icons[panelIndex]).Dispose();

				if( icon != null ) {
					Bitmap b = new Bitmap( icon );
					// The top-left pixel is taken as the background colour and made transparent.
					b.MakeTransparent( b.GetPixel( 0, 0 ) );
					icons[panelIndex] = b;
				} else {
					icons[panelIndex] = null;
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// Returns the number of StatusBarPanels.
		/// </summary>
		public int PanelCount {
			get {
				int i = 0;
				// Counts by walking the collection, so the result always matches the panels drawn
				// in OnPaint.
				foreach (StatusBarPanel p in this.Panels) {
					i++;
				}
				return i;
			}
		}

		protected override void OnDrawItem(StatusBarDrawItemEventArgs sbdievent) {
			Graphics g = sbdievent.Graphics;
			Rectangle r = sbdievent.Bounds;
			// The panel is looked up by index, so the index must match the position in Panels.
			StatusBarPanel p = this.Panels[sbdievent.Index];

			// handle specified items
			using (StringFormat sf = new StringFormat())
			using (Pen borderPen = new Pen(CustomColors.SplitterBorder)) {
				// Owner-draw panels are drawn by the base class, with no border or icon from here.
				if (sbdievent.Panel.Style == StatusBarPanelStyle.OwnerDraw) {
					// abort if it's our special panel
					base.OnDrawItem(sbdievent);
					return;
				}
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisWord;
				sf.FormatFlags |= StringFormatFlags.NoWrap;

				switch (p.Alignment) {
					case HorizontalAlignment.Right:
						sf.Alignment = StringAlignment.Far;
						break;
					case HorizontalAlignment.Center:
						sf.Alignment = StringAlignment.Center;
						break;
					case HorizontalAlignment.Left:
					default:
						sf.Alignment = StringAlignment.Near;
						break;
				}

				// check the border of this panel
				if (sbdievent.Index == this.PanelCount - 1) {
					g.DrawRectangle(borderPen, r.Left, r.Top, r.Width, r.Height - 1);
				} else {
					g.DrawRectangle(borderPen, r.Left, r.Top, r.Width - 2, r.Height - 1);
				}

				// A panel without a slot, or with a null slot, has no icon and gets a 4-pixel text
				// margin on each side.
				if (icons.Count > sbdievent.Index && icons[sbdievent.Index] != null) {
					try {
						g.DrawImageUnscaled((Image)icons[sbdievent.Index], r.Left + 1, r.Top + 2);
					} catch (Exception) {
					}
					// Leave room for the icon at the left: the text starts 20 pixels in and loses
					// 22 pixels of width.
					r.X += 20;
					r.Width -= 22;
				} else {
					r.X += 4;
					r.Width -= 8;
				}
				g.DrawString(p.Text, this.Font, Brushes.Black, r, sf);
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			int x = 0;
			int i = 0;
			Graphics g = e.Graphics;

			// FindForm returns null while the bar has no parent form.
			bool maximized = (this.FindForm().WindowState == FormWindowState.Maximized);
			// The first Spring panel gets 16 extra pixels, so it reaches under the sizing grip.
			int expand = 16;

			// The panels are drawn on a cleared bar: Mono's status bar paints itself before OnPaint
			g.FillRectangle(SystemBrushes.Control, this.ClientRectangle);

			foreach (StatusBarPanel p in this.Panels) {
				int width = p.Width - 1;

				if (expand != 0 && p.AutoSize == StatusBarPanelAutoSize.Spring) {
					width += expand;
					expand = 0;
				}

				StatusBarDrawItemEventArgs e2 = new StatusBarDrawItemEventArgs(e.Graphics,
					this.Font,
					new Rectangle(x, 2, width, this.Height - 2),
					i,
					DrawItemState.Default,
					p);
				this.OnDrawItem(e2);
				// Panels sit side by side with a 1-pixel gap, e.g. widths 100 and 50 give x = 0,
				// 101, 152.
				x += width + 1;//for the border
				i++;
			}

			// the sizing grip is not drawn when maximixed
			if (!maximized) {
				// Draws the diagonal grip lines at offsets 11, 7 and 3, each as a white line
				// followed by two grey lines and one control-colour line.
				for (int j = 11; j > 0; j -= 4) {
					g.DrawLine(Pens.White,
						this.Width - 1, this.Height - 1 - j,
						this.Width - 1 - j, this.Height - 1);
					g.DrawLine(Pens.Gray,
						this.Width - 1, this.Height - 1 - j + 1,
						this.Width - 1 - j + 1, this.Height - 1);
					g.DrawLine(Pens.Gray,
						this.Width - 1, this.Height - 1 - j + 2,
						this.Width - 1 - j + 2, this.Height - 1);
					g.DrawLine(SystemPens.Control,
						this.Width - 1, this.Height - 1 - j + 3,
						this.Width - 1 - j + 3, this.Height - 1);
				}
				g.DrawLine(SystemPens.Control,
					this.Width - 1, this.Height - 1,
					this.Width - 1, this.Height);
			}

		}//OnPaint
	}
}
