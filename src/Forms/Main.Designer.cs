namespace OctpassInputIgnore.Forms
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent( )
        {
            this.components = new System.ComponentModel.Container( );
            this.tmr = new System.Windows.Forms.Timer( this.components );
            this.SuspendLayout( );
            // 
            // tmr
            // 
            this.tmr.Interval = 750;
            this.tmr.Tick += new System.EventHandler( this.tmr_Tick );
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 284, 262 );
            this.Name = "Main";
            this.Text = "Main";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.Main_FormClosing );
            this.ResumeLayout( false );
        }

        private System.Windows.Forms.Timer tmr;
    }
}
