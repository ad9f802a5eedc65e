/*
 * Declares the user32 and gdi32 functions used for screen capture, and the structures they fill or
 * take. Each handle these calls hand out must be given back: GetDC pairs with ReleaseDC,
 * CreateCompatibleDC with DeleteDC, and CreateCompatibleBitmap with DeleteObject. BitBlt copies
 * pixels between two device contexts.
 */
using System;
using System.Runtime.InteropServices;

namespace capit {
	/// <summary>
	/// The Windows API that the capture code calls.
	/// </summary>
	public static class WinAPI {
		/// <summary>
		/// GetSystemMetrics returns the primary screen's width for SM_CXSCREEN and its height for
		/// SM_CYSCREEN, in pixels.
		/// </summary>
		public enum SystemMetric {
			SM_CXSCREEN = 0,
			SM_CYSCREEN = 1
		}

		[DllImport("user32.dll")]
		public static extern IntPtr SetCapture(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		/// <summary>
		/// GetMessage blocks until a message arrives and then fills lpMsg. It returns 0 for WM_QUIT
		/// and -1 on error, so a nonzero result alone does not mean a message was read.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetMessage([In, Out] MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

		[DllImport("user32.dll")]
		public static extern IntPtr WindowFromPoint(POINT Point);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>
		/// HandleRef keeps its managed owner alive until the call returns. lpRect receives screen
		/// coordinates, with Right and Bottom exclusive.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);

		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(SystemMetric smIndex);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
	}

	/// <summary>
	/// A window message as GetMessage fills it (Windows x64 layout).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class MSG {
		/// <summary>
		/// MSG is a class, so it is passed by pointer, and [In, Out] on GetMessage copies the
		/// filled fields back. Sequential layout copies the fields in declaration order, so their
		/// order and sizes must match the native struct.
		/// </summary>
		public IntPtr hwnd;
		public uint message;
		public ulong wParam;
		public long lParam;
		public uint time;
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct POINT {
		public int X;
		public int Y;

		public POINT(int x, int y) {
			X = x;
			Y = y;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT {
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		/// <summary>
		/// Right and Bottom lie one past the last pixel, so Left 10 and Right 110 give a Width of
		/// 100.
		/// </summary>
		public int Width { get { return Right - Left; } }
		public int Height { get { return Bottom - Top; } }
	}

	public enum TernaryRasterOperations : uint {
		SRCCOPY = 0x00CC0020
	}

	public class Win32 {
		[StructLayout(LayoutKind.Sequential)]
		public struct CopyDataStruct {
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}
	}
}
