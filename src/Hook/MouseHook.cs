/*
 * A low-level mouse hook that swallows mouse events and tells handlers what kind each one was. The
 * reader turns the message code in wParam, plus the X-button number read from the hook struct in
 * lParam, into a Stroke. Handlers receive that Stroke in their state, but nothing about position
 * or wheel distance.
 */
using System.Runtime.InteropServices;

namespace OctpassInputIgnore.Hook
{
    /// <summary>
    /// マウス入力を捨てるフック
    /// </summary>
    public sealed class MouseHook : InputHook<MouseHook.StateMouse>
    {
        public enum Stroke
        {
            MOVE,
            LEFT_DOWN,
            LEFT_UP,
            RIGHT_DOWN,
            RIGHT_UP,
            MIDDLE_DOWN,
            MIDDLE_UP,
            X1_DOWN,
            X1_UP,
            X2_DOWN,
            X2_UP,
            WHEEL
        }

        public struct StateMouse
        {
            public Stroke Stroke;
        }

        public static void Start( )
        {
            Start( NativeMethods.WH_MOUSE_LL, true, ( wParam, lParam ) =>
            {
                // MSLLHOOKSTRUCT: mouseData follows the 8-byte point; its high word names the X button.
                bool x1 = ( Marshal.ReadInt32( lParam, 8 ) >> 16 ) == 1;
                return new StateMouse { Stroke = ToStroke( ( int )wParam, x1 ) };
            } );
        }

        /// <summary>
        /// Maps a mouse message code to a Stroke; for example, 0x0201 gives LEFT_DOWN and 0x0205
        /// gives RIGHT_UP.
        /// </summary>
        private static Stroke ToStroke( int message, bool x1 )
        {
            switch ( message )
            {
                case 0x0201: return Stroke.LEFT_DOWN;
                case 0x0202: return Stroke.LEFT_UP;
                case 0x0204: return Stroke.RIGHT_DOWN;
                case 0x0205: return Stroke.RIGHT_UP;
                case 0x0207: return Stroke.MIDDLE_DOWN;
                case 0x0208: return Stroke.MIDDLE_UP;
                // Both X buttons share one message code. x1 picks X1 when the high word is exactly
                // 1, and X2 for any other value.
                case 0x020B: return x1 ? Stroke.X1_DOWN : Stroke.X2_DOWN;
                case 0x020C: return x1 ? Stroke.X1_UP : Stroke.X2_UP;
                // These two codes both map to WHEEL, so handlers cannot tell them apart.
                case 0x020A:
                case 0x020E: return Stroke.WHEEL;
                // Any unlisted message, plain movement included, falls back to MOVE, so a handler
                // never gets a stroke outside the enum.
                default: return Stroke.MOVE;
            }
        }
    }
}
