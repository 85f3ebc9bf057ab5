/*
 * A Windows Forms settings dialog for login and playback options, whose values live only in its
 * controls and are read or set through the public properties. Two rules link the checkboxes: the
 * memory-card option is usable only while TCPMP is checked, and checking Canada clears and
 * disables CD quality. Both the property setters and the CheckStateChanged handlers enforce these
 * rules.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
namespace SiriusWM5
{
	public class frmSettings : Form
	{
		private System.Windows.Forms.TextBox txtPass;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblLogin;
		private System.Windows.Forms.CheckBox chkGuest;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.MenuItem mnuSettings_Save;
		private System.Windows.Forms.CheckBox chkTCPMP;
		private System.Windows.Forms.CheckBox chkMemCard;
		private System.Windows.Forms.CheckBox chkInfo;
		private System.Windows.Forms.CheckBox chkCDQ;
		private System.Windows.Forms.CheckBox chkCanada;
		private System.Windows.Forms.MainMenu mnuSettings;
		public frmSettings()
		{
			InitializeComponent();
		}
		protected override void Dispose(bool disposing) { base.Dispose(disposing); }
		private void InitializeComponent()
		{
			this.mnuSettings = new System.Windows.Forms.MainMenu();
			this.mnuSettings_Save = new System.Windows.Forms.MenuItem();
			this.txtPass = new System.Windows.Forms.TextBox();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblLogin = new System.Windows.Forms.Label();
			this.chkGuest = new System.Windows.Forms.CheckBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.chkTCPMP = new System.Windows.Forms.CheckBox();
			this.chkMemCard = new System.Windows.Forms.CheckBox();
			this.chkInfo = new System.Windows.Forms.CheckBox();
			this.chkCDQ = new System.Windows.Forms.CheckBox();
			this.chkCanada = new System.Windows.Forms.CheckBox();
			//
			//  mnuSettings_Save
			//
			this.mnuSettings.MenuItems.Add( this.mnuSettings_Save );
			this.mnuSettings_Save.Text = "&Save";
			this.mnuSettings_Save.Click += new System.EventHandler( this.mnuSettings_Save_Click );
			//
			//  txtPass
			//
			this.txtPass.Location = new System.Drawing.Point( 59, 49 );
			this.txtPass.PasswordChar = '*'; // Show * instead of the actual character
			this.txtPass.Size = new System.Drawing.Size( 101, 24 );
			//
			//  txtUser
			//
			this.txtUser.Location = new System.Drawing.Point( 59, 23 );
			this.txtUser.Size = new System.Drawing.Size( 101, 24 );
			//
			//  lblLogin
			//
			this.lblLogin.Location = new System.Drawing.Point( 7, 23 );
			this.lblLogin.Size = new System.Drawing.Size( 46, 24 );
			this.lblLogin.Text = "login";
			//
			//  chkGuest
			//
			this.chkGuest.Location = new System.Drawing.Point( 59, 3 );
			this.chkGuest.Size = new System.Drawing.Size( 101, 19 );
			this.chkGuest.Text = "Guest";
			//
			//  lblPassword
			//
			this.lblPassword.Location = new System.Drawing.Point( 7, 49 );
			this.lblPassword.Size = new System.Drawing.Size( 46, 24 );
			this.lblPassword.Text = "pass";
			//
			//  chkTCPMP
			//
			this.chkTCPMP.Font = new System.Drawing.Font( "Segoe Condensed", 10F, FontStyle.Regular );
			this.chkTCPMP.Location = new System.Drawing.Point( 7, 78 );
			this.chkTCPMP.Size = new System.Drawing.Size( 166, 21 );
			this.chkTCPMP.Text = "Use TCPMP";
			this.chkTCPMP.CheckStateChanged += new System.EventHandler( this.chkTCPMP_CheckStateChanged );
			//
			//  chkMemCard
			//
			this.chkMemCard.Font = new System.Drawing.Font( "Segoe Condensed", 10F, FontStyle.Regular );
			this.chkMemCard.Location = new System.Drawing.Point( 7, 99 );
			this.chkMemCard.Size = new System.Drawing.Size( 166, 19 );
			this.chkMemCard.Text = "TCPMP On MemCard";
			//
			//  chkInfo
			//
			this.chkInfo.Font = new System.Drawing.Font( "Segoe Condensed", 10F, FontStyle.Regular );
			this.chkInfo.Location = new System.Drawing.Point( 7, 118 );
			this.chkInfo.Size = new System.Drawing.Size( 166, 21 );
			this.chkInfo.Text = "Show Song Info";
			//
			//  chkCDQ
			//
			this.chkCDQ.Font = new System.Drawing.Font( "Segoe Condensed", 10F, FontStyle.Regular );
			this.chkCDQ.Location = new System.Drawing.Point( 7, 139 );
			this.chkCDQ.Size = new System.Drawing.Size( 166, 21 );
			this.chkCDQ.Text = "CD Quality Stream";
			//
			//  chkCanada
			//
			this.chkCanada.Font = new System.Drawing.Font( "Segoe Condensed", 10F, FontStyle.Regular );
			this.chkCanada.Location = new System.Drawing.Point( 7, 160 );
			this.chkCanada.Size = new System.Drawing.Size( 166, 19 );
			this.chkCanada.Text = "Sirius Canada";
			this.chkCanada.CheckStateChanged += new System.EventHandler( this.chkCanada_CheckStateChanged );
			//
			//  frmSettings
			//
			this.ClientSize = new System.Drawing.Size( 176, 180 );
			this.Controls.Add( this.chkCanada );
			this.Controls.Add( this.lblPassword );
			this.Controls.Add( this.chkGuest );
			this.Controls.Add( this.lblLogin );
			this.Controls.Add( this.txtUser );
			this.Controls.Add( this.txtPass );
			this.Controls.Add( this.chkTCPMP );
			this.Controls.Add( this.chkMemCard );
			this.Controls.Add( this.chkInfo );
			this.Controls.Add( this.chkCDQ );
			this.Menu = this.mnuSettings;
			this.Text = "Settings";
		}
		public bool Guest
		{
			get { return chkGuest.Checked; }
			set { chkGuest.Checked = value; }
		}
		public string UserName
		{
			// Leading and trailing spaces are trimmed on read, so a value set as " bob " reads
			// back as "bob".
			get { return txtUser.Text.Trim(); }
			set { txtUser.Text = value; }
		}
		public string Password
		{
			get { return txtPass.Text.Trim(); }
			set { txtPass.Text = value; }
		}
		public bool TCPMP
		{
			get { return chkTCPMP.Checked; }
			set {
			    // The rule is applied here as well because assigning the same Checked value raises
			    // no CheckStateChanged, so the handler would not run.
			    chkTCPMP.Checked = value;
			    if( value ) chkMemCard.Enabled = true;
			    else { chkMemCard.Checked = false; chkMemCard.Enabled = false; }
			}
		}
		public bool MemCard
		{
			get { return chkMemCard.Checked; }
			set { chkMemCard.Checked = value; }
		}
		public bool Info
		{
			get { return chkInfo.Checked; }
			set { chkInfo.Checked = value; }
		}
		public bool CDQ
		{
			get { return chkCDQ.Checked; }
			set { chkCDQ.Checked = value; }
		}
		public bool Canada
		{
			get { return chkCanada.Checked; }
			set { chkCanada.Checked = value;
			    // The rule is repeated for the same reason as in TCPMP: the handler fires only on
			    // a real change.
			    if( value ) { chkCDQ.Checked = false; chkCDQ.Enabled = false; }
			    else chkCDQ.Enabled = true; }
		}
		private void mnuSettings_Save_Click( object sender, System.EventArgs e )
		{
			// Save only closes the form; callers take the values from the properties.
			Close();
		}
		private void chkTCPMP_CheckStateChanged( object sender, System.EventArgs e )
		{
			// Unchecking also clears MemCard, so a disabled box cannot still report true.
			if( chkTCPMP.Checked ) chkMemCard.Enabled = true;
			else { chkMemCard.Checked = false; chkMemCard.Enabled = false; }
		}
		private void chkCanada_CheckStateChanged( object sender, System.EventArgs e )
		{
			if( chkCanada.Checked ) { chkCDQ.Checked = false; chkCDQ.Enabled = false; }
			else chkCDQ.Enabled = true;
		}
	}
}
