/*
 * A card prompt window whose label text is set through Message. Its Force flag is cleared whenever
 * the window is hidden, so a flag raised for one showing never carries into the next.
 */
using System;
using System.Windows.Forms;

namespace OctpassInputIgnore.Forms
{
    /// <summary>
    /// カードをかざすよう促す画面
    /// </summary>
    public partial class CardWaiting : Form
    {
        public CardWaiting( )
        {
            InitializeComponent( );
        }

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        /// <summary>
        /// 入力があって表示した。画面を隠すと下ろす
        /// </summary>
        public bool Force { get; set; }

        protected override void OnVisibleChanged( EventArgs e )
        {
            if ( !Visible )
            {
                // Force is cleared before the base call, so VisibleChanged handlers already see it
                // as false.
                Force = false;
            }
            base.OnVisibleChanged( e );
        }
    }
}
