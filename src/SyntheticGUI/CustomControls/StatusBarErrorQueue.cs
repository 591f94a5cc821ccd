using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// Shows queued status messages one at a time in a single status bar panel, with a level icon
	/// and a timer for how long each one stays.
	/// </summary>
	public class StatusBarErrorQueue : System.ComponentModel.Component
	{
		/// <summary>
		/// error levels
		/// </summary>
		public enum ErrorLevel { Info, Warning, Error, Fatal };
		private string idleMessage = "";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imgErrorIcons;
		private System.Timers.Timer tmrErrorShort;
		private System.Timers.Timer tmrErrorLong;

		private System.Windows.Forms.StatusBarPanel sbPanel = null;
		[DefaultValue(null)]
		public System.Windows.Forms.StatusBarPanel StatusBarPanel {
			get { return sbPanel; }
			set { sbPanel = value; }
		}

		private bool useIcons = true;
		[DefaultValue(true)]
		public bool UseIcons {
			get { return useIcons; }
			set { useIcons = value; }
		}

		/// <summary>
		/// Holds waiting messages; currentError is the one shown now, or null while the idle
		/// message shows.
		/// </summary>
		private Queue errorQueue = new Queue();
		private ErrorInfo currentError = null;

		public class ErrorInfo {
			private object sender;
			private ErrorLevel level;
			private string errorText;

			public ErrorInfo(object sender, ErrorLevel level, string message) {
				this.sender = sender;
				this.level = level;
				this.errorText = message;
			}

			public ErrorInfo(object sender, string level, string message) {
				this.sender = sender;
				this.level = LevelFromString(level);
				this.errorText = message;
			}

			/// <summary>
			/// Matching ignores case; any unknown text maps to Error. A null level throws.
			/// </summary>
			public static ErrorLevel LevelFromString(string level) {
				switch (level.ToLower()) {
					case "info":
						return ErrorLevel.Info;
					case "warning":
						return ErrorLevel.Warning;
					case "fatal":
						return ErrorLevel.Fatal;
					case "error":
					default:
						return ErrorLevel.Error;
				}
			}

			public object Sender {
				get { return this.sender; }
			}

			public ErrorLevel Level {
				get { return this.level; }
			}

			public string Message {
				get { return errorText; }
			}

			/// <summary>
			/// Two messages are equal when sender, level and text are all equal; a null sender or
			/// message throws here.
			/// </summary>
			public override bool Equals(object obj) {
				if (obj is ErrorInfo) {
					ErrorInfo other = (ErrorInfo)obj;
					return sender.Equals(other.Sender) &&
						level.Equals(other.Level) &&
						errorText.Equals(other.Message);
				} else {
					return base.Equals (obj);
				}
			}

			public override int GetHashCode () {
				return sender.GetHashCode() + level.GetHashCode() + errorText.GetHashCode();
			}
		}

		public StatusBarErrorQueue() {
			InitializeComponent();
		}

		/// <summary>
		/// clear the queue of error messages
		/// </summary>
		public void Clear() {
			errorQueue.Clear();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				tmrErrorShort.Dispose();
				tmrErrorLong.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StatusBarErrorQueue));
			this.tmrErrorShort = new System.Timers.Timer();
			this.tmrErrorLong = new System.Timers.Timer();
			this.imgErrorIcons = new System.Windows.Forms.ImageList(this.components);
			// 
			// tmrErrorShort
			// 
			this.tmrErrorShort.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrErrorShort_Elapsed);
			// 
			// tmrErrorLong
			// 
			this.tmrErrorLong.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrErrorLong_Elapsed);
			// 
			// imgErrorIcons
			// 
			this.imgErrorIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imgErrorIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imgErrorIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgErrorIcons.ImageStream")));
			this.imgErrorIcons.TransparentColor = System.Drawing.Color.Transparent;

		}
		#endregion

		/// <summary>
		/// Add an error to the end of the queue of messages to be displayed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="level"></param>
		/// <param name="message"></param>
		public void AddError( object sender, ErrorLevel level, string message ) {
			AddError(new ErrorInfo(sender, level, message));
		}

		/// <summary>
		/// Add an error to the end of the queue of messages to be displayed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="level">info, error, warning, or fatal</param>
		/// <param name="message"></param>
		public void AddError( object sender, string level, string message ) {
			AddError(new ErrorInfo(sender, ErrorInfo.LevelFromString(level), message));
		}

		public void AddError( ErrorInfo ee ) {
			if (errorQueue.Count == 0) {
				// A message equal to the one on screen is shown again at once, which restarts its
				// timers, rather than queued behind it.
				if (ee.Equals (currentError) || currentError == null) {
					// nothing else is waiting: show it now
					SetCurrentError(ee);
					return;
				}
			}

			errorQueue.Enqueue(ee);
			// A Fatal message starts no timers: the next message replaces it
			if (currentError != null && currentError.Level == ErrorLevel.Fatal) {
				SetCurrentError((ErrorInfo)errorQueue.Dequeue());
			}
		}

		#region Show Current Error
		/// <summary>
		/// Icons are only set when the panel belongs to a CustomStatusBar; other status bars show
		/// text only.
		/// </summary>
		private void SetIcon(Image icon) {
			if (useIcons && sbPanel != null && sbPanel.Parent != null &&
				sbPanel.Parent is CustomStatusBar) {

				((CustomStatusBar)sbPanel.Parent).SetIcon(sbPanel, icon);
			}
		}

		private void SetText(string text) {
			if (sbPanel != null) {
				// Line breaks become spaces and runs of spaces shrink to one, so the text stays on
				// a single line. A null text throws.
				string temp = text.Replace("\n", " ").Replace("\r", " ");
				while (temp.IndexOf("  ") != -1)
					temp = temp.Replace("  ", " ");
				sbPanel.Text = temp;
			}
		}

		private void SetCurrentError(ErrorInfo ee) {
			currentError = ee;

			if (ee == null) {
				SetText (IdleMessage);
				SetIcon (null);
				return;
			}

			// The icon list needs at least 3 images; with fewer, only the text is set and no timer
			// starts.
			if (imgErrorIcons.Images.Count >= 3) {
				// The timers' events run on the status bar's thread, as the window's AddError does
				if (sbPanel != null) {
					tmrErrorShort.SynchronizingObject = tmrErrorLong.SynchronizingObject = sbPanel.Parent;
				}
				switch (ee.Level) {
					case ErrorLevel.Info:
						SetIcon (imgErrorIcons.Images[2]);
						this.tmrErrorShort.Interval = 500.0;
						this.tmrErrorLong.Interval = 3000.0;
						this.tmrErrorShort.Start ();
						this.tmrErrorLong.Start ();
						break;
					case ErrorLevel.Error:
						SetIcon (imgErrorIcons.Images[1]);
						this.tmrErrorShort.Interval = 5000.0;
						this.tmrErrorLong.Interval = 15000.0;
						this.tmrErrorShort.Start ();
						this.tmrErrorLong.Start ();
						break;
					// A Fatal message starts no timers, so it stays until a later AddError
					// replaces it.
					case ErrorLevel.Fatal:
						SetIcon (imgErrorIcons.Images[1]);
						break;
					// Warning lands here: at least 0.5 s on screen and at most 6 s.
					default:
						SetIcon (imgErrorIcons.Images[0]);
						this.tmrErrorShort.Interval = 500.0;
						this.tmrErrorLong.Interval = 6000.0;
						this.tmrErrorShort.Start ();
						this.tmrErrorLong.Start ();
						break;
				}
			}

			SetText (ee.Message);
		}

		/// <summary>
		/// System.Timers events run on the status bar's thread once the bar has a handle.
		/// </summary>
		private void tmrErrorShort_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			// the minimum display time has elapsed: show the next
			// queued message, or check again soon
			if (errorQueue.Count != 0) {
				tmrErrorShort.Stop ();
				tmrErrorLong.Stop ();
				SetCurrentError ((ErrorInfo)errorQueue.Dequeue());
			} else {
				// Polls the queue every 100 ms until the long timer ends the message.
				tmrErrorShort.Interval = 100;
			}
		}

		/// <summary>
		/// Ends the message at its full display time: the next queued message is shown, or the idle
		/// message.
		/// </summary>
		private void tmrErrorLong_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			// the message has been shown long enough: show the next
			// queued message or return to the idle message
			tmrErrorShort.Stop ();
			tmrErrorLong.Stop ();
			if (errorQueue.Count != 0) {
				SetCurrentError ((ErrorInfo)errorQueue.Dequeue());
			} else {
				SetCurrentError(null);
			}
		}
		#endregion	// Show Current Error

		public string IdleMessage {
			get { return idleMessage; }
			set {
				this.idleMessage = value;
				// The new idle text is only shown at once when no message is on screen.
				if ( currentError == null ) {
					SetCurrentError(null);
					if ( sbPanel != null && sbPanel.Parent != null )
						sbPanel.Parent.Refresh();
				}
			}
		}
	}//class
}
