using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// A class that manages a global low level keyboard hook
    /// </summary>
    internal class globalKeyboardHook
    {
        #region Constant, Structure and Delegate Definitions
        /// <Summary>
        /// defines the callback type for the hook
        /// </Summary>
        public delegate int keyboardHookProc(int code, int wParam, ref keyboardHookStruct lParam);

        /// <summary>
        /// Field order and sizes mirror the native low-level keyboard record, because it is
        /// marshalled by reference into the callback.
        /// </summary>
        public struct keyboardHookStruct
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }
        /// <summary>
        /// Hook id passed to SetWindowsHookEx; the four message values are what wParam is compared
        /// against in hookProc.
        /// </summary>
        const int WH_KEYBOARD_LL = 13;
        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;
        const int WM_SYSKEYDOWN = 0x104;
        const int WM_SYSKEYUP = 0x105;
        #endregion

        #region Instance Variables
        /// <summary>
        /// The collections of keys to watch for
        /// </summary>
        public List<Keys> HookedKeys = new List<Keys>();
        /// <summary>
        /// Handle to the hook, need this to unhook and call the next hook
        /// </summary>
        private IntPtr hhook = IntPtr.Zero;
        /// <summary>
        /// Keeps the callback delegate alive while the hook is installed
        /// </summary>
        private keyboardHookProc khp;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when one of the hooked keys is pressed
        /// </summary>
        public event KeyEventHandler KeyDown;
        /// <summary>
        /// Occurs when one of the hooked keys is released
        /// </summary>
        public event KeyEventHandler KeyUp;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="globalKeyboardHook"/> class and installs the keyboard hook.
        /// </summary>
        public globalKeyboardHook()
        {
            // The delegate is kept in a field so the GC cannot collect it while native code still
            // holds the callback pointer; a temporary delegate here would leave the hook calling
            // into freed memory.
            khp = new keyboardHookProc(hookProc);
            hook();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="globalKeyboardHook"/> is reclaimed by garbage collection and uninstalls the keyboard hook.
        /// </summary>
        ~globalKeyboardHook()
        {
            // The hook is only removed here when the object is finalized; callers that need it
            // gone earlier must call unhook themselves.
            unhook();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Installs the global hook
        /// </summary>
        public void hook()
        {
            // A global hook needs a non-null module handle, and User32 is already loaded in every
            // Windows Forms process.
            IntPtr hInstance = LoadLibrary("User32");
            // Thread id 0 makes the hook system-wide; callbacks arrive on the installing thread,
            // so that thread must keep pumping messages.
            hhook = SetWindowsHookEx(WH_KEYBOARD_LL, khp, hInstance, 0);
        }

        /// <summary>
        /// Uninstalls the global hook
        /// </summary>
        public void unhook()
        {
            UnhookWindowsHookEx(hhook);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each flag is true while its key is held. Only the left Alt key, the left Ctrl key and
        /// the left Shift key change them, for every keystroke, whether or not it is in HookedKeys.
        /// </summary>
        public bool bAlt = false, bCtrl = false, bShift = false;
        /// <summary>
        /// The callback for the keyboard hook
        /// </summary>
        /// <param name="code">The hook code, if it isn't >= 0, the function shouldn't do anyting</param>
        /// <param name="wParam">The event type</param>
        /// <param name="lParam">The keyhook event information</param>
        /// <returns></returns>
        public int hookProc(int code, int wParam, ref keyboardHookStruct lParam)
        {
            // A negative code means the message must be passed on untouched, so it drops straight
            // to CallNextHookEx.
            if (code >= 0)
            {

                Keys key = (Keys)lParam.vkCode;
                if (key == Keys.LMenu)
                {
                    // With Alt held, key presses arrive as WM_SYSKEYDOWN rather than WM_KEYDOWN,
                    // so both are checked here and in the release branches.
                    if (wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN)
                        bAlt = true;
                }
                if (key == Keys.LControlKey)
                {
                    if (wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN)
                        bCtrl = true;
                }
                if (key == Keys.LShiftKey)
                {
                    if (wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN)
                        bShift = true;
                }
                // Flags are updated before events fire, so a KeyUp handler for one of these keys
                // already sees its flag cleared.
                if (key == Keys.LMenu)
                {
                    if (wParam == WM_KEYUP || wParam == WM_SYSKEYUP)
                        bAlt = false;
                }

                if (key == Keys.LControlKey)
                {
                    if (wParam == WM_KEYUP || wParam == WM_SYSKEYUP)
                        bCtrl = false;
                }
                if (key == Keys.LShiftKey)
                {
                    if (wParam == WM_KEYUP || wParam == WM_SYSKEYUP)
                        bShift = false;
                }

                if (HookedKeys.Contains(key))
                {
                    // The event args carry only the bare key with no modifier bits, so handlers
                    // read bAlt, bCtrl and bShift instead.
                    KeyEventArgs kea = new KeyEventArgs(key);
                    if ((wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN) && (KeyDown != null))
                    {
                        KeyDown(this, kea);
                    }
                    else if ((wParam == WM_KEYUP || wParam == WM_SYSKEYUP) && (KeyUp != null))
                    {
                        KeyUp(this, kea);
                    }
                    // A non-zero return swallows the keystroke, so later hooks and the focused
                    // window never receive it.
                    if (kea.Handled)
                        return 1;
                }
            }
            return CallNextHookEx(hhook, code, wParam, ref lParam);
        }

        /// <summary>
        /// Loads the library to get the instance
        /// </summary>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(String lpFileName);

        /// <summary>
        /// Sets the windows hook, do the desired event, one of hInstance or threadId must be non-null
        /// </summary>
        /// <param name="idHook">The id of the event you want to hook</param>
        /// <param name="callback">The callback.</param>
        /// <param name="hInstance">The handle you want to attach the event to, can be null</param>
        /// <param name="threadId">The thread you want to attach the event to, can be null</param>
        /// <returns>a handle to the desired hook</returns>
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, keyboardHookProc callback, IntPtr hInstance, uint threadId);

        /// <summary>
        /// Unhooks the windows hook.
        /// </summary>
        /// <param name="hInstance">The hook handle that was returned from SetWindowsHookEx</param>
        /// <returns>True if successful, false otherwise</returns>
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hInstance);

        /// <summary>
        /// Calls the next hook.
        /// </summary>
        /// <param name="idHook">The hook id</param>
        /// <param name="nCode">The hook code</param>
        /// <param name="wParam">The wparam.</param>
        /// <param name="lParam">The lparam.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern int CallNextHookEx(IntPtr idHook, int nCode, int wParam, ref keyboardHookStruct lParam);
        #endregion
    }
}
