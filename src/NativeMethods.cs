/*
 * Declares two user32 functions for platform invoke: one registers a window message by name and
 * returns its id, the other posts a message to a window.
 */
using System;
using System.Runtime.InteropServices;





namespace SoldaZo.VpnUtility
{
    class NativeMethods
    {

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto,
        SetLastError = true)]
        public static extern UInt32 RegisterWindowMessage ( 
            String lpString );

        [DllImport("user32.dll", SetLastError = true)]
        public static extern Boolean PostMessage ( 
            IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam );
    }
}
