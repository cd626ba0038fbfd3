/*
 * Tests Main end to end by calling its private timer handler through reflection, then checking the
 * hook flags, the state held by Context.GetInstance(), the prompt and PIN forms, and the CSV log.
 * The card reader and the hooks are driven through files in STUB_DIR. The file "card" holds the
 * IdM on the reader, "events" queues input lines, and "output" records whether each event was
 * blocked or passed. Every test writes the settings before it constructs Main. Parallel runs are
 * disabled because all tests share these files, the static hooks and the Context state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OctpassInputIgnore.Enum;
using OctpassInputIgnore.Forms;
using OctpassInputIgnore.Hook;
using OctpassInputIgnore.Misc;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Security.Tests
{
    /// <summary>
    /// Drives Main as its timer does, with the card reader, hooks and session events of stubs/
    /// (STUB_DIR) and Mono's registry (MONO_REGISTRY_PATH).
    /// </summary>
    public class MainTests : IDisposable
    {
        private const string LoginCard = "0123456789ABCDEF";
        private const string OtherUserCard = "1111111111111111";
        private const string OtherDomainCard = "2222222222222222";
        private const string NoPINCard = "3333333333333333";

        /// <summary>
        /// Path.Combine throws ArgumentNullException on a null part, so every test fails at once
        /// when STUB_DIR is not set.
        /// </summary>
        private static readonly string stubDir = Environment.GetEnvironmentVariable( "STUB_DIR" );
        private static readonly string user = Environment.UserName;
        private static readonly string domain = Environment.UserDomainName;
        /// <summary>
        /// Each row is IdM,user,domain,PIN. Only LoginCard has a PIN, 1234. OtherUserCard belongs
        /// to user "other", OtherDomainCard to domain OTHERDOM, and NoPINCard matches the login
        /// user but has an empty PIN column.
        /// </summary>
        private static readonly string table =
            LoginCard + "," + user + "," + domain + ",1234\n" +
            OtherUserCard + ",other," + domain + ",\n" +
            OtherDomainCard + "," + user + ",OTHERDOM,\n" +
            NoPINCard + "," + user + "," + domain + ",\n";

        private Main main;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It removes
        /// queued events, earlier output and any card on the reader; File.Delete does not throw
        /// when a file is missing.
        /// </summary>
        public MainTests( )
        {
            File.Delete( Path.Combine( stubDir, "events" ) );
            File.Delete( Path.Combine( stubDir, "output" ) );
            Card( null );
        }

        /// <summary>
        /// The hooks are static and outlive the Main instance, so they are stopped here to keep one
        /// test's hooking from changing the next test's Blocking and Free checks.
        /// </summary>
        public void Dispose( )
        {
            main?.Dispose( );
            KeyboardHook.Stop( );
            KeyboardHookForPINWait.Stop( );
            MouseHook.Stop( );
        }

        /// <summary>
        /// Writes the settings with the stand-in admin tool; cards null leaves device01 out.
        /// </summary>
        private static void WriteRegistry( int removeToLock, int logonType, string cards )
        {
            string tablePath = Path.Combine( stubDir, "table" );
            // When cards is null, WriteAllText writes an empty file, and the table path is left
            // out of the script's arguments.
            File.WriteAllText( tablePath, cards );
            // The script is reached four directories above the test output folder.
            string script = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/admintool.sh" );
            string args = script + " " + removeToLock + " " + logonType + ( cards == null ? "" : " " + tablePath );
            using ( Process process = Process.Start( new ProcessStartInfo( "sh", args ) { UseShellExecute = false } ) )
            {
                // Waiting for exit ensures the settings are written before Main or the next tick
                // reads them.
                process.WaitForExit( );
            }
        }

        /// <summary>
        /// Writes RemoveToLock 1 with the full table, then builds Main and clears its CSV log so
        /// that only this test's lines are counted. One tick brings monitoring into its no-card
        /// state, which the tests expect to be Blocking.
        /// </summary>
        private void Start( int logonType = 0 )
        {
            WriteRegistry( 1, logonType, table );
            main = new Main( );
            File.Delete( CSV.FilePath );
            Tick( );
        }

        private static void Card( string idm )
        {
            string path = Path.Combine( stubDir, "card" );
            if ( idm == null )
            {
                File.Delete( path );
            }
            else
            {
                File.WriteAllText( path, idm );
            }
        }

        /// <summary>
        /// The stand-in hands the event to the hooks at the next reading of the card.
        /// </summary>
        private void Tick( string stubEvent = null )
        {
            if ( stubEvent != null )
            {
                // Events are appended one per line, so a string holding newlines queues several
                // events for the same tick.
                File.AppendAllText( Path.Combine( stubDir, "events" ), stubEvent + "\n" );
            }
            // Invokes the private timer handler directly with a null sender, so each test decides
            // exactly when a check happens instead of waiting on a real timer.
            typeof( Main ).GetMethod( "tmr_Tick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( main, new object[ ] { null, EventArgs.Empty } );
        }

        private static string Output
        {
            get { return File.ReadAllText( Path.Combine( stubDir, "output" ) ); }
        }

        private T Field<T>( object form, string name )
        {
            // Reads a private instance field by name; a renamed field makes GetField return null
            // and the call throw.
            return ( T )form.GetType( ).GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form );
        }

        private CardWaiting Prompt
        {
            get { return Field<CardWaiting>( main, "cardWaiting" ); }
        }

        private PINWaiting PINScreen
        {
            get { return Field<PINWaiting>( main, "pinWaiting" ); }
        }

        private static InputMonitoringState State
        {
            get { return Context.GetInstance( ).State; }
        }

        /// <summary>
        /// Neither Blocking nor Free is true while the PIN screen waits, because then only
        /// KeyboardHookForPINWait runs.
        /// </summary>
        private static bool Blocking
        {
            get { return KeyboardHook.IsHooking && MouseHook.IsHooking && !KeyboardHookForPINWait.IsHooking; }
        }

        private static bool Free
        {
            get { return !KeyboardHook.IsHooking && !MouseHook.IsHooking && !KeyboardHookForPINWait.IsHooking; }
        }

        private void EnterPIN( string pin )
        {
            Field<TextBox>( PINScreen, "txtPIN" ).Text = pin;
            // Sets the text and then calls the private KeyDown handler with Enter, which submits
            // the PIN without the form receiving real keystrokes.
            typeof( PINWaiting ).GetMethod( "txtPIN_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( PINScreen, new object[ ] { null, new KeyEventArgs( Keys.Enter ) } );
        }

        [Fact]
        public void KeyWithoutCardIsBlockedAndBringsThePrompt( )
        {
            Start( );
            Assert.True( Blocking );
            Assert.False( Prompt.Visible );

            // The prompt stays hidden until blocked input arrives; one blocked key is enough to
            // show it.
            Tick( "key 65" );

            Assert.Equal( "key 65 blocked\n", Output );
            Assert.True( Prompt.Visible );
            Assert.Equal( "登録済みカードをかざしてください。", Prompt.Message );
        }

        [Fact]
        public void OnlyAMouseButtonPressBringsThePrompt( )
        {
            Start( );

            // The first three mouse events are blocked without showing the prompt; only the event
            // in the next tick brings it up.
            Tick( "mouse 0x200\nmouse 0x202\nmouse 0x20A" );
            Assert.Equal( "mouse 0x200 blocked\nmouse 0x202 blocked\nmouse 0x20A blocked\n", Output );
            Assert.False( Prompt.Visible );

            Tick( "mouse 0x20B 1" );
            Assert.True( Prompt.Visible );
        }

        [Theory]
        [InlineData( "FFFFFFFFFFFFFFFF", InputMonitoringState.NotRegistedCardWatch, "未登録カードです。" )]
        [InlineData( OtherUserCard, InputMonitoringState.RegistedNotLoginUserCardWatch1, "ログイン中ユーザの登録済みカードをかざしてください。" )]
        [InlineData( OtherDomainCard, InputMonitoringState.RegistedNotLoginUserCardWatch2, "" )]
        public void CardsThatDoNotLetInputGoBringThePrompt( string card, InputMonitoringState state, string message )
        {
            Start( );
            Card( card );
            Tick( );

            Assert.Equal( state, State );
            Assert.True( Blocking );
            Assert.True( Prompt.Visible );
            Assert.Equal( message, Prompt.Message );
        }

        [Fact]
        public void LoginUsersCardLetsInputGoUntilItIsTakenOff( )
        {
            Start( );
            Tick( "key 65" );

            Card( LoginCard );
            Tick( );
            Assert.Equal( InputMonitoringState.RegistedCardInputAllow, State );
            Assert.True( Free );
            Assert.False( Prompt.Visible );

            Card( null );
            Tick( );
            Assert.Equal( InputMonitoringState.NoCardWatch, State );
            Assert.True( Blocking );

            // Hiding the prompt cleared Force, so an unregistered card brings it up by itself.
            Card( "FFFFFFFFFFFFFFFF" );
            Tick( );
            Assert.True( Prompt.Visible );
        }

        [Fact]
        public void WithoutCardTableNoMonitoringStarts( )
        {
            // With no table passed, Main ends monitoring at construction, and no hook is started.
            WriteRegistry( 1, 0, null );
            main = new Main( );

            Assert.Equal( InputMonitoringState.ForceEnd, State );
            Assert.True( Free );
        }

        [Fact]
        public void PINEntryIsLoggedWithGrantRemovalAndError( )
        {
            // With logon type 1 a matching card leads to PIN entry instead of freeing input at
            // once.
            Start( 1 );
            Card( LoginCard );
            Tick( );
            Assert.Equal( InputMonitoringState.RegistedCardPINWatch, State );
            Assert.True( PINScreen.Visible );
            Assert.True( KeyboardHookForPINWait.IsHooking && !KeyboardHook.IsHooking && !MouseHook.IsHooking );
            // While the PIN screen waits, key events pass so the PIN can be typed.
            Tick( "key 65" );
            Assert.Equal( "key 65 passed\n", Output );

            EnterPIN( "1234" );
            Tick( );
            Assert.True( Free );
            Assert.False( PINScreen.Visible );

            Card( null );
            Tick( );
            Assert.True( Blocking );

            Card( LoginCard );
            Tick( );
            EnterPIN( "9999" );
            // A wrong PIN sets the error label at once; the following tick keeps the PIN screen
            // open in the PIN watch state.
            Assert.Equal( "PINが違います。", Field<Label>( PINScreen, "lblError" ).Text );
            Tick( );
            Assert.Equal( InputMonitoringState.RegistedCardPINWatch, State );
            Assert.True( PINScreen.Visible );

            // Only the grant, the removal and the error are logged, in that order. Each line
            // starts with a yyyy/MM/dd HH:mm:ss timestamp, then machine, domain, user, IdM and the
            // state name.
            string[ ] lines = File.ReadAllLines( CSV.FilePath );
            string who = "," + Environment.MachineName + "," + domain + "," + user + "," + LoginCard + ",";
            Assert.Equal( 3, lines.Length );
            Assert.EndsWith( who + "RegistedCardPINInputAllow", lines[ 0 ] );
            Assert.EndsWith( who + "NoCardWatch", lines[ 1 ] );
            Assert.EndsWith( who + "RegistedCardPINError", lines[ 2 ] );
            Assert.Matches( @"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d,", lines[ 0 ] );
        }

        [Fact]
        public void EntryWithoutPINNeverLetsInputGo( )
        {
            Start( 1 );
            Card( NoPINCard );
            Tick( );
            Assert.Equal( InputMonitoringState.RegistedCardNotRegistedPINWatch, State );

            EnterPIN( "" );
            // An empty entry for a card without a PIN sets the error state immediately. The next
            // tick returns to the watch state with the main keyboard hook still off, so input is
            // never let go.
            Assert.Equal( InputMonitoringState.RegistedCardPINError, State );
            Tick( );

            Assert.Equal( InputMonitoringState.RegistedCardNotRegistedPINWatch, State );
            Assert.False( KeyboardHook.IsHooking );
        }

        [Theory]
        [InlineData( 6, InputMonitoringState.ForceEnd )]
        [InlineData( 7, InputMonitoringState.ForceEnd )]
        [InlineData( 8, InputMonitoringState.NoCardWatch )]
        public void LockAndLogoffEndTheProgram( int session, InputMonitoringState state )
        {
            Start( );
            Tick( "session " + session );
            // Pumps the message loop ten times with 20 ms pauses, giving the session event time to
            // be handled before the final tick judges the state.
            for ( int i = 0; i < 10; i++ )
            {
                Application.DoEvents( );
                Thread.Sleep( 20 );
            }
            Tick( );

            Assert.Equal( state, State );
            // Input is expected to be free only when the program ended, and blocked again for the
            // session value that returns to NoCardWatch.
            Assert.Equal( state == InputMonitoringState.ForceEnd, Free );
        }

        [Fact]
        public void AdminMaintenanceFreesInputAndReloadsTheTable( )
        {
            Start( );
            Tick( "key 65" );
            string adminTool = Path.Combine( stubDir, Const.AdminTool );
            // A copy of /bin/sleep under the admin tool's name gives a process with that name that
            // runs for 30 seconds.
            File.Copy( "/bin/sleep", adminTool, true );
            using ( Process process = Process.Start( adminTool, "30" ) )
            {
                Tick( );
                Assert.Equal( InputMonitoringState.AdminMaintenance, State );
                Assert.True( Free );
                Assert.False( Prompt.Visible );

                // The table is rewritten during maintenance with only a new card. The test expects
                // the new card to be allowed after the process is killed, so the table is read
                // again when maintenance ends.
                WriteRegistry( 1, 0, "CCCCCCCCCCCCCCCC," + user + "," + domain + ",\n" );
                Card( "CCCCCCCCCCCCCCCC" );
                Tick( );
                process.Kill( );
                process.WaitForExit( );
            }
            Tick( );

            Assert.Equal( InputMonitoringState.RegistedCardInputAllow, State );
        }

        [Fact]
        public void RemoveToLockTurnedOffFreesInputAndTurnedOnBlocksAgain( )
        {
            Start( );
            Tick( "key 65" );

            // With RemoveToLock 0, the next tick frees input and hides the prompt; setting it back
            // to 1 blocks again on the tick after that.
            WriteRegistry( 0, 0, table );
            Tick( );
            Assert.True( Free );
            Assert.False( Prompt.Visible );

            WriteRegistry( 1, 0, table );
            Tick( );
            Assert.True( Blocking );
        }

        [Fact]
        public void RemoteSessionFreesInputAndTheCardIsJudgedAgainAfterIt( )
        {
            Start( );
            Card( LoginCard );
            Tick( );

            // SetRDPConnectTrying changes the state at once, without a tick. Clearing it drops to
            // NoCardWatch, and SetCurrentCardId then judges the card still on the reader again.
            Context.GetInstance( ).SetRDPConnectTrying( true );
            Assert.Equal( InputMonitoringState.RDPConnectTrying, State );

            Context.GetInstance( ).SetRDPConnectTrying( false );
            Assert.Equal( InputMonitoringState.NoCardWatch, State );
            Context.GetInstance( ).SetCurrentCardId( );
            Assert.Equal( InputMonitoringState.RegistedCardInputAllow, State );
        }
    }
}
