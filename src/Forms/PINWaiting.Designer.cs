namespace OctpassInputIgnore.Forms
{
    partial class PINWaiting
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
            this.lblMessage = new System.Windows.Forms.Label( );
            this.txtPIN = new System.Windows.Forms.TextBox( );
            this.lblError = new System.Windows.Forms.Label( );
            this.SuspendLayout( );
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point( 40, 40 );
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = "PINを入力して Enter キーを押してください。";
            // 
            // txtPIN
            // 
            this.txtPIN.Location = new System.Drawing.Point( 40, 80 );
            this.txtPIN.Name = "txtPIN";
            this.txtPIN.Size = new System.Drawing.Size( 240, 26 );
            this.txtPIN.UseSystemPasswordChar = true;
            this.txtPIN.KeyDown += new System.Windows.Forms.KeyEventHandler( this.txtPIN_KeyDown );
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point( 40, 120 );
            this.lblError.Name = "lblError";
            // 
            // PINWaiting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 640, 480 );
            this.Controls.Add( this.lblMessage );
            this.Controls.Add( this.txtPIN );
            this.Controls.Add( this.lblError );
            this.Font = new System.Drawing.Font( "MS UI Gothic", 14F );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PINWaiting";
            this.ShowInTaskbar = false;
            this.Text = "PIN認証";
            this.TopMost = true;
            this.ResumeLayout( false );
            this.PerformLayout( );
        }

        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.TextBox txtPIN;
        private System.Windows.Forms.Label lblError;
    }
}
