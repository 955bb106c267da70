/*
 * Turns Win32 power, session-end and terminal services session messages into routed events on a
 * WPF window. OnSourceInitialized hooks WndProc into the window's HWND and registers it for
 * session notifications, and OnClosed unregisters it. Suspend and disconnect notices go through
 * Suspend, while resume and reconnect notices go through Resume. These two share _bSuspended, so
 * each pair of events is raised once; lock and unlock are raised directly. Dialog refuses the
 * suspend query in its own WndProc and keeps the system awake through SetThreadExecutionState.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Toolbox
{
    /// <summary>
    /// A window that tells its users when the system suspends or resumes, when the session is
    /// locked or unlocked, and when the session is disconnected (reported as a suspend with
    /// _bSessDisconnect set). It is also a WinForms owner (IWin32Window) for WinForms message boxes.
    /// </summary>
    public class PowerAwareWindow : Window, System.Windows.Forms.IWin32Window
    {
        /// <summary>Close attempts of the application's windows; a handler that cancels a close steps it back.</summary>
        public static int _nCloseAppCount = 0;
        /// <summary>True while Windows is ending the session (WM_QUERYENDSESSION seen).</summary>
        public static bool _bWMEndingSession = false;
        /// <summary>True while the current suspend comes from a session disconnect.</summary>
        public bool _bSessDisconnect = false;

        /// <summary>
        /// Raised with Routed.Raise from WndProc, Suspend and Resume; the CLR events below only
        /// wrap AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent SystemSuspendingEvent = Routed.Register("SystemSuspending", typeof(PowerAwareWindow));
        public static readonly RoutedEvent SystemResumingEvent = Routed.Register("SystemResuming", typeof(PowerAwareWindow));
        public static readonly RoutedEvent SystemLockEvent = Routed.Register("SystemLock", typeof(PowerAwareWindow));
        public static readonly RoutedEvent SystemUnlockEvent = Routed.Register("SystemUnlock", typeof(PowerAwareWindow));

        public event RoutedEventHandler SystemSuspending { add { AddHandler(SystemSuspendingEvent, value); } remove { RemoveHandler(SystemSuspendingEvent, value); } }
        public event RoutedEventHandler SystemResuming { add { AddHandler(SystemResumingEvent, value); } remove { RemoveHandler(SystemResumingEvent, value); } }
        public event RoutedEventHandler SystemLock { add { AddHandler(SystemLockEvent, value); } remove { RemoveHandler(SystemLockEvent, value); } }
        public event RoutedEventHandler SystemUnlock { add { AddHandler(SystemUnlockEvent, value); } remove { RemoveHandler(SystemUnlockEvent, value); } }

        /// <summary>
        /// Set by Suspend and cleared by Resume. The guard turns repeated notices, such as both
        /// resume messages, into a single event each way.
        /// </summary>
        private bool _bSuspended = false;

        /// <summary>
        /// The HWND that WinForms uses when this window owns a message box. It is IntPtr.Zero until
        /// the window source exists.
        /// </summary>
        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from this point, so the hook and the session registration
            // cannot be made earlier.
            HwndSource.FromHwnd(Handle).AddHook(WndProc);
            // A failed registration is ignored. The window then gets no session change messages,
            // so lock, unlock and disconnect events are not raised, while power messages still
            // arrive.
            try
            {
                WTSRegisterSessionNotification(Handle, NOTIFY_FOR_THIS_SESSION);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Counted before base.OnClosing so Closing handlers already see this attempt; nothing
            // here undoes the count when a handler cancels.
            _nCloseAppCount++;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                WTSUnRegisterSessionNotification(Handle);
            }
            catch (Exception)
            {
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Never sets handled and always returns zero, so each message still gets the window's
        /// default processing after the flags and events are updated.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_QUERYENDSESSION:
                    _bWMEndingSession = true;
                    break;
                case WM_ENDSESSION:
                    // A nonzero wParam means the session really ends, so the flag stays set.
                    if (wParam == IntPtr.Zero)
                        _bWMEndingSession = false;   // the session end was cancelled
                    break;
                case WM_POWERBROADCAST:
                    switch (wParam.ToInt32())
                    {
                        case PBT_APMSUSPEND:
                            Suspend(false);
                            break;
                        case PBT_APMRESUMESUSPEND:
                        case PBT_APMRESUMEAUTOMATIC:
                            Resume();
                            break;
                    }
                    break;
                case WM_WTSSESSION_CHANGE:
                    switch (wParam.ToInt32())
                    {
                        case WTS_CONSOLE_DISCONNECT:
                        case WTS_REMOTE_DISCONNECT:
                            Suspend(true);
                            break;
                        case WTS_CONSOLE_CONNECT:
                        case WTS_REMOTE_CONNECT:
                            // Only a suspend caused by a disconnect ends on reconnect. After a
                            // power suspend the flag is false, and the window waits for a power
                            // resume message instead.
                            if (_bSessDisconnect)
                                Resume();
                            break;
                        case WTS_SESSION_LOCK:
                            Routed.Raise(this, SystemLockEvent);
                            break;
                        case WTS_SESSION_UNLOCK:
                            Routed.Raise(this, SystemUnlockEvent);
                            break;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        private void Suspend(bool bSessDisconnect)
        {
            if (_bSuspended)
                return;
            // Set before the event so SystemSuspending handlers can tell a disconnect from a power
            // suspend. A disconnect during a power suspend returns early and leaves the flag
            // false.
            _bSuspended = true;
            _bSessDisconnect = bSessDisconnect;
            Routed.Raise(this, SystemSuspendingEvent);
        }

        private void Resume()
        {
            if (!_bSuspended)
                return;
            _bSuspended = false;
            // The flag is cleared only after the event, so SystemResuming handlers still see
            // whether the suspend was a disconnect.
            Routed.Raise(this, SystemResumingEvent);
            _bSessDisconnect = false;
        }

        /// <summary>
        /// Protected so Dialog can recognise the suspend query in its own WndProc.
        /// </summary>
        protected const int WM_POWERBROADCAST = 0x0218;
        protected const int PBT_APMQUERYSUSPEND = 0x0000;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WTS_CONSOLE_CONNECT = 1;
        private const int WTS_CONSOLE_DISCONNECT = 2;
        private const int WTS_REMOTE_CONNECT = 3;
        private const int WTS_REMOTE_DISCONNECT = 4;
        private const int WTS_SESSION_LOCK = 7;
        private const int WTS_SESSION_UNLOCK = 8;
        private const int NOTIFY_FOR_THIS_SESSION = 0;

        [DllImport("wtsapi32.dll")]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int dwFlags);
        [DllImport("wtsapi32.dll")]
        private static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
    }

    /// <summary>
    /// The program's dialog window. While PreventXPPowerManagement is set it keeps the system
    /// awake and refuses the suspend query (as Windows XP asks before sleeping).
    /// </summary>
    public class Dialog : PowerAwareWindow
    {
        private bool _bPreventXPPowerManagement = false;

        public bool PreventXPPowerManagement
        {
            get { return _bPreventXPPowerManagement; }
            set
            {
                _bPreventXPPowerManagement = value;
                try
                {
                    // ES_CONTINUOUS keeps the state until the next call on this thread, so setting
                    // false with ES_CONTINUOUS alone ends the keep-awake request. Failures of the
                    // call are ignored.
                    SetThreadExecutionState(value ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Enables or disables the close button (template part gridPathClose of the dialog style).</summary>
        public void EnableClose(bool bEnable)
        {
            // Nothing happens when the template is not applied yet or has no part of that name.
            UIElement close = (Template == null) ? null : Template.FindName("gridPathClose", this) as UIElement;
            if (close != null)
                close.IsEnabled = bEnable;
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Denies only the suspend query, and only while the flag is set; every other message
            // goes on to the base handling of power and session events.
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_APMQUERYSUSPEND && _bPreventXPPowerManagement)
            {
                handled = true;
                return new IntPtr(BROADCAST_QUERY_DENY);
            }
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clears the keep-awake request so a closed dialog does not keep the system from
            // sleeping.
            if (_bPreventXPPowerManagement)
                PreventXPPowerManagement = false;
            base.OnClosed(e);
        }

        private const int BROADCAST_QUERY_DENY = 0x424D5144;
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);
    }
}
