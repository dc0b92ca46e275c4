using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using CefSharp;

using log4net;

namespace Lornetec.Dms.CefDialogs
{
	/// <summary>
	/// CEF life-span handler that keeps browser-spawned popup windows above
	/// a <c>TopMost</c> dialog host by promoting each popup window while it is open.
	/// </summary>
	public sealed class TopMostPopupLifeSpanHandler : ILifeSpanHandler
	{
		static readonly ILog sLog = LogManager.GetLogger(typeof(TopMostPopupLifeSpanHandler));

		static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

		/// <summary>
		/// <c>TopMost</c> toggle.
		/// Receives the window handle and the desired mode; returns whether the
		/// operation succeeded.
		/// </summary>
		private readonly Func<IntPtr, bool, bool> mSetTopMost;

		/// <summary>
		/// CEF browser identifier → window handle, for popups currently open.
		/// </summary>
		private readonly Object mPopupsLock = new Object();
		private readonly Dictionary<Int32, IntPtr> mTopMostPopups = new Dictionary<Int32, IntPtr>();

		internal TopMostPopupLifeSpanHandler(Func<IntPtr, bool, bool> setTopMost)
		{
			mSetTopMost = setTopMost;
		}

		/// <summary>Uses the Win32 <c>SetWindowPos</c> toggle.</summary>
		internal TopMostPopupLifeSpanHandler() : this(SetWindowTopMost)
		{
		}

		public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, String targetUrl, String targetFrameName,
			WindowOpenDisposition targetDisposition, Boolean userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
			IBrowserSettings browserSettings, ref Boolean noJavascriptAccess, out IWebBrowser newBrowser)
		{
			newBrowser = null;
			// Returning false with a null browser lets CEF create the popup itself, which later
			// reaches OnAfterCreated.
			return false;
		}

		public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
			if (!browser.IsPopup) { return; }

			var host = browser.GetHost();
			IntPtr hWnd = host?.GetWindowHandle() ?? IntPtr.Zero;
			if (hWnd == IntPtr.Zero)
			{
				sLog.Warn("CEF popup created without a window handle; cannot lift above the TopMost host.");
				return;
			}

			// A popup whose promotion fails is not tracked, so DemoteOpenPopups never touches a
			// window that was never made topmost.
			if (!mSetTopMost(hWnd, true)) { return; }

			lock (mPopupsLock)
			{
				// Keyed by browser identifier, so a repeated create for the same browser
				// overwrites instead of adding a duplicate.
				mTopMostPopups[browser.Identifier] = hWnd;
			}
		}

		public Boolean DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
			// False lets the close proceed normally, so OnBeforeClose runs and drops the entry.
			return false;
		}

		public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
			if (!browser.IsPopup) { return; }

			lock (mPopupsLock)
			{
				// Removing an identifier that was never recorded, or was already cleared by
				// DemoteOpenPopups, is a no-op.
				mTopMostPopups.Remove(browser.Identifier);
			}
		}

		/// <summary>
		/// Returns every open popup to normal z-order.
		/// </summary>
		public void DemoteOpenPopups()
		{
			IntPtr[] handles;
			// Handles are copied and the map cleared under the lock, but the Win32 calls run
			// outside it, so a popup closing concurrently cannot block on SetWindowPos.
			lock (mPopupsLock)
			{
				handles = new IntPtr[mTopMostPopups.Count];
				mTopMostPopups.Values.CopyTo(handles, 0);
				mTopMostPopups.Clear();
			}

			foreach (IntPtr hWnd in handles)
			{
				// The result is ignored; the map is already cleared, so a failed demotion is not
				// retried.
				mSetTopMost(hWnd, false);
			}
		}

		private static Boolean SetWindowTopMost(IntPtr hWnd, Boolean topMost)
		{
			// Apply the change to the root window when there is one.
			IntPtr root = GetAncestor(hWnd, GA_ROOT);
			// GetAncestor returns zero when it has no root, in which case the handle as given is
			// used.
			if (root != IntPtr.Zero) { hWnd = root; }

			Boolean ok = SetWindowPos(hWnd, topMost ? HWND_TOPMOST : HWND_NOTOPMOST,
				0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
			if (!ok)
			{
				sLog.Warn(String.Format(
					"SetWindowPos({0}) failed for popup 0x{1:X}, error {2}.",
					topMost ? "topmost" : "notopmost", hWnd, Marshal.GetLastWin32Error()));
			}
			else
			{
				sLog.Debug(String.Format(
					"SetWindowPos({0}) applied to popup 0x{1:X}.",
					topMost ? "topmost" : "notopmost", hWnd));
			}
			return ok;
		}

		private const uint GA_ROOT = 2;

		private const UInt32 SWP_NOSIZE = 0x0001;
		private const UInt32 SWP_NOMOVE = 0x0002;
		private const UInt32 SWP_NOACTIVATE = 0x0010;

		[DllImport("user32.dll", SetLastError = true)]
		private static extern Boolean SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
			Int32 x, Int32 y, Int32 cx, Int32 cy, UInt32 flags);

		[DllImport("user32.dll")]
		private static extern IntPtr GetAncestor(IntPtr hWnd, UInt32 flags);
	}
}
