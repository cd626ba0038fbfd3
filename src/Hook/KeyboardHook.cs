/*
 * A low-level keyboard hook that swallows key events. Handlers get an empty state, so they learn
 * only that some key event happened.
 */
namespace OctpassInputIgnore.Hook
{
    /// <summary>
    /// キーボード入力を捨てるフック
    /// </summary>
    public sealed class KeyboardHook : InputHook<KeyboardHook.StateKeyboard>
    {
        public struct StateKeyboard
        {
        }

        public static void Start( )
        {
            Start( NativeMethods.WH_KEYBOARD_LL, true, ( wParam, lParam ) => new StateKeyboard( ) );
        }
    }
}
