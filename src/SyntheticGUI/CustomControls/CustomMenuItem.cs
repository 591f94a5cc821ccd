/*
 * Gives classic WinForms menus a flat, custom-painted look. Static palette classes hold shared
 * colours, pens, brushes and pixel sizes. CustomHelper makes recoloured copies of menu icons and
 * keeps them in bounded caches. CustomMenuItem turns on owner drawing, sizes and paints top-level
 * items, separators and popup items, and takes its icons from one static ImageList. The first time
 * an item of a form's MainMenu is painted, it installs a per-thread message hook for that form.
 * The hook replaces the window procedure of each new menu window so that the popup frame is drawn
 * in the same style, and disposing an item removes the hook again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls
{
    /// <summary>
    /// Shared, writable static palette; MenuIconArea copies ToolBarBackground when the type
    /// initializes, so later changes to ToolBarBackground do not reach it.
    /// </summary>
    public class CustomColors
    {
        public static Color SplitterBorder           = Color.Gray;
        public static Color SplitterInside           = Color.FromArgb(246, 245, 244);
        public static Color CustomButtonHoverSelected= Color.FromArgb(133, 146, 181);
        public static Color CustomButtonHover        = Color.FromArgb(182, 189, 210);
        public static Color CustomButton             = Color.FromArgb(213, 209, 201);
        public static Color CustomButtonSelected     = Color.FromArgb(212, 213, 216);
        public static Color TabBackground            = Color.FromArgb(247, 243, 233);
        public static Color ToolBarSeperator         = Color.FromArgb(166, 166, 166);
        public static Color ToolBarBackground        = Color.FromArgb(219, 216, 209);
        public static Color ToolBarHighlight         = Color.FromArgb(10, 36, 106);
        public static Color MenuBackground           = Color.FromArgb(249, 248, 247);
        public static Color MenuBorder               = Color.FromArgb(102, 102, 102);
        public static Color MenuIconArea             = ToolBarBackground;
        public static Color PlaceHighlight           = Color.FromArgb(64, 64, 255);
        public static Color PlaceHardHighlight       = Color.FromArgb(32, 32, 128);
        /// <summary>
        /// Alpha of the wash drawn over unselected icons in DrawMenuItem: 64 of 255, about a
        /// quarter opacity.
        /// </summary>
        public static int   OverlayAlpha             = 64;
    }
    /// <summary>
    /// Each pen here is one shared instance, so callers must not dispose or modify them.
    /// </summary>
    public class CustomPens
    {
        public static Pen ButtonBorder              = Pens.LightGray;
        /// <summary>
        /// Built from the colour when the type initializes; changing CustomColors.MenuBorder later
        /// does not update this pen.
        /// </summary>
        public static Pen MenuBorder                = new Pen(CustomColors.MenuBorder);
        public static Pen Border                    = new Pen(CustomColors.SplitterBorder);
    }
    /// <summary>
    /// Gradient and computed-colour methods return a new brush on every call, which the caller
    /// owns. Methods that return the static brushes below, or system brushes, ignore the rectangle,
    /// and those brushes must not be disposed.
    /// </summary>
    public class CustomBrushes
    {
        /// <summary>
        /// Alpha 96 of 255 over ToolBarHighlight; the hard-selected and selected toolbar brushes
        /// are built from the same values.
        /// </summary>
        private static Brush ToolBarHardSelectedBrush       = new SolidBrush(Color.FromArgb(96, CustomColors.ToolBarHighlight));
        private static Brush ToolBarSelectedBrush           = new SolidBrush(Color.FromArgb(96, CustomColors.ToolBarHighlight));
        private static Brush PlaceHardSelectedBrush         = new SolidBrush(Color.FromArgb(96, CustomColors.PlaceHardHighlight));
        private static Brush PlaceHoveredBrush              = new SolidBrush(Color.FromArgb(64, CustomColors.PlaceHighlight));
        private static Brush PlaceSelectedBrush             = new SolidBrush(Color.FromArgb(32, CustomColors.PlaceHighlight));
        private static Brush MenuIconAreaBrush              = new SolidBrush(CustomColors.MenuIconArea);
        private static Brush ProgressBarBrush               = new SolidBrush(CustomColors.ToolBarHighlight);

        /// <summary>
        /// An angle of 90 degrees makes the gradient run vertically, from white at the top to
        /// CustomButton at the bottom of r.
        /// </summary>
        public static Brush ControlGradient(Rectangle r) {
            return new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.White, CustomColors.CustomButton, 90F);
        }
        public static Brush DarkControlGradient(Rectangle r) {
            return new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(234, 232, 228), CustomColors.CustomButton, 90F);
        }
        public static Brush ButtonGradient(Rectangle r) {
            return ButtonGradient(Color.White, CustomColors.CustomButton, r);
        }
        public static Brush ButtonGradient(Color start, Color stop, Rectangle r) {
            return new System.Drawing.Drawing2D.LinearGradientBrush(r, start, stop, 90F);
        }
        public static Brush DarkButtonGradient(Rectangle r) {
            return CustomButtonSelected(Color.White, CustomColors.CustomButton, r);
        }
        /// <summary>
        /// Averages two colours with per-channel damping, and the rectangle is unused. With White
        /// and CustomButton (213,209,201): R = 468/2.20 = 212.7 → 212, G = 464/2.18 = 212.8 → 212,
        /// B = 456/2.11 = 216.1 → 216, giving (212,212,216).
        /// </summary>
        public static Brush CustomButtonSelected(Color start, Color stop, Rectangle r) {
            return new SolidBrush(Color.FromArgb((int)((start.R + stop.R)/2.20), (int)((start.G + stop.G)/2.18), (int)((start.B + stop.B)/2.11)));
        }
        public static Brush CustomButtonSelected(Rectangle r) {
            return CustomButtonSelected(Color.White, CustomColors.CustomButton, r);
        }
        /// <summary>
        /// Same scheme with stronger damping: 468/2.57 → 182, 464/2.45 → 189, 456/2.17 → 210,
        /// giving (182,189,210), the CustomColors.CustomButtonHover value.
        /// </summary>
        public static Brush CustomButtonHover(Color start, Color stop, Rectangle r) {
            return new SolidBrush(Color.FromArgb((int)((start.R + stop.R)/2.57), (int)((start.G + stop.G)/2.45), (int)((start.B + stop.B)/2.17)));
        }
        public static Brush CustomButtonHover(Rectangle r) {
            return CustomButtonHover(Color.White, CustomColors.CustomButton, r);
        }
        /// <summary>
        /// With the default colours: 468/3.50 → 133, 464/3.17 → 146, 456/2.52 → 180, giving
        /// (133,146,180).
        /// </summary>
        public static Brush CustomButtonHoverSelected(Color start, Color stop, Rectangle r) {
            return new SolidBrush(Color.FromArgb((int)((start.R + stop.R)/3.50), (int)((start.G + stop.G)/3.17), (int)((start.B + stop.B)/2.52)));
        }
        public static Brush CustomButtonHoverSelected(Rectangle r) {
            return CustomButtonHoverSelected(Color.White, CustomColors.CustomButton, r);
        }
        /// <summary>
        /// Inverts each channel of an opaque colour, e.g. (133,146,180) becomes (122,109,75).
        /// </summary>
        public static Brush CustomButtonHoverSelectedText(Color baseColor, Rectangle r) {
            return new SolidBrush(Color.FromArgb(255-baseColor.R, 255-baseColor.G, 255-baseColor.B));
        }
        public static Brush CustomButtonHoverSelectedText(Rectangle r) {
            return Brushes.White;
        }
        public static Brush CustomButtonText(Color baseColor, Rectangle r) {
            return new SolidBrush(baseColor);
        }
        public static Brush CustomButtonText(Rectangle r) {
            return Brushes.Black;
        }
        public static Brush FPLabelText(Rectangle r) {
            return Brushes.Black;
        }
        public static Brush FPLabelGradient(Rectangle r) {
            return new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.White, Color.FromArgb(160, 157, 151), 90F);
        }
        public static Brush ToolBarHardSelected(Rectangle r) {
            return ToolBarHardSelectedBrush;
        }
        public static Brush ToolBarSelected(Rectangle r) {
            return ToolBarSelectedBrush;
        }
        public static Brush PlaceHardSelected(Rectangle r) {
            return PlaceHardSelectedBrush;
        }
        public static Brush PlaceHovered(Rectangle r) {
            return PlaceHoveredBrush;
        }
        public static Brush PlaceSelected(Rectangle r) {
            return PlaceSelectedBrush;
        }
        public static Brush MenuIconArea(Rectangle r) {
            return MenuIconAreaBrush;
        }
        public static Brush ProgressBar(Rectangle r) {
            return ProgressBarBrush;
        }
    }
    public class Metrics
    {
        public static int ButtonWidth = 20;
        public static int GrabberWidth = 9;
    }

    /// <summary>
    /// Keeps two bounded caches of recoloured icon copies, keyed by image-list handle and image
    /// index.
    /// </summary>
    public class CustomHelper
    {
        public CustomHelper() {
        }
        /// <summary>
        /// The count is checked before inserting, so a cache grows to MaxShadows+1 entries (129 by
        /// default) before the next call clears it entirely; entries are never evicted one at a
        /// time.
        /// </summary>
        private static int maxShadows = 128;
        public static int MaxShadows {
            get { return maxShadows; }
            set { maxShadows = value; }
        }
        private static Hashtable shadows = new Hashtable();
        /// <summary>
        /// The key looks like "&lt;handle&gt;:3". On a hit, the cached bitmap is returned whatever
        /// img is passed, so a given list and index always yield the first result. The returned
        /// bitmap belongs to the cache, and callers must not dispose it.
        /// </summary>
        public static Bitmap Shadow(Bitmap img, ImageList imgList, int index) {
            string key = imgList.Handle.ToString() + ":" + index.ToString();
            if (shadows.Count > maxShadows) shadows.Clear();
            if (shadows.ContainsKey(key)) return (Bitmap)shadows[key];

            Bitmap i = new Bitmap(img);
            Color c;
            for (int y = 0; y < i.Height; y ++) {
                for (int x = 0; x < i.Width; x ++) {
                    // Keeps each pixel's alpha but sets its colour to mid grey 160, turning the
                    // icon's silhouette into a flat shadow.
                    c = Color.FromArgb(i.GetPixel(x,y).A, 160, 160, 160);
                    i.SetPixel(x, y, c);
                }
            }
            shadows[key] = i;
            return i;
        }

        private static int maxDisableds = 128;
        public static int MaxDisableds {
            get { return maxDisableds; }
            set { maxDisableds = value; }
        }
        private static Hashtable disableds = new Hashtable();
        /// <summary>
        /// Same cache, key and clearing rules as Shadow.
        /// </summary>
        public static Bitmap Disabled(Bitmap img, ImageList imgList, int index) {
            string key = imgList.Handle.ToString() + ":" + index.ToString();
            if (disableds.Count > maxDisableds) disableds.Clear();
            if (disableds.ContainsKey(key)) return (Bitmap)disableds[key];

            Bitmap i = new Bitmap(img);
            Color o, n;
            for (int y = 0; y < i.Height; y ++) {
                for (int x = 0; x < i.Width; x ++) {
                    o = i.GetPixel(x,y);
                    // GetBrightness gives HSL lightness from 0 to 1, scaled here to a 0–255 grey.
                    // The alpha is halved with integer division, so an opaque 255 becomes 127.
                    int l = (int)(o.GetBrightness()*255);
                    n = Color.FromArgb(o.A/2, l, l, l);
                    i.SetPixel(x, y, n);
                }
            }
            disableds[key] = i;
            return i;
        }
    }
    /// <summary>
    /// Owner-drawn menu item; the hook and subclassing code below is shared by every item on the
    /// same form.
    /// </summary>
    public class CustomMenuItem : MenuItem
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Maps each Form to its HookedWindow, so a form gets only one hook however many items it
        /// has.
        /// </summary>
        private static Hashtable HookedWindows = new Hashtable();

        /// <summary>
        /// Hooks messages on the form's UI thread. When a window of the menu class is created, it
        /// swaps in MenuWndProc to draw that window's border.
        /// </summary>
        private class HookedWindow : IDisposable
        {
            private const int WM_CREATE = 0x0001;

            private IntPtr mOldWndProc = IntPtr.Zero;
            private IntPtr mHookHandle = IntPtr.Zero;
            private Win32.HookProc mHookProc;
            private Win32.MyWndProc mOverrideMenuWndProc;
            private Form hookedForm = null;

            public HookedWindow(Form form) {
                hookedForm = form;
                // The delegates are kept in fields so the garbage collector does not collect them
                // while native code still holds pointers to them.
                mHookProc = new Win32.HookProc(this.HookProc);
	            mOverrideMenuWndProc = new Win32.MyWndProc(this.MenuWndProc);
	            int processId;
	            // WH_CALLWNDPROC with a zero module and the form's thread id limits the hook to
	            // that one thread; the process id is discarded.
	            mHookHandle = Win32.SetWindowsHookEx(Win32.WH_CALLWNDPROC, mHookProc, IntPtr.Zero, Win32.GetWindowThreadProcessId(hookedForm.Handle, out processId));
            }

            /// <summary>
            /// Acts only on HC_ACTION and always passes the message on to the next hook.
            /// </summary>
            private int HookProc(int code, IntPtr wparam, ref Win32.CWPSTRUCT cwp) {
                if (code == Win32.HC_ACTION) {
	                switch(cwp.message) {
                        case WM_CREATE: {
				            // Reads at most 63 characters of the class name. The returned count
				            // sets the string length, so a failed call yields "" and matches no
				            // case.
				            char[] b = new char[64];
				            int length = Win32.GetClassName(cwp.hwnd, b, b.Length-1);
				            string className = new string(b, 0, length);
				            switch(className) {
					            case WindowsClassNames.Menu:
						            // One field holds the previous window procedure; each new menu
						            // window overwrites it, and MenuWndProc chains to whatever it
						            // holds.
						            mOldWndProc = Win32.SetWindowLong(cwp.hwnd, Win32.GWL_WNDPROC, this.mOverrideMenuWndProc);
						            break;
				            }
				            break;
				        }
                    }
                }
	            return Win32.CallNextHookEx(this.mHookHandle, code, wparam, ref cwp);
            }

            /// <summary>
            /// Draws only when Control.FromChildHandle resolves the window to the hooked form;
            /// every other message, and every other window, goes to the previous procedure.
            /// </summary>
            private int MenuWndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam) {
                if (Control.FromChildHandle(hwnd) == hookedForm) {
                    switch(msg) {
                        // The frame is drawn on the window DC and the method returns 0 without
                        // calling the previous procedure, so the default non-client frame is never
                        // drawn.
                        case Win32.WM_NCPAINT : {
                            IntPtr hdc = Win32.GetWindowDC(hwnd);
                            using (Graphics g = Graphics.FromHdc(hdc)) {
                                this.DrawMenuBorder(g);
                            }
                            // Released only after the using block has disposed the Graphics built
                            // on this DC.
                            Win32.ReleaseDC(hwnd, hdc);
                            return 0;
                        }
                        case Win32.WM_PRINT: {
				            // The previous procedure first renders into the DC passed in wparam,
				            // and the border is then drawn over it so the printed image matches
				            // the on-screen frame.
				            int i = Win32.CallWindowProc(this.mOldWndProc, hwnd, msg, wparam, lparam);
                            using (Graphics g = Graphics.FromHdc(wparam)) {
				                this.DrawMenuBorder(g);
                            }
				            return i;
                        }
                    }
                }
                return Win32.CallWindowProc(this.mOldWndProc, hwnd, msg, wparam, lparam);
            }

            /// <summary>
            /// Sizes are one pixel smaller because DrawRectangle's outline extends one pixel right
            /// and below. After the 1px outline, one MenuBackground ring per Border3DSize pixel is
            /// drawn inward (insets of 1 and 2 for a 2×2 size). The icon colour is then filled into
            /// the left strip and into the top and bottom strips 24px wide, so the icon column runs
            /// into the frame.
            /// </summary>
            public void DrawMenuBorder(Graphics g) {
	            Rectangle borderRect = new Rectangle(0, 0, (int)g.VisibleClipBounds.Width-1, (int)g.VisibleClipBounds.Height-1);
	            g.DrawRectangle(CustomPens.MenuBorder, borderRect);

	            using (Pen p = new Pen(CustomColors.MenuBackground)) {
	                for(int i=0; i<Math.Max(SystemInformation.Border3DSize.Width, SystemInformation.Border3DSize.Height); i++) {
    		            borderRect.Inflate(-1, -1);
		                g.DrawRectangle(p, borderRect);
	                }
	            }

	            Rectangle r = new Rectangle(1, 2, 24, (int)g.VisibleClipBounds.Height-4);
	            g.FillRectangle(CustomBrushes.MenuIconArea(r), r.Left, r.Top, SystemInformation.Border3DSize.Width, r.Height);
	            g.FillRectangle(CustomBrushes.MenuIconArea(r), r.Left, r.Top, r.Width, SystemInformation.Border3DSize.Height);
	            g.FillRectangle(CustomBrushes.MenuIconArea(r), r.Left, r.Bottom - 2, r.Width, SystemInformation.Border3DSize.Height);
            }

            /// <summary>
            /// Can be called more than once: a zero handle marks the hook as already removed.
            /// </summary>
            public void UnHook() {
	            if(mHookHandle != IntPtr.Zero) {
		            Win32.UnhookWindowsHookEx(mHookHandle);
		            mHookHandle = IntPtr.Zero;
	            }
            }
            public void Dispose() {
	            UnHook();
            }
        }

        /// <summary>
        /// Becomes true only once a form is found; until then the lookup is retried on every paint.
        /// </summary>
        private bool parentFormInitialized = false;
        private Form parentForm = null;
        /// <summary>
        /// Runs from OnDrawItem, so the hook is installed lazily. An item not under a MainMenu, or
        /// whose menu has no form yet, installs nothing.
        /// </summary>
        private void InitializeParentForm() {
            if (! parentFormInitialized && GetMainMenu() != null) {
                Form f = GetMainMenu().GetForm();
                if (f != null) {
                    parentFormInitialized = true;
                    parentForm = f;
                    if (! HookedWindows.ContainsKey(f)) {
                        HookedWindows.Add(f, new HookedWindow(f));
                    }
                }
            }
        }

        /// <summary>
        /// One image list shared by all CustomMenuItem instances; each item picks its image by
        /// ImageIndex, and -1 means no icon.
        /// </summary>
        private static ImageList imageList = null;
        public static ImageList ImageList {
            set { imageList = value; }
            get { return imageList; }
        }
        private int imageIndex = -1;
        public int ImageIndex {
            set { imageIndex = value; }
            get { return imageIndex; }
        }

        public CustomMenuItem() {
            InitializeComponent();
            // Owner drawing sends sizing and painting to OnMeasureItem and OnDrawItem.
            this.OwnerDraw = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing && components != null ) {
                components.Dispose();
            }
            // Unhook the window of this item's form and drop it from the table
            if (parentForm != null && HookedWindows.ContainsKey(parentForm)) {
                ((HookedWindow)HookedWindows[parentForm]).UnHook();
                HookedWindows.Remove(parentForm);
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
        /// Top-level check comes first, so a "-" item placed directly on the menu bar is drawn as
        /// text, not as a separator.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e) {
            InitializeParentForm();
            if (Parent is MainMenu) DrawTopItem(e);
            else if (Text == "-") DrawBarBreak(e);
            else DrawMenuItem(e);
        }
        protected void DrawBarBreak(DrawItemEventArgs e) {
            Graphics g = e.Graphics;
            // Same layout as DrawMenuItem and OnMeasureItem: a 22px icon column, with text
            // starting 28px in. The separator line runs across the text area at the vertical
            // middle, which is Top+1 for the measured height of 3.
            Rectangle textArea = new Rectangle(e.Bounds.Left+28, e.Bounds.Top, e.Bounds.Width - 28, e.Bounds.Height);
            Rectangle iconBox  = new Rectangle(e.Bounds.Left, e.Bounds.Top, 22, e.Bounds.Height);

            using (SolidBrush b = new SolidBrush(CustomColors.MenuBackground)) {
                g.FillRectangle(b, e.Bounds);
            }
            g.FillRectangle(CustomBrushes.MenuIconArea(iconBox), iconBox);

            // MenuIconArea returns a solid brush, so the pen draws the line in the icon-column
            // colour.
            using (Pen p = new Pen(CustomBrushes.MenuIconArea(iconBox))) {
                int textMiddle = (e.Bounds.Top + e.Bounds.Bottom) / 2;
                g.DrawLine(p, textArea.Left, textMiddle, textArea.Right, textMiddle);
            }
        }
        /// <summary>
        /// States are tested in the order Disabled, HotLight, Selected, other. A disabled item gets
        /// no background fill, only lighter text.
        /// </summary>
        protected void DrawTopItem(DrawItemEventArgs e) {
            Graphics g = e.Graphics;
            using (StringFormat f = new StringFormat(StringFormatFlags.LineLimit)) {
                f.LineAlignment = StringAlignment.Center;
                f.Alignment = StringAlignment.Center;
			    // NoAccelerator is set while keyboard cues are hidden; the mnemonic is underlined
			    // only when it is absent.
			    if ((e.State & DrawItemState.NoAccelerator) != DrawItemState.NoAccelerator)
				    f.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			    else
				    f.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;

                Brush textBrush = SystemBrushes.ControlText;
                if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled) { // Disabled
                    textBrush = SystemBrushes.ControlLight;
                } else if ((e.State & DrawItemState.HotLight) == DrawItemState.HotLight) { // Hot
                    using (SolidBrush b = new SolidBrush(CustomColors.MenuBackground)) {
                        g.FillRectangle(b, e.Bounds);
                    }

                    // Hot: the outline is drawn first, then the translucent fill covers the whole
                    // item including the outline.
                    using (Pen p = new Pen(CustomColors.ToolBarHighlight)) {
                        Brush bh = CustomBrushes.ToolBarSelected(e.Bounds);
                        g.DrawRectangle(p, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width-1, e.Bounds.Height-1);
                        g.FillRectangle(bh, e.Bounds);
                    }
                } else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) { // Selected
                    g.DrawRectangle(CustomPens.MenuBorder, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width-1, e.Bounds.Height-1);
                    // The fill starts one pixel inside and runs Height-1 rows, so it covers the
                    // outline's bottom edge and leaves that side open.
                    g.FillRectangle(CustomBrushes.MenuIconArea(e.Bounds), e.Bounds.Left+1, e.Bounds.Top+1, e.Bounds.Width-2, e.Bounds.Height-1);
                } else {
                    g.FillRectangle(SystemBrushes.Control, e.Bounds);
                }
                g.DrawString(Text, SystemInformation.MenuFont, textBrush, e.Bounds, f);
            }
        }
        protected void DrawMenuItem(DrawItemEventArgs e) {
            Graphics g = e.Graphics;
            using (StringFormat f = new StringFormat(StringFormatFlags.LineLimit)) {
                Rectangle textArea = new Rectangle(e.Bounds.Left+28, e.Bounds.Top, e.Bounds.Width - 28, e.Bounds.Height);
                Rectangle iconBox  = new Rectangle(e.Bounds.Left, e.Bounds.Top, 22, e.Bounds.Height);
                bool disabled = ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled);

                using (SolidBrush b = new SolidBrush(CustomColors.MenuBackground)) {
                    g.FillRectangle(b, e.Bounds);
                }
                g.FillRectangle(CustomBrushes.MenuIconArea(iconBox), iconBox);
                
                // Draws an icon only when an index is set, the shared list exists and the index is
                // in range.
                if (imageIndex != -1 && imageList != null && imageIndex < imageList.Images.Count) {
                    // The image list hands out a new image on each call: it is freed once copied
                    Image listImage = imageList.Images[imageIndex];
                    Bitmap i = new Bitmap(listImage);
                    listImage.Dispose();
                    // The top-left pixel's colour is treated as transparent.
                    i.MakeTransparent(i.GetPixel(0,0));
                    // Centres the icon in the 22px column, shifted left by 2. A 16px icon gives
                    // Left+3-2 = Left+1 and is drawn at Left+2 when idle.
                    int x = iconBox.Left + (iconBox.Width - i.Width) / 2 - 2;
                    int y = iconBox.Top + (iconBox.Height - i.Height) / 2;
                    // Tests the item's Enabled property, not the disabled state in e.State.
                    if (! Enabled) {
                        Bitmap n = CustomHelper.Disabled(i, imageList, imageIndex);
                        g.DrawImageUnscaled(n, x+1, y+1, i.Width, i.Height);
                    } else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                        // The shadow is drawn at (+2,+2) and then covered by the translucent
                        // highlight. The icon goes on top at (x,y), one pixel up and left of its
                        // idle spot.
                        Bitmap n = CustomHelper.Shadow(i, imageList, imageIndex);
                        g.DrawImageUnscaled(n, x+2, y+2, i.Width, i.Height);
                        using (Pen p = new Pen(CustomColors.ToolBarHighlight)) {
                            Brush bh = CustomBrushes.ToolBarSelected(e.Bounds);
                            g.DrawRectangle(p, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width-1, e.Bounds.Height-1);
                            g.FillRectangle(bh, e.Bounds);
                            g.DrawImageUnscaled(i, x, y, i.Width, i.Height);
                        }
                    } else {
                        g.DrawImageUnscaled(i, x + 1, y + 1, i.Width, i.Height);
                        // Unselected: the OverlayAlpha wash of icon-column colour goes over the
                        // drawn icon, muting it.
                        using (SolidBrush bh = new SolidBrush(Color.FromArgb(CustomColors.OverlayAlpha, CustomColors.MenuIconArea))) {
                            g.FillRectangle(bh, iconBox);
                        }
                    }
                    // Safe to dispose: Shadow and Disabled cache copies made with new Bitmap, not
                    // this instance.
                    i.Dispose();
                } else if ((!disabled) && (e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                    using (Pen p = new Pen(CustomColors.ToolBarHighlight)) {
                        Brush bh = CustomBrushes.ToolBarSelected(e.Bounds);
                        g.DrawRectangle(p, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width-1, e.Bounds.Height-1);
                        g.FillRectangle(bh, e.Bounds);
                    }
                }

                f.LineAlignment = StringAlignment.Center;
			    if ((e.State & DrawItemState.NoAccelerator) != DrawItemState.NoAccelerator)
				    f.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			    else
				    f.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;
                
                // The text is drawn last so it sits above every background and highlight.
                g.DrawString(Text, SystemInformation.MenuFont, disabled ? Brushes.Gray : SystemBrushes.ControlText, textArea, f);
            }
        }
        /// <summary>
        /// Height is the system menu height. Bar items are exactly as wide as their text;
        /// separators are 16×3; popup items add 28px for the icon column and gap.
        /// </summary>
        protected override void OnMeasureItem(MeasureItemEventArgs e) {
            Graphics g = e.Graphics;
            SizeF tMS = g.MeasureString(Text, SystemInformation.MenuFont);

            e.ItemHeight = SystemInformation.MenuHeight;
            if (Parent is MainMenu) {
                e.ItemWidth = (int) tMS.Width;
            } else if (Text == "-") {
                e.ItemWidth = 16;
                e.ItemHeight = 3;
            } else {
                e.ItemWidth = (int) tMS.Width + 28;
            }
        }
    }
}
