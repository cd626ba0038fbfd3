/*
 * Blocks keyboard and mouse input until the shared Context reports a card or PIN state that allows
 * input, and shows card or PIN prompt windows in the meantime. The constructor initializes
 * Context, installs the global hooks, starts the 750 ms timer and registers for session
 * notifications. Each tick polls Context, refreshes the prompts through FormShow and, only when
 * the state differs from beforeState, swaps hooks through InputControl and writes a CSV line
 * through LogOutput. Hook callbacks call FormShow with isForce true to bring up the prompt on user
 * input. The form itself is never shown; it exists for its timer and window messages.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OctpassInputIgnore.Enum;
using OctpassInputIgnore.Hook;
using OctpassInputIgnore.Misc;

namespace OctpassInputIgnore.Forms
{
    public partial class Main : Form
    {

        /// <summary>
        /// Registering the window handle makes Windows post WM_WTSSESSION_CHANGE messages to
        /// WndProc, where the WParam carries the session change reason.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSRegisterSessionNotification(IntPtr hWnd,
                        [MarshalAs(UnmanagedType.U4)] int dwFlags);
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        private const int WM_WTSSESSION_CHANGE = 0x02B1;

        /// <summary>
        /// Raised from WndProc with each session change reason; the constructor attaches the only
        /// handler.
        /// </summary>
        public event Action<WM_WTSESSION_CHANGE_WparamEnum> WTSessionChange;

        /// <summary>
        /// Prompt windows, created only when the setting is 1; every method that touches them
        /// besides Main_FormClosing runs only after that has happened.
        /// </summary>
        private CardWaiting cardWaiting;
        private PINWaiting pinWaiting;

        /// <summary>
        /// Counts hook callbacks for ForceGC; it runs from 1 up to 21 and then wraps back to 1.
        /// </summary>
        private int hookCount;
        /// <summary>
        /// Filled by Context.SetUser on entering an allowed state; other log lines reuse whatever
        /// user was last set.
        /// </summary>
        private UserTable.Entry currentUser;
        /// <summary>
        /// One entry is reused for every CSV line; LogOutput overwrites its properties before each
        /// write.
        /// </summary>
        private CSV.Entry log;

        /// <summary>
        /// State from the previous tick; hooks are swapped and a log line written only when the new
        /// state differs from it.
        /// </summary>
        private InputMonitoringState beforeState;

        public Main( )
        {
            InitializeComponent( );

            // Starts at 1, so the first collection happens on the twentieth hook callback.
            hookCount = 1;

            int removeToLock = Registory.GetRemoveToLock( );
            // When the setting is not 1, cardWaiting, pinWaiting, the hooks and the timer are left unset.
            // Main_FormClosing checks cardWaiting and pinWaiting for null for this reason.
            if ( removeToLock != 1 )
            {
                return;
            }

            cardWaiting = new CardWaiting( );
            pinWaiting = new PINWaiting( );

            currentUser = new UserTable.Entry( );
            log = new CSV.Entry( Environment.MachineName );

            // 初期化
            Context.GetInstance( ).Initialize( Application.ExecutablePath, Environment.UserName, Environment.MachineName, Environment.UserDomainName );

            // 初期化したときのみ、入力監視を開始する
            if ( Context.GetInstance( ).State == InputMonitoringState.Initialize )
            {
                // PIN入力待ち状態のキーボードフックを停止する
                KeyboardHookForPINWait.Stop( );

                // キーボードフックが開始されているなら止める
                if ( KeyboardHook.IsHooking )
                {
                    // Stopping first means Start always installs a fresh hook, even if one was
                    // left running.
                    KeyboardHook.Stop( );
                }

                // キーボードフックを開始する
                KeyboardHook.AddEvent( KeyboardHookEvent );
                KeyboardHook.Start( );

                // マウスフックが開始されているなら止める
                if ( MouseHook.IsHooking )
                {
                    MouseHook.Stop( );
                }

                // マウスフックを開始する
                MouseHook.AddEvent( MouseHookEvent );
                MouseHook.Start( );

                // タイマーを開始する
                isTimerExecute = false;
                // Cleared before the timer starts so the first tick is not taken for one still
                // running.
                tmr.Enabled = true;

                // カード監視を開始する
                Context.GetInstance( ).CardWatchStart( );
                // Flag 0 limits notifications to this session. Reading Handle creates the window
                // handle, which lets WndProc receive messages even though the form is never shown.
                WTSRegisterSessionNotification( Handle, 0 );
                this.Closed += 
                    delegate
                    {
                        // Undoes the registration made above once the form has closed.
                        WTSUnRegisterSessionNotification( Handle );
                    };
                this.WTSessionChange +=
                    param =>
                    {
                        // Logoff and lock move Context into the Windows lock state, and the next
                        // tick that sees it stops all hooks; the other listed reasons are ignored,
                        // and any other value throws from inside WndProc.
                        switch ( param )
                        {
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_SESSION_LOGOFF:
                                Context.GetInstance( ).SetWindowsLockState( );
                                break;

                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_SESSION_LOCK:
                                Context.GetInstance( ).SetWindowsLockState( );
                                break;

                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_CONSOLE_CONNECT:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_CONSOLE_DISCONNECT:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_REMOTE_CONNECT:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_REMOTE_DISCONNECT:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_SESSION_LOGON:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_SESSION_UNLOCK:
                            case WM_WTSESSION_CHANGE_WparamEnum.WTS_SESSION_REMOTE_CONTROL:
                                break;

                            default:
                                throw new ArgumentOutOfRangeException( "param" );
                        }
                    };
            }
        }

        protected override void WndProc( ref Message m )
        {
            if ( m.Msg == WM_WTSSESSION_CHANGE )
            {
                // WParam is narrowed to int before the enum cast; every message, including this
                // one, still goes on to base.WndProc.
                onWtSessionChange( ( WM_WTSESSION_CHANGE_WparamEnum )( int )m.WParam );
            }
            base.WndProc( ref m );
        }

        private void onWtSessionChange( WM_WTSESSION_CHANGE_WparamEnum wparamEnum )
        {
            if ( this.WTSessionChange != null )
            {
                this.WTSessionChange( wparamEnum );
            }
        }

        /// <summary>
        /// Maps a state to the hooks that should run: card wait states use the general keyboard and
        /// mouse hooks, PIN wait states use only the PIN keyboard hook with the mouse left free,
        /// and every other listed state releases all hooks. The IsHooking checks keep a running
        /// hook from being started again.
        /// </summary>
        private void InputControl( InputMonitoringState state )
        {
            if ( state == InputMonitoringState.NoCardWatch ||
                state == InputMonitoringState.NotRegistedCardWatch ||
                state == InputMonitoringState.RegistedNotLoginUserCardWatch1 ||
                state == InputMonitoringState.RegistedNotLoginUserCardWatch2)
            {
                KeyboardHookForPINWait.Stop( );

                if ( !KeyboardHook.IsHooking )
                {
                    KeyboardHook.AddEvent( KeyboardHookEvent );
                    KeyboardHook.Start( );
                }

                if ( !MouseHook.IsHooking )
                {
                    MouseHook.AddEvent( MouseHookEvent );
                    MouseHook.Start( );
                }
            }
            else if ( state == InputMonitoringState.RegistedCardPINWatch ||
                state == InputMonitoringState.RegistedCardNotRegistedPINWatch )
            {
                // The general keyboard hook is stopped before the PIN hook starts, so at most one
                // keyboard hook is active.
                KeyboardHook.Stop( );

                if ( !KeyboardHookForPINWait.IsHooking )
                {
                    KeyboardHookForPINWait.AddEvent( KeyboardHookForPINWaitEvent );
                    KeyboardHookForPINWait.Start( );
                }

                MouseHook.Stop( );
            }
            else if ( Const.AllowInputState.Contains( state ) )
            {
                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
            }
            else if ( state == InputMonitoringState.RDPConnectTrying )
            {
                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
            }
            else if ( state == InputMonitoringState.AdminMaintenance )
            {
                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
            }
            else if ( state == InputMonitoringState.WindowsLock )
            {
                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
            }
            else if ( state == InputMonitoringState.ForceEnd )
            {
                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
            }
        }

        /// <summary>
        /// Sets prompt visibility for a state. isForce is true only from hook callbacks; this
        /// method sets cardWaiting.Force but never clears it.
        /// </summary>
        private void FormShow( bool isForce, InputMonitoringState state )
        {
            if ( state == InputMonitoringState.AdminMaintenance )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;
            }
            else if ( state == InputMonitoringState.NoCardWatch ||
                state == InputMonitoringState.NotRegistedCardWatch ||
                state == InputMonitoringState.RegistedNotLoginUserCardWatch1 ||
                state == InputMonitoringState.RegistedNotLoginUserCardWatch2 )
            {
                if ( isForce )
                {
                    cardWaiting.Force = isForce;
                    cardWaiting.Visible = true;
                }

                // Example: in NoCardWatch a tick (isForce false) does not show the prompt, but the
                // first key press does; in NotRegistedCardWatch the next tick shows it without any
                // input, unless Force is already set.
                if ( !cardWaiting.Force )
                {
                    if ( state == InputMonitoringState.NotRegistedCardWatch ||
                        state == InputMonitoringState.RegistedNotLoginUserCardWatch1 ||
                        state == InputMonitoringState.RegistedNotLoginUserCardWatch2 )
                    {
                        cardWaiting.Visible = true;
                    }
                }

                // The message is only chosen while the prompt is visible;
                // RegistedNotLoginUserCardWatch2 sets none, so the last message stays.
                if ( cardWaiting.Visible )
                {
                    if ( state == InputMonitoringState.NoCardWatch )
                    {
                        cardWaiting.Message = "登録済みカードをかざしてください。";
                    }
                    else if ( state == InputMonitoringState.NotRegistedCardWatch )
                    {
                        cardWaiting.Message = "未登録カードです。";
                    }
                    else if ( state == InputMonitoringState.RegistedNotLoginUserCardWatch1 )
                    {
                        cardWaiting.Message = "ログイン中ユーザの登録済みカードをかざしてください。";
                    }
                }

                pinWaiting.Visible = false;
            }
            else if ( state == InputMonitoringState.RegistedCardPINWatch ||
                state == InputMonitoringState.RegistedCardNotRegistedPINWatch )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = true;
            }
            else if ( Const.AllowInputState.Contains( state ) )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;
            }
            else if ( state == InputMonitoringState.RDPConnectTrying )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;
            }
            else if ( state == InputMonitoringState.WindowsLock )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;
            }
            else if ( state == InputMonitoringState.ForceEnd )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;
            }
        }

        private bool isTimerExecute;

        private void tmr_Tick( object sender, EventArgs e )
        {
            // The setting is read again on every tick. When it is turned off, prompts are hidden
            // and every hook is released, but the timer keeps ticking and picks things up again
            // once the value returns to 1: beforeState is reset, so that tick sets the hooks again.
            int removeToLock = Registory.GetRemoveToLock( );
            if ( removeToLock != 1 )
            {
                cardWaiting.Visible = false;
                pinWaiting.Visible = false;

                KeyboardHook.Stop( );
                KeyboardHookForPINWait.Stop( );
                MouseHook.Stop( );
                beforeState = InputMonitoringState.Initialize;

                return;
            }

            // Skips a tick while an earlier one has not yet reached its end.
            if ( isTimerExecute )
            {
                return;
            }

            isTimerExecute = true;

            // Lets Context switch into or out of admin maintenance and remote session states
            // before the state is read.
            Context.GetInstance( ).SetAdminMaintenance( );

            Context.GetInstance( ).SetRDPConnectTrying( SystemInformation.TerminalServerSession );

            InputMonitoringState currentState = Context.GetInstance( ).State;
            // Card reading is skipped in the maintenance and remote connection states, so those
            // states are not replaced by a card state.
            switch ( currentState )
            {
                case InputMonitoringState.AdminMaintenance:
                case InputMonitoringState.RDPConnectTrying:
                    break;

                default:
                    Context.GetInstance( ).SetCurrentCardId( );
                    break;
            }
            // Read again because SetCurrentCardId may have changed the state.
            currentState = Context.GetInstance( ).State;

            // Prompts are refreshed on every tick, while hooks and logging follow below only on a
            // change.
            FormShow( false, currentState );

            if ( beforeState != currentState )
            {
                InputControl( currentState );

                LogOutput( currentState );

                // An error state is logged once and then reset; currentState takes the reset
                // state, so beforeState stores that value and the next tick compares against it.
                if ( Const.ErrorInputState.Contains( currentState ) )
                {
                    Context.GetInstance( ).ResetErrorState( );
                    currentState = Context.GetInstance( ).State;
                }
            }

            if ( currentState == InputMonitoringState.ForceEnd )
            {
                tmr.Enabled = false;
                // Closing runs Main_FormClosing, which ends the application.
                Close();
            }

            beforeState = currentState;

            if ( beforeState == InputMonitoringState.AdminMaintenance )
            {
                // Called on every tick spent in AdminMaintenance, not only on entering it.
                Context.GetInstance( ).ReLoadEnc( );
            }

            isTimerExecute = false;
        }

        /// <summary>
        /// Runs before tmr_Tick updates beforeState, so beforeState still holds the previous state
        /// here.
        /// </summary>
        private void LogOutput( InputMonitoringState currentState )
        {
            // A line is written on entering an allowed state, on dropping from an allowed state
            // back to NoCardWatch, or on an error state. Example: allowed to NoCardWatch is
            // logged; NotRegistedCardWatch to NoCardWatch is not.
            if ( Const.AllowInputState.Contains( currentState ) ||
                ( currentState == InputMonitoringState.NoCardWatch && Const.AllowInputState.Contains( beforeState ) ) ||
                Const.ErrorInputState.Contains( currentState ) )
            {
                if ( Const.AllowInputState.Contains( currentState ) )
                {
                    Context.GetInstance( ).SetUser( currentUser );
                }

                log.SetProperty( currentUser, currentState );
                CSV.WriteLine( log );
            }
        }

        private void Main_FormClosing( object sender, FormClosingEventArgs e )
        {
            // The timer is stopped first so no tick runs while hooks and prompts are torn down.
            tmr.Enabled = false;

            KeyboardHook.Stop( );
            KeyboardHookForPINWait.Stop( );
            MouseHook.Stop( );

            // cardWaiting and pinWaiting are null when the constructor returned early.
            if ( cardWaiting != null )
            {
                cardWaiting.Close( );
                cardWaiting.Dispose( );
            }

            if ( pinWaiting != null )
            {
                pinWaiting.Close( );
                pinWaiting.Dispose( );
            }

            currentUser = null;
            log = null;

            // Application.Run in Program has no main form, so this call is what ends its message
            // loop.
            Application.Exit( );
        }

        private void KeyboardHookEvent( ref KeyboardHook.StateKeyboard s )
        {
            // Any key event forces the prompt for the current state; in PIN states this shows
            // pinWaiting.
            FormShow( true, Context.GetInstance( ).State );

            ForceGC( );
        }

        private void KeyboardHookForPINWaitEvent( ref KeyboardHookForPINWait.StateKeyboard s )
        {
            FormShow( true, Context.GetInstance( ).State );

            ForceGC( );
        }
        
        private void MouseHookEvent( ref MouseHook.StateMouse s )
        {
            // Only button presses bring up the prompt; moves and releases still count toward
            // ForceGC.
            if ( s.Stroke == MouseHook.Stroke.LEFT_DOWN ||
                s.Stroke == MouseHook.Stroke.RIGHT_DOWN ||
                s.Stroke == MouseHook.Stroke.MIDDLE_DOWN ||
                s.Stroke == MouseHook.Stroke.X1_DOWN ||
                s.Stroke == MouseHook.Stroke.X2_DOWN )
            {
                FormShow( true, Context.GetInstance( ).State );
            }

            ForceGC( );
        }

        private void ForceGC( )
        {
            // Example: after the twentieth callback hookCount reaches 21, so it resets to 1 and a
            // collection runs, giving one GC.Collect per twenty callbacks.
            hookCount++;
            if ( hookCount > 20 )
            {
                hookCount = 1;
                GC.Collect( );
            }
        }
    }
}
