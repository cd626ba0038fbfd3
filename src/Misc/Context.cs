/*
 * The single shared holder of the monitoring state. Initialize must run first, to load the user,
 * logon type, log path and card table, and CardWatchStart must open the reader before
 * SetCurrentCardId polls it. Each poll compares the IDm it reads with the last one. Only when it
 * has changed does it re-derive State, from whether a card is present, registered, owned by the
 * logged-on user and domain, and whether a PIN is required. The other public calls switch State
 * for PIN entry, maintenance, remote connection and lock; Rejudge forgets the last reading so that
 * the next poll decides afresh.
 */
using System;
using System.Diagnostics;
using System.IO;
using OctpassInputIgnore.Enum;

namespace OctpassInputIgnore.Misc
{
    /// <summary>
    /// 入力監視の状態を持つ（シングルトン）
    /// </summary>
    public sealed class Context
    {
        /// <summary>
        /// The instance is created during type initialization, so GetInstance always returns this
        /// one object.
        /// </summary>
        private static readonly Context instance = new Context( );

        public static Context GetInstance( )
        {
            return instance;
        }

        private Context( )
        {
        }

        public InputMonitoringState State { get; private set; }

        private string userName;
        private string domainName;
        /// <summary>
        /// Read once in Initialize; a value of 1 makes a registered, matching card also need a PIN.
        /// </summary>
        private int logonType;
        private UserTable userTable;
        private IntPtr pasori;

        // The last reading: the card's IDm, "" for no card, null once it is forgotten.
        private string cardId;
        /// <summary>
        /// The table entry matched for cardId, or null for no card or an unregistered one; SetUser
        /// and the PIN methods read it.
        /// </summary>
        private UserTable.Entry card;

        public void Initialize( string exePath, string userName, string machineName, string domainName )
        {
            this.userName = userName;
            this.domainName = domainName;
            logonType = Registory.GetLogonType( );
            // This starts as null rather than "", so the first poll always differs and sets a
            // state even when no card is present.
            cardId = null;
            CSV.FilePath = Path.ChangeExtension( exePath, ".csv" );

            // ReLoadEnc also builds userTable, so it must succeed before any poll can look a card
            // up.
            State = ReLoadEnc( ) ? InputMonitoringState.Initialize : InputMonitoringState.ForceEnd;
        }

        public void CardWatchStart( )
        {
            // The handle is kept in pasori and reused by every later poll.
            pasori = Felica.pasori_open( null );
            Felica.pasori_init( pasori );
        }

        public void SetCurrentCardId( )
        {
            // ロック中なら終了する（ログオン時に再び起動される）
            if ( State == InputMonitoringState.WindowsLock )
            {
                State = InputMonitoringState.ForceEnd;
                return;
            }

            string id = "";
            // Polls the reader once; a zero handle means no card, and id stays "". For a found
            // card, the 8-byte IDm becomes 16 uppercase hex digits: bytes 0x01 0x2E give "01-2E",
            // then "012E".
            IntPtr felica = Felica.felica_polling( pasori, 0xFFFF, 0, 0 );
            if ( felica != IntPtr.Zero )
            {
                byte[ ] idm = new byte[ 8 ];
                Felica.felica_getidm( felica, idm );
                Felica.felica_free( felica );
                id = BitConverter.ToString( idm ).Replace( "-", "" );
            }

            // 前回と同じ読み取り結果なら状態を変えない
            if ( id == cardId )
            {
                return;
            }
            // The reading is stored before judging, so a card left in place is judged only once. A
            // PIN error or allow state then lasts until the reading changes or Rejudge runs.
            cardId = id;
            // The lookup ignores case, because the table's dictionary compares IDs with
            // OrdinalIgnoreCase.
            card = id == "" ? null : userTable.Find( id );

            if ( id == "" )
            {
                State = InputMonitoringState.NoCardWatch;
            }
            else if ( card == null )
            {
                State = InputMonitoringState.NotRegistedCardWatch;
            }
            else if ( !string.Equals( card.UserName, userName, StringComparison.OrdinalIgnoreCase ) )
            {
                // The card belongs to another user; the compare ignores case, so "ABC" and "abc"
                // count as the same name.
                State = InputMonitoringState.RegistedNotLoginUserCardWatch1;
            }
            else if ( !string.Equals( card.DomainName, domainName, StringComparison.OrdinalIgnoreCase ) )
            {
                // The same user name in a different domain gets its own state.
                State = InputMonitoringState.RegistedNotLoginUserCardWatch2;
            }
            else if ( logonType == 1 )
            {
                // With a matching user and domain, logonType 1 requires a PIN; any other value
                // allows input with the card alone.
                State = PINWatchState( );
            }
            else
            {
                State = InputMonitoringState.RegistedCardInputAllow;
            }
        }

        private InputMonitoringState PINWatchState( )
        {
            // An empty PIN in the table means none is registered, and SetInputPIN then treats
            // every entry as wrong.
            return card.PIN == "" ? InputMonitoringState.RegistedCardNotRegistedPINWatch : InputMonitoringState.RegistedCardPINWatch;
        }

        public void SetInputPIN( string pin )
        {
            // Only the two PIN-watch states react; in any other state the entered text is ignored.
            if ( State == InputMonitoringState.RegistedCardPINWatch )
            {
                // The compare is exact and case-sensitive.
                State = pin == card.PIN ? InputMonitoringState.RegistedCardPINInputAllow : InputMonitoringState.RegistedCardPINError;
            }
            else if ( State == InputMonitoringState.RegistedCardNotRegistedPINWatch )
            {
                // With no PIN registered, every entry, even an empty one, is an error.
                State = InputMonitoringState.RegistedCardPINError;
            }
        }

        /// <summary>
        /// Goes back from the error state to the PIN-watch state for the current card, so the user
        /// can try again.
        /// </summary>
        public void ResetErrorState( )
        {
            if ( State == InputMonitoringState.RegistedCardPINError )
            {
                State = PINWatchState( );
            }
        }

        public void SetAdminMaintenance( )
        {
            // Any running process with that name forces maintenance over the current state. Once
            // it is gone, the state changes only if it was still maintenance.
            Process[ ] processes = Process.GetProcessesByName( Const.AdminTool );
            if ( processes.Length > 0 )
            {
                State = InputMonitoringState.AdminMaintenance;
            }
            else if ( State == InputMonitoringState.AdminMaintenance )
            {
                Rejudge( );
            }
        }

        public void SetRDPConnectTrying( bool isTrying )
        {
            if ( isTrying )
            {
                State = InputMonitoringState.RDPConnectTrying;
            }
            else if ( State == InputMonitoringState.RDPConnectTrying )
            {
                Rejudge( );
            }
        }

        /// <summary>
        /// The card is judged again at the next reading.
        /// </summary>
        private void Rejudge( )
        {
            // NoCardWatch together with a null cardId means the next poll's reading, even "",
            // differs from null, so State is derived again from scratch.
            State = InputMonitoringState.NoCardWatch;
            cardId = null;
        }

        public void SetWindowsLockState( )
        {
            // The next SetCurrentCardId sees this state and switches to ForceEnd instead of
            // polling.
            State = InputMonitoringState.WindowsLock;
        }

        /// <summary>
        /// Returns false, keeping the table, when device01 is missing.
        /// </summary>
        public bool ReLoadEnc( )
        {
            // On success the old table is replaced, so later lookups see new registrations; card
            // and cardId keep the earlier match until the reading changes.
            byte[ ] enc = Registory.GetDevice01( );
            if ( enc == null )
            {
                return false;
            }

            userTable = new UserTable( enc, Program.cryptKey );
            return true;
        }

        public void SetUser( UserTable.Entry user )
        {
            // This needs a matched card; with card null it throws.
            user.CardId = card.CardId;
            user.UserName = card.UserName;
            user.DomainName = card.DomainName;
        }
    }
}
