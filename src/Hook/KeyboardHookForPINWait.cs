/*
 * The same low-level keyboard hook, but with swallowing off. Handlers are told of each key event,
 * and the key still passes on to the next hook.
 */
namespace OctpassInputIgnore.Hook
{
    /// <summary>
    /// PIN入力待ちのキーボードフック。キー入力はそのまま通す
    /// </summary>
    public sealed class KeyboardHookForPINWait : InputHook<KeyboardHookForPINWait.StateKeyboard>
    {
        public struct StateKeyboard
        {
        }

        public static void Start( )
        {
            Start( NativeMethods.WH_KEYBOARD_LL, false, ( wParam, lParam ) => new StateKeyboard( ) );
        }
    }
}
