using System;
using System.Runtime.InteropServices;

namespace OctpassInputIgnore.Hook
{
    /// <summary>
    /// A low-level hook of user32.dll, one for each TState, the state that its handlers are given.
    /// </summary>
    public abstract class InputHook<TState> where TState : struct
    {
        public delegate void HookHandler( ref TState s );

        private static event HookHandler hookEvent;
        // The callback is kept in a field, so the collector cannot free it while it is hooked.
        private static NativeMethods.HookProc proc;
        private static IntPtr handle;

        public static bool IsHooking
        {
            get { return handle != IntPtr.Zero; }
        }

        public static void AddEvent( HookHandler handler )
        {
            hookEvent += handler;
        }

        /// <summary>
        /// Unhooks and drops the handlers.
        /// </summary>
        public static void Stop( )
        {
            if ( IsHooking )
            {
                NativeMethods.UnhookWindowsHookEx( handle );
                handle = IntPtr.Zero;
            }
            hookEvent = null;
        }

        /// <summary>
        /// swallow: the input is not passed on to the next hook.
        /// </summary>
        protected static void Start( int idHook, bool swallow, Func<IntPtr, IntPtr, TState> read )
        {
            proc = ( nCode, wParam, lParam ) =>
            {
                if ( nCode >= 0 )
                {
                    TState s = read( wParam, lParam );
                    hookEvent?.Invoke( ref s );
                    if ( swallow )
                    {
                        return ( IntPtr )1;
                    }
                }
                return NativeMethods.CallNextHookEx( handle, nCode, wParam, lParam );
            };
            handle = NativeMethods.SetWindowsHookEx( idHook, proc, Marshal.GetHINSTANCE( typeof( NativeMethods ).Module ), 0 );
        }
    }
}
