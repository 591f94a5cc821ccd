/*
 * Gathers native declarations for ICMP echo requests and for user32 window queries, message hooks,
 * window-procedure replacement and window device contexts. RECT converts between the native
 * edge-based rectangle and System.Drawing.Rectangle. WMConst supplies 1 and 0 as IntPtr values.
 * The hook and subclassing delegates define the signatures that native code calls back into.
 */
using System;
using System.Runtime.InteropServices;//dll import
using System.Text;//StringBuilder
using System.Collections;//arraylist, hashtable
using System.Drawing;//point, color, rectangle
using System.Windows.Forms;//control

namespace Agilent.SyntheticGUI.CustomControls
{
	public class WMConst {
		public static IntPtr TRUE = new IntPtr(1);
		public static IntPtr FALSE = new IntPtr(0);
	}

	/// <summary>
	/// Sequential layout keeps the four edges in native order, so the struct can be passed by ref
	/// to user32. Right and Bottom are edges, not sizes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
		public struct RECT {
		public int Left, Top, Right, Bottom;

		public Rectangle Rect {
			get {
				// Subtracts edges to get a size: Left 10, Right 110 gives Width 100.
				return new Rectangle(Left, Top, Right - Left, Bottom - Top);
			}
		}

		public static RECT FromRectangle(Rectangle rect) {
			// Adds the size back to get edges: Rectangle(10, 20, 100, 50) becomes RECT(10, 20,
			// 110, 70).
			return new RECT(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public RECT(int left, int top, int right, int bottom) {
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}
	}//struct

	public class Win32 {
		#region ICMP
		// http://support.microsoft.com/support/kb/articles/Q192/6/98.ASP
		// http://www.codeproject.com/cs/internet/ping.asp

		[StructLayout(LayoutKind.Sequential)]
			public struct ICMP_OPTIONS {
			public Byte Ttl;
			public Byte Tos;
			public Byte Flags;
			public Byte OptionsSize;
			public IntPtr OptionsData;
		}

		[StructLayout(LayoutKind.Sequential)]
			public struct ICMP_ECHO_REPLY {
			public Int32 Address;
			public Int32  Status;
			public Int32  RoundTripTime;
			public Int16  DataSize;
			public Int16  Reserved;
			public IntPtr DataPtr;
			public ICMP_OPTIONS Options;
			/// <summary>
			/// The reply text is marshalled as an inline fixed buffer of 250 characters, which
			/// makes this struct a fixed size to pass as replySize.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=250)]
			public String Data;
		}

		[DllImport("icmp.dll", SetLastError = true)]
		public static extern IntPtr IcmpCreateFile();

		[DllImport("icmp.dll", SetLastError = true)]
		public static extern bool IcmpCloseHandle(IntPtr handle);

		/// <summary>
		/// Sends one echo to an address given as a 32-bit integer. It waits up to timeout
		/// milliseconds and fills replyBuffer; a return of zero means no reply was stored.
		/// </summary>
		[DllImport("icmp.dll", SetLastError = true)]
		public static extern Int32 IcmpSendEcho(
			IntPtr icmpHandle, 
			Int32 destinationAddress,
			String requestData, 
			Int32 requestSize, 
			ref ICMP_OPTIONS requestOptions, 
			ref ICMP_ECHO_REPLY replyBuffer, 
			Int32 replySize, 
			Int32 timeout
			);
		#endregion	// ICMP

		#region Windows Functions
		/// <summary>
		/// Copies at most maxCount characters of the window's class name into className and returns
		/// how many were written.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(IntPtr hwnd, char[] className, int maxCount);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetWindow(IntPtr hwnd, int uCmd);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern int GetClientRect(IntPtr hwnd, ref RECT lpRect);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern bool InvalidateRect(IntPtr hwnd, ref RECT rect, bool bErase);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern bool ValidateRect(IntPtr hwnd, ref RECT rect);
		#endregion	// Windows Functions

		#region Window Hook related stuff
		// Named forms of the values in WndMethodInterop.cs, as constants for switch cases
		public const int WH_CALLWNDPROC = (int)WH.whCallWndProc;
		public const int HC_ACTION = 0;
		public const int GWL_WNDPROC = (int)GWL.gwlWndProc;
		public const int WM_NCPAINT = (int)WM.wmNCPaint;
		public const int WM_PRINT = (int)WM.wmPrint;

		/// <summary>
		/// Matches the callback shape for WH_CALLWNDPROC hooks, with the message data passed by
		/// reference as a CWPSTRUCT.
		/// </summary>
		public delegate int HookProc(int code, IntPtr wparam, ref CWPSTRUCT cwp);

		/// <summary>
		/// The field order must stay as declared, because sequential layout maps each field onto
		/// the native message record by position.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CWPSTRUCT
		{
			public IntPtr lparam;
			public IntPtr wparam;
			public int message;
			public IntPtr hwnd;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern bool GetWindowRect(IntPtr hWnd, [In,Out] ref RECT rect);

		/// <summary>
		/// Installs the hook and returns its handle for CallNextHookEx and UnhookWindowsHookEx. The
		/// caller must keep the HookProc delegate referenced for as long as the hook is installed,
		/// or the collector may free it while native code still calls it.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetWindowsHookEx(int type, HookProc hook, IntPtr instance, int threadID);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern int CallWindowProc(IntPtr wndProc, IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		[DllImport("user32", CharSet = CharSet.Auto)]	// Winows Hook functions
		public static extern bool UnhookWindowsHookEx(IntPtr hookHandle);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

		[DllImport("user32", CharSet = CharSet.Auto)]// Winows Hook functions
		public static extern int CallNextHookEx(IntPtr hookHandle, int code, IntPtr wparam, ref CWPSTRUCT cwp);
		#endregion

		#region Window subclassing
		public delegate int MyWndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		/// <summary>
		/// With GWL_WNDPROC this replaces the window procedure and returns the previous one, which
		/// CallWindowProc needs in order to pass messages on. The MyWndProc delegate must stay
		/// referenced for the same reason as a hook delegate.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)] 
		public static extern IntPtr SetWindowLong(IntPtr hwnd, int index, MyWndProc my);
		#endregion	// Window subclassing

		#region Windows Drawing
		/// <summary>
		/// Returns a device context for the whole window, non-client area included; each one
		/// obtained must be given back through ReleaseDC.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetWindowDC(IntPtr handle);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int ReleaseDC(IntPtr handle, IntPtr hdc);
		#endregion	// Windows Drawing
	}//class

	// Win class name constants	:|
	public class WindowsClassNames {
		/// <summary>
		/// Holds a window class name string, in the form GetClassName reports it.
		/// </summary>
		public const string Menu = "#32768";
	}
}
