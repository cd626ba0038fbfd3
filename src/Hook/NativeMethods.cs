/*
 * P/Invoke declarations for installing, removing and chaining user32 hooks, plus the two low-level
 * hook ids that the keyboard and mouse hooks pass to Start.
 */
using System;
using System.Runtime.InteropServices;

namespace OctpassInputIgnore.Hook
{
    internal static class NativeMethods
    {
        public const int WH_KEYBOARD_LL = 13;
        public const int WH_MOUSE_LL = 14;

        public delegate IntPtr HookProc( int nCode, IntPtr wParam, IntPtr lParam );

        /// <summary>
        /// A failed install returns IntPtr.Zero; because SetLastError is on, the reason can be read
        /// with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport( "user32.dll", SetLastError = true )]
        public static extern IntPtr SetWindowsHookEx( int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId );
        [DllImport( "user32.dll", SetLastError = true )]
        public static extern bool UnhookWindowsHookEx( IntPtr hhk );
        [DllImport( "user32.dll" )]
        public static extern IntPtr CallNextHookEx( IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam );
    }
}
