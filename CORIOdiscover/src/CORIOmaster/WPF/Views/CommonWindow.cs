/*
 * Hides the title-bar close button by clearing the system-menu bit in this window's native style.
 */
using CORIOmaster.WPF.Helpers;
using System;
using System.Windows;
using System.Windows.Interop;

namespace CORIOmaster.WPF.Views
{

    public class CommonWindow : Window
    {
        #region Window Message Box
        /// <summary>
        /// Removes the close button from the titlebar.
        /// </summary>
        protected void RemoveCloseButton()
        {
            // Handle is zero until the native window exists, so call this after the window's
            // source has been created.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            int value = WindowHelper.GetWindowLong(hWnd, WindowHelper.GWL_STYLE);

            WindowHelper.SetWindowLong(hWnd, WindowHelper.GWL_STYLE,
                value & ~WindowHelper.WS_SYSMENU);
        }
        #endregion
    }
}
