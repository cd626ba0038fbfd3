/*
 * P/Invoke entry points of felicalib.dll used by Context: opening and initializing a reader
 * handle, polling for a card, copying its 8-byte IDm and freeing the polling result.
 */
using System;
using System.Runtime.InteropServices;

namespace OctpassInputIgnore.Misc
{
    /// <summary>
    /// felicalib.dll のカードリーダー呼び出し
    /// </summary>
    internal static class Felica
    {
        [DllImport( "felicalib.dll" )]
        public static extern IntPtr pasori_open( string dummy );
        [DllImport( "felicalib.dll" )]
        public static extern int pasori_init( IntPtr pasori );
        [DllImport( "felicalib.dll" )]
        public static extern IntPtr felica_polling( IntPtr pasori, ushort systemcode, byte rfu, byte timeslot );
        /// <summary>
        /// The caller supplies the buffer; Context passes 8 bytes.
        /// </summary>
        [DllImport( "felicalib.dll" )]
        public static extern void felica_getidm( IntPtr felica, byte[ ] buf );
        [DllImport( "felicalib.dll" )]
        public static extern void felica_free( IntPtr felica );
    }
}
