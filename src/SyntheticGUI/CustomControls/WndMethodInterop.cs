using System;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// Field order and types follow the Win32 WINDOWPOS layout, so do not reorder them when
	/// marshalling.
	/// </summary>
	internal struct WINDOWPOS
	{
		public IntPtr	hwnd;
		public IntPtr	hwndInsertAfter;
		public int	x;
		public int	y;
		public int	cx;
		public int	cy;
		public int	flags;
	}

	/// <summary>
	/// The three rectangles come first and in this order to match the Win32 NCCALCSIZE_PARAMS
	/// layout; lpPos points to a WINDOWPOS.
	/// </summary>
	internal struct NCCALCSIZE_PARAMS
	{
		public RECT 	rectProposed;
		public RECT 	rectBeforeMove;
		public RECT 	rectClientBeforeMove;
		public IntPtr 	lpPos;
	}

    public enum WindowsMetrics
    {
        SM_CXVSCROLL = 2,
        SM_CXEDGE = 45,
        SM_CYEDGE = 46
    }

	// A collection of constants in order 
	//	to simulate Win32 constants:

	public enum WM 
	{
		wmPrint				=	0x0317,
		wmMouseMove			=	0x0200,
		wmSysCommand		=	0x0112,
		wmNCHitTest			=	0x0084,
		wmNCPaint			=	0x0085,
		wmWindowPosChanging	=	0x0046,
		wmWindowPosChanged	=	0x0047,  
		wmCaptureChanged	=	0x0215,
		wmSetCursor			=	0x0020,
		wmNCLButtonDblClick	=	0x00A3,
		wmNCCalcSize		=	0x0083, 
		wmCreate			=	0x0001,
		wmSize				=	0x0005,
		wmPaint				=	0x000F,
        wmEraseBackground   =   0x0014
	};

	public enum WH
	{
		whCallWndProc		=	4
	};

	public enum GWL
	{
		/// <summary>
		/// Negative on purpose, matching the Win32 index for the window procedure.
		/// </summary>
		gwlWndProc			=	-4
	};

	public enum GW
	{
		gwHWndFirst			=	0,
		gwHWndLast			=	1,
		gwHWndNext			=	2,
		gwHWndPrev			=	3,
		gwOwner				=	4,
		gwChild				=	5
	};

}
