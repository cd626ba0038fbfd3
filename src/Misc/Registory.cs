/*
 * Reads settings from one registry subkey under HKEY_LOCAL_MACHINE, opened read-only. Each getter
 * opens the key, reads a single value, closes the key and returns it, falling back to 0 or null
 * when the key or value is absent.
 */
using Microsoft.Win32;

namespace OctpassInputIgnore.Misc
{
    public static class Registory
    {
        private const string REGISTORY_ENTRY = @"SOFTWARE\ZenveTo\おくとパス";

        public static int GetRemoveToLock( )
        {
            int result = 0;

            RegistryKey registoryKey = Registry.LocalMachine.OpenSubKey( REGISTORY_ENTRY, writable: false );
            if ( registoryKey != null )
            {
                object obj = registoryKey.GetValue( "RemoveToLock" );
                if ( obj != null )
                {
                    // The unboxing cast requires a DWORD value; a value stored as another type
                    // throws InvalidCastException.
                    result = ( int )obj;
                }

                registoryKey.Close( );
            }

            return result;
        }

        public static int GetLogonType( )
        {
            int result = 0;

            RegistryKey registoryKey = Registry.LocalMachine.OpenSubKey( REGISTORY_ENTRY, writable: false );
            if ( registoryKey != null )
            {
                object obj = registoryKey.GetValue( "LogonType" );
                if ( obj != null )
                {
                    result = ( int )obj;
                }

                registoryKey.Close( );
            }

            return result;
        }

        public static byte[ ] GetDevice01( )
        {
            byte[ ] result = null;

            RegistryKey registoryKey = Registry.LocalMachine.OpenSubKey( REGISTORY_ENTRY, writable: false );
            if ( registoryKey != null )
            {
                object obj = registoryKey.GetValue( "device01" );
                if ( obj != null )
                {
                    // The cast requires a binary value; other value types throw
                    // InvalidCastException.
                    result = ( byte[ ] )obj;
                }

                registoryKey.Close( );
            }

            return result;
        }
    }
}
