/*
 * A full-screen PIN entry window. Each Enter passes the typed text to the shared Context and
 * empties the box. The window then shows an error only if Context has moved into an error state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using OctpassInputIgnore.Misc;

namespace OctpassInputIgnore.Forms
{
    /// <summary>
    /// PINの入力画面（全画面）
    /// </summary>
    public partial class PINWaiting : Form
    {
        public PINWaiting( )
        {
            InitializeComponent( );
        }

        protected override void OnVisibleChanged( EventArgs e )
        {
            base.OnVisibleChanged( e );
            if ( Visible )
            {
                // The window is resized on every showing to cover the whole primary screen,
                // because the designer gives it a fixed size and no border.
                Bounds = Screen.PrimaryScreen.Bounds;
                Activate( );
                txtPIN.Focus( );
            }
        }

        private void txtPIN_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyCode != Keys.Enter )
            {
                return;
            }
            // This stops Enter from also reaching the text box as a key press.
            e.SuppressKeyPress = true;

            Context.GetInstance( ).SetInputPIN( txtPIN.Text );
            txtPIN.Clear( );

            // The state is read after SetInputPIN, so the label shows the result of this entry and
            // clears on success or when the PIN is not being watched.
            lblError.Text = Const.ErrorInputState.Contains( Context.GetInstance( ).State ) ? "PINが違います。" : "";
        }
    }
}
