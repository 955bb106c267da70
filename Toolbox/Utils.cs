using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Toolbox
{
    public static class Utils
    {
        private static readonly object _logLock = new object();
        private static bool _bAppTrace = false;
        private static string _sAppTracePath = null;

        /// <summary>Writes a log line to the trace listeners and, when app trace is on, to the app trace file.</summary>
        public static void MVLOG(string info)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + info;
            Trace.WriteLine(line);
            if (!_bAppTrace)
                return;
            lock (_logLock)
            {
                try
                {
                    File.AppendAllText(_sAppTracePath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Turns writing MVLOG lines to sAppTracePath on or off; bClear empties the file first.</summary>
        public static void EnableAppTrace(bool bEnable, bool bClear, string sAppTracePath)
        {
            lock (_logLock)
            {
                _bAppTrace = bEnable && !string.IsNullOrEmpty(sAppTracePath);
                _sAppTracePath = sAppTracePath;
                if (_bAppTrace && bClear)
                {
                    try
                    {
                        File.WriteAllText(sAppTracePath, "");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>True when both files exist and hold the same bytes.</summary>
        public static bool CompareFiles(string sFile1, string sFile2)
        {
            if (!File.Exists(sFile1) || !File.Exists(sFile2))
                return false;
            using (FileStream f1 = File.OpenRead(sFile1))
            using (FileStream f2 = File.OpenRead(sFile2))
            {
                if (f1.Length != f2.Length)
                    return false;
                int b;
                while ((b = f1.ReadByte()) != -1)
                {
                    if (b != f2.ReadByte())
                        return false;
                }
            }
            return true;
        }

        /// <summary>"m:ss", or "h:mm:ss" from one hour on.</summary>
        public static string FormatDuration(TimeSpan tspan)
        {
            if (tspan.TotalHours >= 1)
                return string.Format("{0}:{1:00}:{2:00}", (int)tspan.TotalHours, tspan.Minutes, tspan.Seconds);
            return string.Format("{0}:{1:00}", tspan.Minutes, tspan.Seconds);
        }

        /// <summary>Colour from 0x00RRGGBB (the alpha byte is ignored; the colour is opaque).</summary>
        public static Color GetColorFromHex(uint nColor)
        {
            return Color.FromRgb((byte)(nColor >> 16), (byte)(nColor >> 8), (byte)nColor);
        }

        /// <summary>0x00RRGGBB of a colour.</summary>
        public static uint GetHexFromColor(Color color)
        {
            return ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }

        /// <summary>Dots per inch of the screen the visual is shown on (96 when it is not shown).</summary>
        public static Point GetDPI(Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source == null || source.CompositionTarget == null)
                return new Point(96, 96);
            Matrix m = source.CompositionTarget.TransformToDevice;
            return new Point(96 * m.M11, 96 * m.M22);
        }

        /// <summary>Shows a WinForms form modally, owned by a WPF window.</summary>
        public static void ShowWinForm(System.Windows.Forms.Form form, Window owner)
        {
            System.Windows.Forms.IWin32Window w = owner as System.Windows.Forms.IWin32Window;
            if (w == null && owner != null)
                w = new Win32Owner(new WindowInteropHelper(owner).Handle);
            form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            form.ShowDialog(w);
        }

        private class Win32Owner : System.Windows.Forms.IWin32Window
        {
            public Win32Owner(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }
    }

    public static class VisualTreeWalker
    {
        /// <summary>The first descendant of type T (depth first), or null.</summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null)
                return null;
            int n = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < n; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                DependencyObject parent = (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(obj) : null;
                obj = parent ?? LogicalTreeHelper.GetParent(obj);
                if (obj is T)
                    return (T)obj;
            }
            return null;
        }
    }
}
