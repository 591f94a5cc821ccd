/*
 * Runs the main window of a device finder: a DeviceMonitor discovers devices, the window lists
 * them in a sortable ListView and shows the selected device's settings in a PropertyGrid for
 * editing and sending. List changes arrive through monitor_DeviceListChanged, which moves onto the
 * window's thread and calls UpdateDeviceList; that method rewrites rows in place, keeps the
 * selection by MAC, and refreshes the grid and then UpdateControls only when something visibly
 * changed. Every action reads its device from the selected row's Tag through
 * GetSelectedDeviceSettings. Messages from the monitor and from the form's own ErrorCreator both
 * go to a status bar queue, and timers drive the 60-second continuous refresh and a refresh one
 * second after settings are sent.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.SyntheticGUI.CustomControls;
using Agilent.Synthetic.DeviceDiscovery.VISAShell;

namespace Agilent.Synthetic.DeviceDiscoveryGUI
{
	/// <summary>
	/// Main Dialog Box class
	/// </summary>
	public class MainDlg : System.Windows.Forms.Form
	{
		#region Windows Forms Generated Code
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelDevices;
		private System.Windows.Forms.Panel panelList;
		private System.Windows.Forms.Panel panelProps;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Label lblDevices;
		private System.Windows.Forms.Label lblProps;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnContinuousUpdate;
		private System.Windows.Forms.StatusBarPanel sbpMain;
		private System.Windows.Forms.ListView lvDevices;
		#endregion
		/// <summary>
		/// Created and started in the constructor and stopped in Dispose; its Devices collection is
		/// what UpdateDeviceList shows.
		/// </summary>
		private DeviceMonitor monitor;
		/// <summary>
		/// Its SelectedObject mirrors the selected row's Tag and is what UpdateControls checks for
		/// enable states.
		/// </summary>
		private System.Windows.Forms.PropertyGrid pgLANSettings;
		private Agilent.SyntheticGUI.CustomControls.CustomMenuItem mnuFileExit;
		/// <summary>
		/// Ticks every 60,000 ms while continuous refresh is on; only btnContinuousUpdate_Click
		/// starts and stops it.
		/// </summary>
		private System.Windows.Forms.Timer tmrRefreshHoldoff;
		/// <summary>
		/// Started after Send Settings; its tick refreshes once and stops it, so a refresh follows
		/// the send by about 1000 ms.
		/// </summary>
		private System.Windows.Forms.Timer tmrUpdateAfterSend;
		/// <summary>
		/// Carries the form's own messages; the constructor routes them to HandleError alongside
		/// the monitor's.
		/// </summary>
		private ErrorCreator Errors = new ErrorCreator();
		private Agilent.SyntheticGUI.CustomControls.CustomMenuItem mnuHelp;
		private Agilent.SyntheticGUI.CustomControls.CustomMenuItem mnuHelpAbout;
		private System.Windows.Forms.Panel panelSendButton;
		private System.Windows.Forms.Button btnSendSettings;
		/// <summary>
		/// True while tmrRefreshHoldoff runs; UpdateControls reads it for the button caption and
		/// status text.
		/// </summary>
		private bool continuousUpdating = false;
		private System.Windows.Forms.Button btnAddDeviceManually;
		private System.Windows.Forms.StatusBarPanel sbpErrors;
		private Agilent.SyntheticGUI.CustomControls.CustomStatusBar statusBar;
		private Agilent.SyntheticGUI.CustomControls.CustomMenuItem mnuFile;
		private System.Windows.Forms.MainMenu mainMenu;
		private Agilent.SyntheticGUI.CustomControls.StatusBarErrorQueue statusBarErrorQueue;
		/// <summary>
		/// Settings for sorting the device list
		/// </summary>
		#region "sorting stuff"
		private enum Columns : int	//Bitflag, last bit is sort order
		{
			/// <summary>
			/// Values 1 to 6 follow the column order added in the constructor, because
			/// lvDevices_ColumnClick maps the clicked column index to the enum value at that
			/// position in Enum.GetValues, which lists values in ascending order; Reversed sits
			/// above the low byte and ColumnSorter masks it off with 0xFF.
			/// </summary>
			Name=0x1,
			IP=0x2,
			MAC=0x3,
			Model=0x4,
			Serial=0x5,
			Ident = 0x6,
			Reversed=0x100		//Bit flag indicating that columns are reversed
		};

		/// <summary>
		/// Starts as ascending MAC order; holds one column value with Reversed optionally set, e.g.
		/// 0x103 for MAC descending.
		/// </summary>
		private Columns sortingColumn = Columns.MAC;
		/// <summary>
		/// Font of the list's "Unknown" cells
		/// </summary>
		private Font fontItalic = null;
		#endregion
		/// <summary>
		/// Components
		/// </summary>

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu mnuDeviceMenu;
		private System.Windows.Forms.Button btnToggleIdent;
		private System.Windows.Forms.Button btnTempIdent;

		/// <summary>
		/// Constructor for the main dialog
		/// </summary>
		public MainDlg()
		{
			// Must run first: every control used below is created here.
			InitializeComponent();

			//Create device monitoring and error facilities
			Errors.OnError +=new ErrorEventHandler(HandleError);
			// The handlers attached below are in place before StartMonitor, so list changes and
			// errors raised as soon as monitoring begins are caught.
			monitor = new DeviceMonitor();

			// Add a handler to update the GUI when the device list changes
			monitor.DeviceListChanged += new EventHandler(monitor_DeviceListChanged);
			
			//Handle any errors from the monitor class
			monitor.OnError +=new ErrorEventHandler(HandleError);
			
			//Set up columns for the ListView
			lvDevices.Columns.Clear();
			// Column order must match the Columns values 1 to 6 and the subitem indexes 0 to 5
			// written by UpdateDeviceList; width -2 on the last column makes it fill the remaining
			// width.
			lvDevices.Columns.Add("Name", 125, HorizontalAlignment.Left);
			lvDevices.Columns.Add("IP Address", 100, HorizontalAlignment.Left);
			lvDevices.Columns.Add("MAC Address", 100, HorizontalAlignment.Left);
			lvDevices.Columns.Add("Model", 75, HorizontalAlignment.Left);
			lvDevices.Columns.Add("Serial Number", 100, System.Windows.Forms.HorizontalAlignment.Left);
			lvDevices.Columns.Add("Ident LED", -2, System.Windows.Forms.HorizontalAlignment.Left);

			// Start the monitor
			// Nominal discovery interval
			if (!monitor.StartMonitor(1000))
			{
				// Construction carries on after this; the message reaches the status bar through
				// HandleError.
				Errors.RaiseError("Could not start monitoring");
			}

			// Do an initial refresh
			RefreshDevices();
			
			// Sometimes the initial refresh misses a device. If that happens do
			// another refresh. Keep retrying multiple times. 
			System.Threading.Thread.Sleep(100);
			// Retries only while the list is still empty, sleeping 100, 120, 140, 160 then 180 ms
			// before each refresh, at most 700 ms on top of the first 100 ms; once a row appears
			// the remaining passes do nothing.
			for (int i = 0; i < 5; i++)
			{
				if (lvDevices.Items.Count <= 0)
				{
					System.Threading.Thread.Sleep(100+20 * i);
					RefreshDevices();
				}
			}
			
			// Sets captions and enable states even if no list change ran UpdateControls during the
			// refreshes.
			UpdateControls();
			Agilent.Synthetic.DeviceDiscovery.VISAShell.VISAShellCommands.UpdateVISAShell();
		}

		/// <summary>
		/// Dispose of the main window
		/// </summary>
		/// <param name="disposing">whether</param>
		protected override void Dispose( bool disposing )
		{
			Hide();
			if( disposing )
			{
				// Stopped before the components container, which owns the timers and image list,
				// is disposed.
				monitor.StopMonitor();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
			// The list's italic font goes with the list
			if (disposing && fontItalic != null)
			{
				fontItalic.Dispose();
			}
		}

		/// <summary>
		/// Main Form Initializer (Windows.Forms)
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainDlg));
			this.statusBar = new Agilent.SyntheticGUI.CustomControls.CustomStatusBar();
			this.sbpMain = new System.Windows.Forms.StatusBarPanel();
			this.sbpErrors = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuFile = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuFileExit = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuHelp = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuHelpAbout = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.panelMain = new System.Windows.Forms.Panel();
			this.panelDevices = new System.Windows.Forms.Panel();
			this.panelList = new System.Windows.Forms.Panel();
			this.lvDevices = new System.Windows.Forms.ListView();
			this.mnuDeviceMenu = new System.Windows.Forms.ContextMenu();
			this.lblDevices = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panelProps = new System.Windows.Forms.Panel();
			this.pgLANSettings = new System.Windows.Forms.PropertyGrid();
			this.panelSendButton = new System.Windows.Forms.Panel();
			this.btnTempIdent = new System.Windows.Forms.Button();
			this.btnToggleIdent = new System.Windows.Forms.Button();
			this.btnSendSettings = new System.Windows.Forms.Button();
			this.lblProps = new System.Windows.Forms.Label();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.btnAddDeviceManually = new System.Windows.Forms.Button();
			this.btnContinuousUpdate = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.imgIcons = new System.Windows.Forms.ImageList(this.components);
			this.tmrRefreshHoldoff = new System.Windows.Forms.Timer(this.components);
			this.tmrUpdateAfterSend = new System.Windows.Forms.Timer(this.components);
			this.statusBarErrorQueue = new Agilent.SyntheticGUI.CustomControls.StatusBarErrorQueue();
			this.tmrIdentBlink = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrors)).BeginInit();
			this.panelMain.SuspendLayout();
			this.panelDevices.SuspendLayout();
			this.panelList.SuspendLayout();
			this.panelProps.SuspendLayout();
			this.panelSendButton.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 331);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpMain,
																						 this.sbpErrors});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(536, 22);
			this.statusBar.TabIndex = 0;
			this.statusBar.Text = "statusBar";
			// 
			// sbpMain
			// 
			this.sbpMain.Text = "Ready";
			this.sbpMain.Width = 150;
			// 
			// sbpErrors
			// 
			this.sbpErrors.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpErrors.Width = 370;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new Agilent.SyntheticGUI.CustomControls.CustomMenuItem[] {
																										  this.mnuFile,
																										  this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new Agilent.SyntheticGUI.CustomControls.CustomMenuItem[] {
																										  this.mnuFileExit});
			this.mnuFile.Text = "File";
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Index = 0;
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 1;
			this.mnuHelp.MenuItems.AddRange(new Agilent.SyntheticGUI.CustomControls.CustomMenuItem[] {
																										  this.mnuHelpAbout});
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Index = 0;
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.panelDevices);
			this.panelMain.Controls.Add(this.panelButtons);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.DockPadding.Left = 2;
			this.panelMain.DockPadding.Right = 2;
			this.panelMain.DockPadding.Top = 2;
			this.panelMain.Location = new System.Drawing.Point(0, 0);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(536, 331);
			this.panelMain.TabIndex = 1;
			// 
			// panelDevices
			// 
			this.panelDevices.Controls.Add(this.panelList);
			this.panelDevices.Controls.Add(this.splitter1);
			this.panelDevices.Controls.Add(this.panelProps);
			this.panelDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelDevices.Location = new System.Drawing.Point(2, 2);
			this.panelDevices.Name = "panelDevices";
			this.panelDevices.Size = new System.Drawing.Size(532, 289);
			this.panelDevices.TabIndex = 1;
			// 
			// panelList
			// 
			this.panelList.Controls.Add(this.lvDevices);
			this.panelList.Controls.Add(this.lblDevices);
			this.panelList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelList.Location = new System.Drawing.Point(0, 0);
			this.panelList.Name = "panelList";
			this.panelList.Size = new System.Drawing.Size(278, 289);
			this.panelList.TabIndex = 0;
			// 
			// lvDevices
			// 
			this.lvDevices.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvDevices.ContextMenu = this.mnuDeviceMenu;
			this.lvDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDevices.FullRowSelect = true;
			this.lvDevices.HideSelection = false;
			this.lvDevices.Location = new System.Drawing.Point(0, 16);
			this.lvDevices.MultiSelect = false;
			this.lvDevices.Name = "lvDevices";
			this.lvDevices.Size = new System.Drawing.Size(278, 273);
			this.lvDevices.TabIndex = 0;
			this.lvDevices.View = System.Windows.Forms.View.Details;
			this.lvDevices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvDevices_KeyDown);
			this.lvDevices.Click += new System.EventHandler(this.lvDevices_Click);
			this.lvDevices.DoubleClick += new System.EventHandler(this.lvDevices_DoubleClick);
			this.lvDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDevices_ColumnClick);
			this.lvDevices.SelectedIndexChanged += new System.EventHandler(this.lvDevices_SelectedIndexChanged);
			// 
			// mnuDeviceMenu
			// 
			this.mnuDeviceMenu.Popup += new System.EventHandler(this.mnuDeviceMenu_Popup);
			// 
			// lblDevices
			// 
			this.lblDevices.BackColor = System.Drawing.SystemColors.ControlDark;
			this.lblDevices.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblDevices.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDevices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDevices.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblDevices.Location = new System.Drawing.Point(0, 0);
			this.lblDevices.Name = "lblDevices";
			this.lblDevices.Size = new System.Drawing.Size(278, 16);
			this.lblDevices.TabIndex = 1;
			this.lblDevices.Text = "Devices";
			this.lblDevices.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(278, 0);
			this.splitter1.MinExtra = 150;
			this.splitter1.MinSize = 200;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 289);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// panelProps
			// 
			this.panelProps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelProps.Controls.Add(this.pgLANSettings);
			this.panelProps.Controls.Add(this.panelSendButton);
			this.panelProps.Controls.Add(this.lblProps);
			this.panelProps.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelProps.Location = new System.Drawing.Point(282, 0);
			this.panelProps.Name = "panelProps";
			this.panelProps.Size = new System.Drawing.Size(250, 289);
			this.panelProps.TabIndex = 1;
			// 
			// pgLANSettings
			// 
			this.pgLANSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pgLANSettings.BackColor = System.Drawing.SystemColors.Control;
			this.pgLANSettings.CommandsVisibleIfAvailable = true;
			this.pgLANSettings.LargeButtons = false;
			this.pgLANSettings.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.pgLANSettings.Location = new System.Drawing.Point(-1, 16);
			this.pgLANSettings.Name = "pgLANSettings";
			this.pgLANSettings.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.pgLANSettings.Size = new System.Drawing.Size(250, 199);
			this.pgLANSettings.TabIndex = 0;
			this.pgLANSettings.Text = "PropertyGrid";
			this.pgLANSettings.ToolbarVisible = false;
			this.pgLANSettings.ViewBackColor = System.Drawing.SystemColors.Window;
			this.pgLANSettings.ViewForeColor = System.Drawing.Color.FromArgb(((System.Byte)(1)), ((System.Byte)(1)), ((System.Byte)(1)));
			// 
			// panelSendButton
			// 
			this.panelSendButton.Controls.Add(this.btnTempIdent);
			this.panelSendButton.Controls.Add(this.btnToggleIdent);
			this.panelSendButton.Controls.Add(this.btnSendSettings);
			this.panelSendButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelSendButton.DockPadding.All = 4;
			this.panelSendButton.Location = new System.Drawing.Point(0, 213);
			this.panelSendButton.Name = "panelSendButton";
			this.panelSendButton.Size = new System.Drawing.Size(248, 74);
			this.panelSendButton.TabIndex = 3;
			// 
			// btnTempIdent
			// 
			this.btnTempIdent.Location = new System.Drawing.Point(4, 38);
			this.btnTempIdent.Name = "btnTempIdent";
			this.btnTempIdent.Size = new System.Drawing.Size(108, 32);
			this.btnTempIdent.TabIndex = 5;
			this.btnTempIdent.Text = "&5 Second Identify";
			this.btnTempIdent.Click += new System.EventHandler(this.btnTempIdent_Click);
			// 
			// btnToggleIdent
			// 
			this.btnToggleIdent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.btnToggleIdent.Location = new System.Drawing.Point(115, 38);
			this.btnToggleIdent.Name = "btnToggleIdent";
			this.btnToggleIdent.Size = new System.Drawing.Size(128, 32);
			this.btnToggleIdent.TabIndex = 4;
			this.btnToggleIdent.Text = "&Toggle Identify LED";
			this.btnToggleIdent.Click += new System.EventHandler(this.btnToggleIdent_Click);
			// 
			// btnSendSettings
			// 
			this.btnSendSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.btnSendSettings.Location = new System.Drawing.Point(4, 4);
			this.btnSendSettings.Name = "btnSendSettings";
			this.btnSendSettings.Size = new System.Drawing.Size(239, 32);
			this.btnSendSettings.TabIndex = 3;
			this.btnSendSettings.Text = "&Send Settings";
			this.btnSendSettings.Click += new System.EventHandler(this.btnSendSettings_Click);
			// 
			// lblProps
			// 
			this.lblProps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblProps.BackColor = System.Drawing.SystemColors.ControlDark;
			this.lblProps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblProps.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblProps.Location = new System.Drawing.Point(-1, -1);
			this.lblProps.Name = "lblProps";
			this.lblProps.Size = new System.Drawing.Size(250, 17);
			this.lblProps.TabIndex = 2;
			this.lblProps.Text = "LAN Settings";
			this.lblProps.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.btnAddDeviceManually);
			this.panelButtons.Controls.Add(this.btnContinuousUpdate);
			this.panelButtons.Controls.Add(this.btnUpdate);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtons.Location = new System.Drawing.Point(2, 291);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(532, 40);
			this.panelButtons.TabIndex = 0;
			// 
			// btnAddDeviceManually
			// 
			this.btnAddDeviceManually.Location = new System.Drawing.Point(312, 4);
			this.btnAddDeviceManually.Name = "btnAddDeviceManually";
			this.btnAddDeviceManually.Size = new System.Drawing.Size(152, 32);
			this.btnAddDeviceManually.TabIndex = 2;
			this.btnAddDeviceManually.Text = "&Add Device Manually";
			this.btnAddDeviceManually.Click += new System.EventHandler(this.btnAddDeviceManually_Click);
			// 
			// btnContinuousUpdate
			// 
			this.btnContinuousUpdate.Location = new System.Drawing.Point(152, 4);
			this.btnContinuousUpdate.Name = "btnContinuousUpdate";
			this.btnContinuousUpdate.Size = new System.Drawing.Size(152, 32);
			this.btnContinuousUpdate.TabIndex = 1;
			this.btnContinuousUpdate.Text = "&Continuous Refresh";
			this.btnContinuousUpdate.Click += new System.EventHandler(this.btnContinuousUpdate_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(0, 4);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(144, 32);
			this.btnUpdate.TabIndex = 0;
			this.btnUpdate.Text = "&Refresh List";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// imgIcons
			// 
			this.imgIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imgIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));
			this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tmrRefreshHoldoff
			// 
			this.tmrRefreshHoldoff.Interval = 60000;
			this.tmrRefreshHoldoff.Tick += new System.EventHandler(this.tmrRefreshHoldoff_Tick);
			// 
			// tmrUpdateAfterSend
			// 
			this.tmrUpdateAfterSend.Interval = 1000;
			this.tmrUpdateAfterSend.Tick += new System.EventHandler(this.tmrUpdateAfterSend_Tick);
			// 
			// statusBarErrorQueue
			// 
			this.statusBarErrorQueue.StatusBarPanel = this.sbpErrors;
			this.statusBarErrorQueue.UseIcons = true;
			// 
			// tmrIdentBlink
			// 
			this.tmrIdentBlink.Interval = 250;
			this.tmrIdentBlink.Tick += new System.EventHandler(this.tmrIdentBlink_Tick);
			// 
			// MainDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 353);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "MainDlg";
			this.Text = "Synthetic Instrument Discovery";
			this.SizeChanged += new System.EventHandler(this.MainDlg_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrors)).EndInit();
			this.panelMain.ResumeLayout(false);
			this.panelDevices.ResumeLayout(false);
			this.panelList.ResumeLayout(false);
			this.panelProps.ResumeLayout(false);
			this.panelSendButton.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop on this STA thread, which Windows Forms and the clipboard
			// calls below require.
			Application.Run(new MainDlg());
		}

		/// <summary>
		/// Resize the main dialog - adjust size of button array
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainDlg_SizeChanged(object sender, System.EventArgs e)
		{
			int btnSpacing = 4;
			// Splits the panel into three equal buttons with two 4-pixel gaps; e.g. a 532-pixel
			// panel gives (532 - 8) / 3 = 174, so lefts 0, 178 and 356, with integer division
			// leaving up to 2 pixels unused on the right.
			int btnWidth = (panelButtons.Width - 2 * btnSpacing) / 3;

			btnUpdate.Left = 0;
			btnUpdate.Width = btnWidth;
			btnContinuousUpdate.Left = btnUpdate.Right + btnSpacing;
			btnContinuousUpdate.Width = btnWidth;
			btnAddDeviceManually.Left = btnContinuousUpdate.Right + btnSpacing;
			btnAddDeviceManually.Width = btnWidth;
		}

		/// <summary>
		/// Update the display when the device list changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void monitor_DeviceListChanged(object sender, System.EventArgs e)
		{
			// The monitor raises this on its own thread: the controls are updated on the window's.
			// BeginInvoke, as Dispose joins the monitor's thread on the window's thread.
			if (InvokeRequired)
			{
				// With Invoke the monitor's thread would wait for the window's thread while that
				// thread waits for the monitor to stop, and neither would proceed; BeginInvoke
				// queues the call and returns.
				BeginInvoke(new EventHandler(monitor_DeviceListChanged), new object[] {sender, e});
				return;
			}
			// Rows first, so UpdateControls sees the refreshed selection.
			UpdateDeviceList();
			UpdateControls();
		}

		/// <summary>
		/// Refresh the list of devices
		/// - Send out a broadcast to find any devices on the LAN that can be seen
		/// </summary>
		private void RefreshDevices()
		{
			// Nothing in the list changes here; rows are redrawn only when the monitor raises
			// DeviceListChanged.
			monitor.Update(2000);
			// Posted through the same ErrorCreator as errors.
			Errors.RaiseInfo("Refreshed List");
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			RefreshDevices();
		}

		/// <summary>
		/// Get device selected in the ListView
		/// </summary>
		/// <returns>The DeviceSettings associated with the selected item</returns>
		private DeviceSettings GetSelectedDeviceSettings()
		{
			// MultiSelect is off, so at most one item is selected; null comes back with no
			// selection or a non-DeviceSettings Tag, and every caller checks for it.
			if (lvDevices.SelectedItems.Count > 0)
			{
				ListViewItem lvItem = lvDevices.SelectedItems[0];
				object tag = lvItem.Tag;
				if (tag is DeviceSettings)
				{
					return ((DeviceSettings)tag);
				}
			}
			return null;
		}

		/// <summary>
		/// Update contents of PropertyGrid based on the ListView
		/// </summary>
		private void UpdatePropGrid()
		{
			// A null selection empties the grid, which UpdateControls then reads to disable Send
			// Settings.
			pgLANSettings.SelectedObject = GetSelectedDeviceSettings();
		}

		private void lvDevices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Grid first, since UpdateControls takes its enable states from the grid's
			// SelectedObject.
			UpdatePropGrid();
			UpdateControls();
		}

		/// <summary>
		/// Send the settings in the PropertyGrid to the device over IP
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSendSettings_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				// Grid and rows then show the local values; the timer started next refreshes about
				// 1000 ms later to pick up what the device reports.
				dSettings.SendSettings();
				UpdatePropGrid();
				UpdateDeviceList();
				tmrUpdateAfterSend.Start();
			}
		}

		private void btnToggleIdent_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				// The caption follows through UpdateDeviceList: the Ident LED cell switches
				// between On and empty, so that call ends by running UpdateControls.
				dSettings.IdentifyOn = !dSettings.IdentifyOn;
				UpdateDeviceList();
				UpdatePropGrid();
			}
		}

		/// <summary>
		/// Menu click event to exit the application
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// User clicked the continuous update button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnContinuousUpdate_Click(object sender, System.EventArgs e)
		{
			// Refresh the display
			RefreshDevices();

			// A refresh happens once at once on both switching on and off; while on, the 60,000 ms
			// timer takes over.
			continuousUpdating = !continuousUpdating;
			if(continuousUpdating)
			{
				tmrRefreshHoldoff.Start();
			}
			else
			{
				tmrRefreshHoldoff.Stop();
			}
			UpdateControls();
		}

		/// <summary>
		/// Update enable states and captions of controls appropriately
		/// </summary>
		private void UpdateControls()
		{
			// Set the refresh mode in the control & status bars
			if(continuousUpdating)
			{
				btnContinuousUpdate.Text = "Stop &Continuous Refresh";
				sbpMain.Text = "Continuous Refresh";
			}
			else
			{
				btnContinuousUpdate.Text = "&Continuous Refresh";
				sbpMain.Text = "Manual Refresh";
			}
			// Enable states come from the grid's object rather than the list, so UpdatePropGrid
			// must run first for them to match the selection.
			if (pgLANSettings.SelectedObject != null && pgLANSettings.SelectedObject is DeviceSettings)
			{
				DeviceSettings dSettings = (DeviceSettings)pgLANSettings.SelectedObject;
				btnSendSettings.Enabled = true;
				// Both identify buttons stay off while a temporary identify runs, the same state
				// btnTempIdent_Click sets immediately.
				btnTempIdent.Enabled = !dSettings.TempIdentifyActive;
				btnToggleIdent.Enabled = !dSettings.TempIdentifyActive;
				btnToggleIdent.Text = (dSettings.IdentifyOn)?"Turn Off Ident LED":"Turn On Ident LED";
			}
			else
			{
				btnSendSettings.Enabled = false;
				btnToggleIdent.Text = "Turn On Ident LED";
			}
		}

		/// <summary>
		/// Event handler for holdoff timer - when a second has elapsed refresh device list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrRefreshHoldoff_Tick(object sender, System.EventArgs e)
		{
			// Fires every 60,000 ms, the Interval set in InitializeComponent, while continuous
			// refresh is on.
			RefreshDevices();
		}

		#region "Device list update functions"
		/// <summary>
		/// Orders DeviceSettings by one column; Reversed swaps the two arguments, so the whole
		/// comparison, MAC tie-break included, runs descending.
		/// </summary>
		private class ColumnSorter: System.Collections.IComparer
		{
			private Columns col = Columns.MAC;
		
			public ColumnSorter(Columns column)
			{
				col = column;
			}

			public int Compare(object x, object y)
			{
				//Only compare DeviceSettings objects
				if ((x is DeviceSettings) && (y is DeviceSettings))
				{
					DeviceSettings ds1, ds2;
					int result = 0;

					if((col&Columns.Reversed)!=Columns.Reversed)
					{
						ds1 = (DeviceSettings)x;
						ds2 = (DeviceSettings)y;
					}
					else
					{
						ds1 = (DeviceSettings)y;
						ds2 = (DeviceSettings)x;
					}
				
					//Might be faster to look up the column type once, rather than making this decision each time
					switch (col&((Columns)0xFF))
					{	
						// Identify off sorts before on in ascending order.
						case (Columns.Ident):
							if (ds1.IdentifyOn == ds2.IdentifyOn) return 0;
							else
								if (ds1.IdentifyOn) return 1;
								else return -1;
						case (Columns.IP):
							if (ds1 is ReceivedSettings && ds2 is ReceivedSettings )	//Both ReceivedSettings
							{
								result = ((ReceivedSettings)ds1).CurrentIP.ToString().CompareTo(((ReceivedSettings)ds2).CurrentIP.ToString());
							}
							//If non-received, just punt
							else
							{
								if (ds1 is ReceivedSettings)	//Which guys aren't ReceivedSettings
									return -1;
								else if (ds2 is ReceivedSettings)
									return 1;
							}
							break;
						case (Columns.MAC):
							result = ds1.MAC.ToString().CompareTo(ds2.MAC.ToString());
							break;
						case (Columns.Model):
							// Model, name and serial compare case-insensitively through ToLower.
							result = ds1.Model.ToLower().CompareTo(ds2.Model.ToLower());
							break;
						case (Columns.Name):
							result = ds1.Name.ToLower().CompareTo(ds2.Name.ToLower());
							break;
						case (Columns.Serial):
							result = ds1.SerialNumber.ToLower().CompareTo(ds2.SerialNumber.ToLower());
							break;
						default:
							result = ds1.MAC.ToString().CompareTo(ds2.MAC.ToString());
							break;
					}
					if (result == 0)						//If equal, put in MAC order
						return ds1.MAC.ToString().CompareTo(ds2.MAC.ToString());
					else
						return result;
				}
				// Anything other than a pair of DeviceSettings compares by ToString.
				return x.ToString().CompareTo(y.ToString());
			}
		}

		/// <summary>
		/// Event handler, called when the column info is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvDevices_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			//Sort:
			//If I don't have the column selected,
			//Sort so that column is in ascending order, unreversed
			//else
			//If I have the column selected as ascending order, unreversed,
			//Sort to descending order, unreversed
			//
			//else
			//If I have the column selected as descending order, unreversed,
			//Keep unsorted, reversed
			//
			//if I get here, sort in ascending order
	
	
			//Get current sorting order
			Columns lastColumn = sortingColumn;
	
			//Get the column I want to sort on
			sortingColumn = (Columns)Enum.GetValues(typeof(Columns)).GetValue(e.Column);
		
			// Clicking the column already sorted flips Reversed, e.g. MAC 0x3 to 0x103 and back;
			// clicking another column sorts it ascending, since the new value carries no Reversed
			// bit.
			if (sortingColumn == (lastColumn&~(Columns.Reversed)))
			{
				if((lastColumn&Columns.Reversed)==Columns.Reversed)
					//Columns already reversed, turn off
					sortingColumn &= ~(Columns.Reversed);
				else
					//Turn on reversing
					sortingColumn |= Columns.Reversed;
			}
			//Store the new sorting order
			UpdateDeviceList();
		}

		/// <summary>
		/// Update the device list based on found devices & wanted setting
		/// </summary>
		private void UpdateDeviceList()
		{
			// Rows are reused by index and only cells whose text or font differ are written;
			// BeginUpdate runs once, on the first real change, and doLVUpdate records it so
			// EndUpdate and the grid and control refresh run only then. deviceCounter is the next
			// row to fill and, at the end, the number of rows to keep.
			int deviceCounter = 0;
			bool doLVUpdate=false;
			
			Font fontOld;
			fontOld = lvDevices.Font;
			// The italic Font is created once and kept, so the Font checks further down, which
			// compare by reference, match it.
			if (fontItalic == null)
				fontItalic = new Font(fontOld.Name, fontOld.Size, FontStyle.Italic);

			// Captured before rows are rewritten, since after sorting the selected row index may
			// hold another device; it is found again by MAC below.
			DeviceSettings selectedDevice = GetSelectedDeviceSettings();

			//Sort
			ArrayList sortedDevices = new ArrayList(monitor.Devices);
			// Sorts a copy, so monitor.Devices keeps its own order.
			sortedDevices.Sort(new ColumnSorter(sortingColumn));

			foreach(DeviceSettings dev in sortedDevices)
			{
				ListViewItem lvItem;

				if (lvDevices.Items.Count <= deviceCounter)
				{
					if (!doLVUpdate)
					{
						doLVUpdate=true;
						lvDevices.BeginUpdate();
					}
					// New rows get the name plus five empty subitems, six cells for six columns,
					// so indexes 1 to 5 below exist.
					lvItem = lvDevices.Items.Add(dev.Name);
					// Needed for the per-cell italic fonts to show; otherwise every cell takes the
					// item's style.
					lvItem.UseItemStyleForSubItems=false;
					for (int subItemCounter = 0; subItemCounter < 5; subItemCounter++)
					{
						lvItem.SubItems.Add("");
					}
				}
				else
				{
					lvItem = lvDevices.Items[deviceCounter];
				}

				//Columns
				//Name
				if (dev.Name.Equals("*"))
				{
					if (lvItem.SubItems[0].Text != "Unknown")
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[0].Text = "Unknown";
					}
					if (lvItem.SubItems[0].Font!=fontItalic)
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[0].Font=fontItalic;
					}
				}
				else
				{
					if (lvItem.SubItems[0].Text != dev.Name)
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[0].Text = dev.Name;
					}
					if (lvItem.SubItems[0].Font!=fontOld)
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[0].Font=fontOld;
					}
				}
				//IP address
				if (dev is ReceivedSettings)
				{
					// Only ReceivedSettings carry a current IP; other devices show Unknown in
					// italics.
					if (lvItem.SubItems[1].Text != ((ReceivedSettings)dev).CurrentIP.ToString())
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[1].Text = ((ReceivedSettings)dev).CurrentIP.ToString();
					}
					if (lvItem.SubItems[1].Font!=fontOld)
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[1].Font=fontOld;
					}
				}
				else
				{
					if (lvItem.SubItems[1].Text != "Unknown")
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[1].Text = "Unknown";
					}
					if (lvItem.SubItems[1].Font!=fontItalic)
					{
						if (!doLVUpdate)
						{
							doLVUpdate=true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[1].Font=fontItalic;
					}
				}
				//MAC address
				if (lvItem.SubItems[2].Text != dev.MAC.ToString())
				{
					if (!doLVUpdate)
					{
						doLVUpdate=true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[2].Text = dev.MAC.ToString();
				}
				//model
				if (lvItem.SubItems[3].Text != dev.Model)
				{
					if (!doLVUpdate)
					{
						doLVUpdate=true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[3].Text = dev.Model;
				}
				//serial
				if (lvItem.SubItems[4].Text != dev.SerialNumber)
				{
					if (!doLVUpdate)
					{
						doLVUpdate=true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[4].Text = dev.SerialNumber;
				}
				//ident LED
				string identVal= "";
				// 5 sec wins over On when both hold; neither leaves the cell empty.
				if (dev.TempIdentifyActive) identVal = "5 sec";
				else if (dev.IdentifyOn) identVal = "On";
				if (lvItem.SubItems[5].Text != identVal)
				{
					if (!doLVUpdate)
					{
						doLVUpdate=true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[5].Text = identVal;
				}
				//set tag for settings
				lvItem.Tag = dev;

				// The Tag above is written on every pass without counting as a visible change, so
				// each row points at the device object that actions read.
				deviceCounter+=1;
			}
			//Remove extra items
			while (lvDevices.Items.Count > deviceCounter)
			{
				if (!doLVUpdate)
				{
					doLVUpdate=true;
					lvDevices.BeginUpdate();
				}
				// Always removes at deviceCounter, so surplus rows drop from the end one at a
				// time.
				lvDevices.Items.RemoveAt(deviceCounter);
			}
			if (selectedDevice != null)
			{
				foreach (ListViewItem item in lvDevices.Items)
				{
					// Matching is by MAC string rather than by reference, stopping at the first
					// hit.
					if (item.Tag is DeviceSettings && ((DeviceSettings)item.Tag).MAC.ToString().Equals(selectedDevice.MAC.ToString()))
					{
						if (!item.Selected)
						{
							if (!doLVUpdate)
							{
								doLVUpdate=true;
								lvDevices.BeginUpdate();
							}
							item.Selected = true;
						}
						break;
					}
				}
			}

			// With nothing selected the first row is selected, so a non-empty list ends with a
			// selection and the grid gets a device.
			if ((lvDevices.Items.Count > 0) && (lvDevices.SelectedItems.Count == 0) && (!(lvDevices.Items[0].Selected)))
			{
				if (!doLVUpdate)
				{
					doLVUpdate=true;
					lvDevices.BeginUpdate();
				}
				lvDevices.Items[0].Selected = true;
			}

			// Make changes visible
			if (doLVUpdate)
			{
				lvDevices.EndUpdate();
				// Skipped when nothing changed, so refreshes and ticks with no differences cause
				// no grid reload.
				UpdatePropGrid();
				UpdateControls();
			}
		}
		#endregion

		/// <summary>
		/// Event handler for timer that delays a device list refresh 
		/// (after you sent the new settings, you would like to see it in the dlg right away
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrUpdateAfterSend_Tick(object sender, System.EventArgs e)
		{
			// Stopping inside the tick makes the timer fire once per start.
			RefreshDevices();
			tmrUpdateAfterSend.Stop();
		}

		/// <summary>
		/// Event handler for About menu click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			// Shows this GUI's VersionInfo.Version beside the discovery library's.
			MessageBox.Show(this, "Agilent Synthetic Instrument Finder\r\n\r\nGUI Version:\t\t" + VersionInfo.Version + "\r\n" + 
				"Device Finder Version:\t" + Agilent.Synthetic.DeviceDiscovery.VersionInfo.Version, "About Sythetic Instrument Finder", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Handles the manual dialog (each click a manual device is added)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnAddDeviceManually_Click(object sender, System.EventArgs e)
		{
			// No list update is made here.
			monitor.AddManual();
		}

		/// <summary>
		/// GUI event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleError(object sender, Agilent.Synthetic.DeviceDiscovery.ErrorEventArgs e)
		{
			// The Level's text is passed as the category; the queue writes into sbpErrors with
			// icons.
			statusBarErrorQueue.AddError(sender, e.Level.ToString(), e.Message);
		}

		#region Context Menu functions
		/// <summary>
		/// Update the device list context menu before it's shown
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuDeviceMenu_Popup(object sender, System.EventArgs e)
		{
			// Rebuilt on every popup so items match the current selection; with no selection the
			// menu opens empty.
			mnuDeviceMenu.MenuItems.Clear();

			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				//5 second identify
				MenuItem mnuItem = new MenuItem("&5 Second Identify");
				// Menu items copy the buttons' enabled states, so the same temporary-identify
				// lockout applies.
				mnuItem.Enabled = btnTempIdent.Enabled;
				mnuItem.Click += new System.EventHandler(this.btnTempIdent_Click);
				mnuDeviceMenu.MenuItems.Add(mnuItem);
				
				//toggle ident LED
				mnuItem = new MenuItem((dSettings.IdentifyOn)?"Turn &Identify LED Off":"Turn &Identify LED On");
				mnuItem.Enabled = btnToggleIdent.Enabled;
				mnuItem.Click += new System.EventHandler(this.btnToggleIdent_Click);
				mnuDeviceMenu.MenuItems.Add(mnuItem);
				
				//VISA specific handlins
				
				if (dSettings is ReceivedSettings)
				{
					bool commandAdded=false;
					ReceivedSettings rDevice = (ReceivedSettings)dSettings;
					// Separators go before and after the model's shell commands only when at least
					// one exists.
					foreach (VISAShellCommand command in VISAShellCommands.ShellCommands(dSettings.Model))
					{
						if (!commandAdded)
						{
							commandAdded = true;
							//seperator
							mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
						}
						MenuItem subMenuItem = new MenuItem(command.Action);
						// Each handler is bound to the IP and model as they are when the menu
						// opens.
						subMenuItem.Click += command.ExecuteDelegate(rDevice.CurrentIP.ToString(), rDevice.Model);
						mnuDeviceMenu.MenuItems.Add(subMenuItem);
					}
					if (commandAdded)
					{
							//seperator
						mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
					}

					//Copy VISA to clipboard
					{
						MenuItem subMenuItem = new MenuItem("&Copy VISA Address to Clipboard (IP Address)");
						subMenuItem.Click += new System.EventHandler(mnuCopyVISAIP_Click);
						mnuDeviceMenu.MenuItems.Add(subMenuItem);
						

						//Copy VISA to clipboard
						{
							MenuItem subMenuItemHN = new MenuItem("&Copy VISA Address to Clipboard (Hostname)");
							subMenuItemHN.Click += new System.EventHandler(mnuCopyVISAHostname_Click);
							mnuDeviceMenu.MenuItems.Add(subMenuItemHN);
						}
						
					}
				}
				//Only for Manual items
				if (dSettings is ManualSettings)
				{
					// Remove is offered only for manual devices, matching what
					// RemoveSelectedDevice accepts.
					mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
					MenuItem mnuItemR = new MenuItem("&Remove Device");
					mnuItemR.Click += new System.EventHandler(this.mnuRemove_Click);
					mnuDeviceMenu.MenuItems.Add(mnuItemR);
				}
			}
		}

		/// <summary>
		/// Removes the current device
		/// </summary>
		private void RemoveSelectedDevice()
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				//only for manual settings
				if (dSettings is ManualSettings)
				{
					// Other device kinds are ignored, so Delete on a discovered device does
					// nothing.
					monitor.RemoveManual((ManualSettings)dSettings);
				}
			}
		}

		/// <summary>
		/// Keyboard handler for the Device Listview
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvDevices_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Delete removes a manual device, F5 refreshes and Space starts a 5000 ms identify;
			// Space leaves the identify buttons enabled, unlike btnTempIdent_Click.
			if (e.KeyCode == Keys.Delete)
			{
				RemoveSelectedDevice();
			}
			else
				if (e.KeyCode == Keys.F5)
				{
					RefreshDevices();
				}
				else
					if(e.KeyCode == Keys.Space)
					{
						DeviceSettings dSettings = GetSelectedDeviceSettings();
						if (dSettings!=null) 
						{ 
							dSettings.TempIdentify(5000);
						}
					}
		}
		/// <summary>
		/// Event handler to remove a device from the device list.  Available only for manually added devices
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuRemove_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedDevice();
		}

		/// <summary>
		/// Event handler for copy VISA string to clipboard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuCopyVISAIP_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				//only for received settings
				if (dSettings is ReceivedSettings)
				{
					string ip = ((ReceivedSettings)dSettings).CurrentIP.ToString();
					string visaString = "TCPIP0::" + ip + "::inst0::instr";
					Clipboard.SetDataObject(visaString, true);
				}
			}
		}
		
	
		/// <summary>
		/// Event handler for copy VISA hostname string to clipboard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuCopyVISAHostname_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				//only for received settings
				if (dSettings is ReceivedSettings)
				{
					string std_hostname = ((ReceivedSettings)dSettings).CurrentHostname;
					// Same format with the hostname in place of the IP.
					string visaString_hostname = "TCPIP0::" + std_hostname + "::inst0::instr";
					Clipboard.SetDataObject(visaString_hostname, true);
				}
			}
		}

		#endregion

		#region Identify Override Stuff
		private System.Windows.Forms.ImageList imgIcons;

		/// <summary>
		/// Flipped on each blink tick.
		/// </summary>
		private bool identLEDOn = true;
		private System.Windows.Forms.Timer tmrIdentBlink;
		
		private void tmrIdentBlink_Tick(object sender, System.EventArgs e)
		{
			// Stopping and restarting applies the new Interval from the next tick: 250 ms after
			// turning on and 750 ms after turning off, so one blink cycle lasts 1000 ms.
			tmrIdentBlink.Stop();
			//Toggle the icon & blink rate
			identLEDOn = !identLEDOn;
			if (identLEDOn)
			{
				tmrIdentBlink.Interval = 250;
			}
			else
			{
				tmrIdentBlink.Interval = 750;
			}
			tmrIdentBlink.Start();
			// Each tick redraws the list, which also refreshes the grid and buttons when anything
			// changed.
			UpdateDeviceList();
		}
		#endregion

		private void btnTempIdent_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			if (dSettings != null)
			{
				dSettings.TempIdentify(5000);
				// Disabled at once rather than waiting for UpdateControls to see
				// TempIdentifyActive; they come back when a later UpdateControls finds it false.
				btnTempIdent.Enabled = false;
				btnToggleIdent.Enabled = false;
			}		
		}

		private void lvDevices_Click(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();

			if (dSettings != null) 
			{
				// Ctrl+click toggles the LED and Alt+click starts a 5000 ms identify; neither
				// redraws the list or buttons here, so the change shows at the next
				// UpdateDeviceList.
				if((ModifierKeys & Keys.Control) == Keys.Control)
				{
					// Toggle identify
					dSettings.IdentifyOn = !dSettings.IdentifyOn;
				}
				else if((ModifierKeys & Keys.Alt) == Keys.Alt)
				{
					// Identify for 5 seconds
					dSettings.TempIdentify(5000);
				}
			}
		}

		/// <summary>
		/// Double click on an entry in the device list launches a program (if possible and has one)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvDevices_DoubleClick(object sender, System.EventArgs e)
		{
			DeviceSettings dSettings = GetSelectedDeviceSettings();
			// Any exception from looking up or running the model's default command is discarded,
			// so a failed double click shows nothing.
			try
			{
				if (dSettings != null)
				{
					//only for received settings
					if (dSettings is ReceivedSettings)
					{
						ReceivedSettings rDevice = (ReceivedSettings)dSettings;
						// Runs the model's default shell command with the device's IP and model,
						// as the context menu entries do.
						VISAShellCommand c = VISAShellCommands.DefaultCommand(rDevice.Model);
						EventHandler ev = c.ExecuteDelegate(rDevice.CurrentIP.ToString(), rDevice.Model);
						ev(this, System.EventArgs.Empty);
					}
				}
			}
			catch(Exception)
			{
			}
		}
		
	}
}
