/*
 * Each member is pinned to its numeric session-event code, so casting a wParam integer gives the
 * matching member; any code outside 1 to 9 casts to an unnamed value.
 */
namespace OctpassInputIgnore.Enum
{
    /// <summary>
    /// WM_WTSSESSION_CHANGE の wParam に入るセッションイベントのコード
    /// </summary>
    public enum WM_WTSESSION_CHANGE_WparamEnum
    {
        WTS_CONSOLE_CONNECT = 1,
        WTS_CONSOLE_DISCONNECT = 2,
        WTS_REMOTE_CONNECT = 3,
        WTS_REMOTE_DISCONNECT = 4,
        WTS_SESSION_LOGON = 5,
        WTS_SESSION_LOGOFF = 6,
        WTS_SESSION_LOCK = 7,
        WTS_SESSION_UNLOCK = 8,
        WTS_SESSION_REMOTE_CONTROL = 9
    }
}
