/*
 * Starts the input blocker only once per machine session and only when the RemoveToLock setting is
 * 1. A named mutex rejects a second instance, then a Main form is created and a message loop runs
 * without a main form until Application.Exit.
 */
using System;
using System.Windows.Forms;
using OctpassInputIgnore.Forms;
using OctpassInputIgnore.Misc;
using System.Threading;

namespace OctpassInputIgnore
{
    static class Program
    {
        public static byte[ ] cryptKey = new byte[ ] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        [STAThread]
        static void Main( )
        {
            Mutex mutex = new Mutex( false, "OctpassInputIgnore" );
            // A zero timeout tests ownership without waiting; a second instance returns at once
            // with exit code 0.
            if ( !mutex.WaitOne( 0, false ) )
            {
                Environment.ExitCode = 0;
                return;
            }

            if ( !IsWatchReady( ) )
            {
                Environment.ExitCode = 0;
                return;
            }

            Application.EnableVisualStyles( );
            Application.SetCompatibleTextRenderingDefault( false );
            using ( new Main( ) )
            {
                // Runs with no main form, so it returns only when Application.Exit is called; the
                // using then disposes the form.
                Application.Run( );
            }

            // Keeps the mutex reachable until the loop ends, so it cannot be collected and release
            // ownership early.
            GC.KeepAlive( mutex );
        }

        private static bool IsWatchReady()
        {
            int removeToLock = Registory.GetRemoveToLock( );
            return removeToLock == 1;
        }
        
    }
}
