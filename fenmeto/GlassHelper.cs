using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace fenmeto
{
    /// <summary>
    /// The Windows desktop window manager's glass frame for the borderless window.
    /// </summary>
    static class GlassHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        internal static bool DwmIsCompositionEnabled()
        {
            try
            {
                bool enabled;
                // A failing HRESULT counts as composition off.
                return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
            }
            catch (DllNotFoundException)
            {
                return false;   // before Windows Vista
            }
        }

        /// <summary>
        /// Returns false without changing the window when composition is off or the window has no
        /// handle yet; call it from SourceInitialized or later.
        /// </summary>
        internal static bool ExtendGlassFrame(Window window, Thickness margin)
        {
            if (!DwmIsCompositionEnabled())
            {
                return false;
            }
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            // let the glass show through the window's background
            window.Background = Brushes.Transparent;
            // The HWND's own background must be transparent as well, or the extended frame shows
            // black instead of glass.
            HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;

            // Margins are truncated to whole numbers and passed unscaled.
            MARGINS margins = new MARGINS
            {
                cxLeftWidth = (int)margin.Left,
                cxRightWidth = (int)margin.Right,
                cyTopHeight = (int)margin.Top,
                cyBottomHeight = (int)margin.Bottom
            };
            DwmExtendFrameIntoClientArea(hwnd, ref margins);
            return true;
        }
    }
}
