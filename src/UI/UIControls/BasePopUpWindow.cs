using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace DorreZo.UI.UIControls
{
    /// <summary>
    /// Popup whose window is kept above all other windows, or not, as IsTopmost says. The setting
    /// is applied each time the popup opens and whenever it changes while open.
    /// </summary>
    public class BasePopUpWindow : Popup
    {
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        private bool _isTopmost;
        public bool IsTopmost
        {
            get
            {
                return _isTopmost;
            }
            set
            {
                _isTopmost = value;
                ApplyTopmost();
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            ApplyTopmost();
        }

        /// <summary>
        /// Does nothing until the popup's window exists; OnOpened applies it then.
        /// </summary>
        private void ApplyTopmost()
        {
            if (Child == null)
                return;
            HwndSource hwndSource = HwndSource.FromVisual(Child) as HwndSource;
            if (hwndSource == null)
                return;
            SetWindowPos(hwndSource.Handle, _isTopmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}
