/*
 * Drives the main window of a VPN tool. It loads host, username and two password fields from
 * Manager and writes each edit back through Manager's Save methods. After each edit it asks
 * Manager whether Connect may be enabled. The connect button starts a connection or a disconnect
 * through Manager, and the public Connecting, Connected and ConnectError methods switch between a
 * 100 ms timer that animates the tray icon and button text and a 1 s timer that counts connected
 * time. Both tick handlers are static and reach the form through self, so only the most recently
 * constructed form receives them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;

using SoldaZo.VpnUtility.Properties;

namespace SoldaZo.VpnUtility
{
	public class MainForm : Form
	{
		private IContainer components;

		public Button ConnectButton;
		public TextBox StatusTextBox;
		public Manager Manager { get; set; }
		private Label hostLabel;
		private TextBox Host;
		private Label statusLabel;
		private Label usernameLabel;
		private TextBox Username;
		private Label password1Label;
		private TextBox Password1;
		private Label password2Label;
		private TextBox Password2;
		private Label passwordMismatch;
		private Label connectedFor;
		public Label connectionTimeLabel;
		private Button help;
		private Button ExitButton;
		private Label versionLabel;
		/// <summary>
		/// Background colour for the focused text box. inactiveColor is read from Host once the
		/// controls exist, so leaving a box restores its original colour.
		/// </summary>
		private Color activeColor = Color.LightGoldenrodYellow;
		private PictureBox countryFlag;
		private Image usFlag = Resources.us_64x64;
		private Image ukFlag = Resources.uk_64x64;
		private CheckBox doNotSave;
		private GroupBox accountGroupBox;
		private GroupBox statusGroupBox;
		private Button optionsButton;

		/// <summary>
		/// Index of the logo resource shown on the next animation tick. The first tick after
		/// Connecting shows logo0, then it cycles 1 to 7.
		/// </summary>
		private int logoNum;
		/// <summary>
		/// Number of dots appended to the connect button text since it was last reset to the cancel
		/// caption.
		/// </summary>
		private int connectButtonDots;

		public NotifyIcon notifyIcon { get; set; }
		private LinkLabel buyVPN;
		private LinkLabel whatsMyIp;
		private System.Windows.Forms.Timer timer;
		/// <summary>
		/// Seconds connected. It is incremented before display and reset to zero by StopTimer.
		/// </summary>
		private long elapsed;
		private System.Windows.Forms.Timer rotateLogoTimer;
		private bool connected;

		/// <summary>
		/// Lets the static timer handlers reach the instance.
		/// </summary>
		private static MainForm self;
		private Color inactiveColor;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager( typeof( MainForm ) );
			this.ConnectButton = new System.Windows.Forms.Button();
			this.StatusTextBox = new System.Windows.Forms.TextBox();
			this.Host = new System.Windows.Forms.TextBox();
			this.hostLabel = new System.Windows.Forms.Label();
			this.password1Label = new System.Windows.Forms.Label();
			this.Password1 = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.Username = new System.Windows.Forms.TextBox();
			this.statusLabel = new System.Windows.Forms.Label();
			this.password2Label = new System.Windows.Forms.Label();
			this.Password2 = new System.Windows.Forms.TextBox();
			this.passwordMismatch = new System.Windows.Forms.Label();
			this.connectedFor = new System.Windows.Forms.Label();
			this.connectionTimeLabel = new System.Windows.Forms.Label();
			this.help = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.versionLabel = new System.Windows.Forms.Label();
			this.countryFlag = new System.Windows.Forms.PictureBox();
			this.doNotSave = new System.Windows.Forms.CheckBox();
			this.accountGroupBox = new System.Windows.Forms.GroupBox();
			this.statusGroupBox = new System.Windows.Forms.GroupBox();
			this.optionsButton = new System.Windows.Forms.Button();
			this.buyVPN = new System.Windows.Forms.LinkLabel();
			this.whatsMyIp = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.countryFlag)).BeginInit();
			this.accountGroupBox.SuspendLayout();
			this.statusGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// ConnectButton
			// 
			resources.ApplyResources(this.ConnectButton, "ConnectButton");
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.UseVisualStyleBackColor = true;
			this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
			// 
			// StatusTextBox
			// 
			resources.ApplyResources(this.StatusTextBox, "StatusTextBox");
			this.StatusTextBox.Name = "StatusTextBox";
			this.StatusTextBox.TabStop = false;
			// 
			// Host
			// 
			resources.ApplyResources(this.Host, "Host");
			this.Host.Name = "Host";
			this.Host.TextChanged += new System.EventHandler(this.Host_TextChanged);
			this.Host.Enter += new System.EventHandler(this.Host_Enter);
			this.Host.Leave += new System.EventHandler(this.Host_Leave);
			// 
			// hostLabel
			// 
			resources.ApplyResources(this.hostLabel, "hostLabel");
			this.hostLabel.Name = "hostLabel";
			// 
			// password1Label
			// 
			resources.ApplyResources(this.password1Label, "password1Label");
			this.password1Label.Name = "password1Label";
			// 
			// Password1
			// 
			resources.ApplyResources(this.Password1, "Password1");
			this.Password1.Name = "Password1";
			this.Password1.UseSystemPasswordChar = true;
			this.Password1.TextChanged += new System.EventHandler(this.Password1_TextChanged);
			this.Password1.Enter += new System.EventHandler(this.Password1_Enter);
			this.Password1.Leave += new System.EventHandler(this.Password1_Leave);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// Username
			// 
			resources.ApplyResources(this.Username, "Username");
			this.Username.Name = "Username";
			this.Username.TextChanged += new System.EventHandler(this.Username_TextChanged);
			this.Username.Enter += new System.EventHandler(this.Username_Enter);
			this.Username.Leave += new System.EventHandler(this.Username_Leave);
			// 
			// statusLabel
			// 
			resources.ApplyResources(this.statusLabel, "statusLabel");
			this.statusLabel.Name = "statusLabel";
			// 
			// password2Label
			// 
			resources.ApplyResources(this.password2Label, "password2Label");
			this.password2Label.Name = "password2Label";
			// 
			// Password2
			// 
			resources.ApplyResources(this.Password2, "Password2");
			this.Password2.Name = "Password2";
			this.Password2.UseSystemPasswordChar = true;
			this.Password2.TextChanged += new System.EventHandler(this.Password2_TextChanged);
			this.Password2.Enter += new System.EventHandler(this.Password2_Enter);
			this.Password2.Leave += new System.EventHandler(this.Password2_Leave);
			// 
			// passwordMismatch
			// 
			resources.ApplyResources(this.passwordMismatch, "passwordMismatch");
			this.passwordMismatch.ForeColor = System.Drawing.SystemColors.ControlText;
			this.passwordMismatch.MaximumSize = new System.Drawing.Size(85, 0);
			this.passwordMismatch.Name = "passwordMismatch";
			// 
			// connectedFor
			// 
			resources.ApplyResources(this.connectedFor, "connectedFor");
			this.connectedFor.Name = "connectedFor";
			// 
			// connectionTimeLabel
			// 
			resources.ApplyResources(this.connectionTimeLabel, "connectionTimeLabel");
			this.connectionTimeLabel.Name = "connectionTimeLabel";
			// 
			// help
			// 
			resources.ApplyResources(this.help, "help");
			this.help.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.help.Name = "help";
			this.help.UseVisualStyleBackColor = true;
			this.help.Click += new System.EventHandler(this.help_Click);
			// 
			// ExitButton
			// 
			resources.ApplyResources(this.ExitButton, "ExitButton");
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.UseVisualStyleBackColor = true;
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// versionLabel
			// 
			resources.ApplyResources(this.versionLabel, "versionLabel");
			this.versionLabel.Name = "versionLabel";
			// 
			// countryFlag
			// 
			resources.ApplyResources(this.countryFlag, "countryFlag");
			this.countryFlag.Name = "countryFlag";
			this.countryFlag.TabStop = false;
			// 
			// doNotSave
			// 
			resources.ApplyResources(this.doNotSave, "doNotSave");
			this.doNotSave.Name = "doNotSave";
			this.doNotSave.UseVisualStyleBackColor = true;
			this.doNotSave.CheckedChanged += new System.EventHandler(this.doNotSave_CheckedChanged);
			// 
			// accountGroupBox
			// 
			this.accountGroupBox.Controls.Add(this.doNotSave);
			this.accountGroupBox.Controls.Add(this.countryFlag);
			this.accountGroupBox.Controls.Add(this.passwordMismatch);
			this.accountGroupBox.Controls.Add(this.Host);
			this.accountGroupBox.Controls.Add(this.Username);
			this.accountGroupBox.Controls.Add(this.Password1);
			this.accountGroupBox.Controls.Add(this.Password2);
			resources.ApplyResources(this.accountGroupBox, "accountGroupBox");
			this.accountGroupBox.Name = "accountGroupBox";
			this.accountGroupBox.TabStop = false;
			// 
			// statusGroupBox
			// 
			this.statusGroupBox.Controls.Add(this.connectedFor);
			this.statusGroupBox.Controls.Add(this.connectionTimeLabel);
			resources.ApplyResources(this.statusGroupBox, "statusGroupBox");
			this.statusGroupBox.Name = "statusGroupBox";
			this.statusGroupBox.TabStop = false;
			this.statusGroupBox.Enter += new System.EventHandler(this.statusGroupBox_Enter);
			// 
			// optionsButton
			// 
			resources.ApplyResources(this.optionsButton, "optionsButton");
			this.optionsButton.Name = "optionsButton";
			this.optionsButton.UseVisualStyleBackColor = true;
			this.optionsButton.Click += new System.EventHandler(this.optionsButton_Click);
			// 
			// buyVPN
			// 
			resources.ApplyResources(this.buyVPN, "buyVPN");
			this.buyVPN.Name = "buyVPN";
			this.buyVPN.TabStop = true;
			this.buyVPN.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.buyVPN_LinkClicked);
			// 
			// whatsMyIp
			// 
			resources.ApplyResources(this.whatsMyIp, "whatsMyIp");
			this.whatsMyIp.Name = "whatsMyIp";
			this.whatsMyIp.TabStop = true;
			this.whatsMyIp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.whatsMyIp_LinkClicked);
			// 
			// MainForm
			// 
			this.AcceptButton = this.ConnectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.help;
			this.Controls.Add(this.whatsMyIp);
			this.Controls.Add(this.buyVPN);
			this.Controls.Add(this.optionsButton);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.help);
			this.Controls.Add(this.password2Label);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.password1Label);
			this.Controls.Add(this.hostLabel);
			this.Controls.Add(this.StatusTextBox);
			this.Controls.Add(this.ConnectButton);
			this.Controls.Add(this.accountGroupBox);
			this.Controls.Add(this.statusGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Tag = "vpn";
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.countryFlag)).EndInit();
			this.accountGroupBox.ResumeLayout(false);
			this.accountGroupBox.PerformLayout();
			this.statusGroupBox.ResumeLayout(false);
			this.statusGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		

		#endregion

		public MainForm(Manager mgr, NotifyIcon notifyIcon)
		{
			// Both timers are created here, so self must be set before either can tick.
			self = this;
			Manager = mgr;
			this.notifyIcon = notifyIcon;

			timer = new System.Windows.Forms.Timer();
			timer.Tick += new EventHandler(TimerEventProcessor);
			timer.Interval = 1000; // 1 sec

			rotateLogoTimer = new System.Windows.Forms.Timer();
			rotateLogoTimer.Tick += new EventHandler(LogoTimerEventProcessor);
			rotateLogoTimer.Interval = 100; // 0.1 sec

			// The controls exist only after this call, so Host's default background can be
			// captured only afterwards.
			InitializeComponent();

			inactiveColor = Host.BackColor;
			FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.MainForm_FormClosing );
		}

		private void MainForm_Load( object sender, EventArgs e )
		{
			Icon = global::SoldaZo.VpnUtility.Properties.Resources._16_32_48;
			// When the new value differs, assigning Text raises the box's TextChanged handler,
			// which saves the same value back through Manager and refreshes the Connect button.
			Host.Text = Manager.Host;
			Username.Text = Manager.Username;
			Password1.Text = Manager.Password1;
			Password2.Text = Manager.Password2;
			showHidePasswordError();
			doNotSave.Checked = Manager.doNotSaveCredentials;
		}

		private void showHidePasswordError()
		{
			passwordMismatch.Visible = !Manager.PasswordsMatch();
		}

		protected override void WndProc( ref Message m )
		{
			// Another instance asks this one to come forward with this custom message. A minimized
			// window is restored, then the window is shown.
			if ( m.Msg == SingleProgramInstance.WakeupMessage )
			{
				if ( WindowState == FormWindowState.Minimized )
				{
					Visible = true;
					WindowState = FormWindowState.Normal;
				}

				Show();
			}

			// Every message, including the wakeup message, still reaches the base handler.
			base.WndProc( ref m );
		}

		public void StopTimer()
		{
			// The chained assignment stops the one-second timer and hides both elapsed-time
			// labels. The counter is then zeroed so the next connection counts from zero.
			timer.Enabled = connectionTimeLabel.Visible = connectedFor.Visible = false;
			elapsed = 0;
		}

		public void StartTimer()
		{
			timer.Enabled = connectionTimeLabel.Visible = connectedFor.Visible = true;
		}

		private static void LogoTimerEventProcessor( Object myObject, EventArgs myEventArgs )
		{
			// Runs every 100 ms while connecting. It shows logo resource logoNum in the tray and
			// then advances the index, wrapping from 8 back to 1.
			self.notifyIcon.Icon = rotatedLogo();

			self.logoNum++;
			if ( self.logoNum > 7 )
				self.logoNum = 1;

			// The button text gains one dot per tick. On the eighth tick it returns to the plain
			// cancel caption, so at most seven dots appear.
			if ( ++self.connectButtonDots < 8 )
				self.ConnectButton.Text += ".";
			else
			{
				self.ConnectButton.Text = Resources.cancel;
				self.connectButtonDots = 0;
			}
		}

		private static Icon rotatedLogo()
		{
			// Looks up a resource named logo plus the index, e.g. logo3. A missing name gives a
			// null icon.
			return ( Icon )Properties.Resources.ResourceManager.GetObject( "logo" + self.logoNum );
		}

		private static void TimerEventProcessor( Object myObject, EventArgs myEventArgs )
		{
			// Because of the pre-increment, the first tick shows 00:00:01. Format c renders
			// [d.]hh:mm:ss, so 3725 seconds shows as 01:02:05.
			self.connectionTimeLabel.Text = TimeSpan.FromSeconds( ++self.elapsed ).ToString( "c" );
		}

		public void StatusTextBoxAppend( string str )
		{
			// Any exception thrown while appending is swallowed.
			try {
				StatusTextBox.AppendText( str + "\r\n" );
			} catch( Exception ) {
			}
		}

		public void Connected( bool connected )
		{
			this.connected = connected;

			// However the attempt ended, the busy animation stops and the text is centred again,
			// since Connecting left-aligned it for the dots.
			rotateLogoTimer.Enabled = false;
			ConnectButton.TextAlign = ContentAlignment.MiddleCenter;
			if ( connected )
			{
				ConnectButton.Text = Properties.Resources.disconnect;
				notifyIcon.Icon = Resources._16x16_enabled;
				StartTimer();

				// The modal dialog blocks here until dismissed. Its checkbox result is saved only
				// on OK, and it is inverted because the box means do not show again.
				if ( Manager.showConnectedDialog )
				{
					connectedForm cf = new connectedForm();
					cf.ShowDialog();
					if ( cf.DialogResult == DialogResult.OK )
						Manager.SaveShowConnectedDialog( !cf.getDoNotShowAgain() );
					cf.Dispose();
				}
			}
			else
			{
				ConnectButton.Text = Properties.Resources.connect;
				notifyIcon.Icon = Resources._16x16_disabled;
				StopTimer();
				countryFlag.Visible = false;
				StatusTextBoxAppend( Properties.Resources.disconnected );
			}

			// Re-enables the button that Disconnecting disabled.
			ConnectButton.Enabled = true;
		}

		public bool Connecting()
		{
			logoNum = connectButtonDots = 0;
			rotateLogoTimer.Enabled = true;
			ConnectButton.TextAlign = ContentAlignment.MiddleLeft;
			StatusTextBox.Clear();
			StatusTextBoxAppend( Properties.Resources.pleaseWaitConnecting );
			ConnectButton.Text = Properties.Resources.cancel;
			StatusTextBox.Visible = true;
			return true;
		}

		public void Disconnecting()
		{
			StatusTextBoxAppend( Properties.Resources.pleaseWaitDisconnecting );
			ConnectButton.Enabled = false;
		}

		public void ConnectError( string str )
		{
			StatusTextBoxAppend( str );
			Connected( false );
		}

		public void ConnectButton_Click( object sender, EventArgs e )
		{
			// While Manager reports busy or connected, the same button disconnects; otherwise it
			// starts a connection.
			if ( Manager.BusyOrConnected() )
			{
				Disconnecting();
				Manager.Disconnect();
			}
			else
				Manager.Connect();
		}

		private void DisconnectButton_Click( object sender, EventArgs e )
		{
			Disconnecting();
			Manager.Disconnect();
		}

		private void Host_TextChanged( object sender, EventArgs e )
		{
			// Saved untrimmed on every keystroke; Leave trims the text and saves it again.
			Manager.SaveHost( Host.Text );
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Username_TextChanged( object sender, EventArgs e )
		{
			Manager.SaveUsername( Username.Text );
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Password1_Leave( object sender, EventArgs e )
		{
			Password1.BackColor = inactiveColor;
			// If trimming changes the text, the assignment raises TextChanged, which saves once
			// before the explicit save below.
			Password1.Text = Password1.Text.Trim();
			Manager.SavePassword1( Password1.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Password1_Enter( object sender, EventArgs e )
		{
			Password1.BackColor = activeColor;
			// Puts the caret at the end of the text without selecting anything.
			Password1.Select( Password1.Text.Length, 0 );
		}


		private void Password1_TextChanged( object sender, EventArgs e )
		{
			Manager.SavePassword1( Password1.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Password2_TextChanged( object sender, EventArgs e )
		{
			Manager.SavePassword2( Password2.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Password2_Leave( object sender, EventArgs e )
		{
			Password2.BackColor = inactiveColor;
			Password2.Text = Password2.Text.Trim();
			Manager.SavePassword2( Password2.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Password2_Enter( object sender, EventArgs e )
		{
			Password2.BackColor = activeColor;
			Password2.Select( Password2.Text.Length, 0 );
		}

		private void Host_Leave( object sender, EventArgs e )
		{
			Host.BackColor = inactiveColor;
			Host.Text = Host.Text.Trim();
			Manager.SaveHost( Host.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Host_Enter( object sender, EventArgs e )
		{
			Host.BackColor = activeColor;
			Host.Select( Host.Text.Length, 0 );
		}

		private void Username_Leave( object sender, EventArgs e )
		{
			Username.BackColor = inactiveColor;
			Username.Text = Username.Text.Trim();
			Manager.SaveUsername( Username.Text );
			showHidePasswordError();
			ConnectButton.Enabled = Manager.canConnect();
		}

		private void Username_Enter( object sender, EventArgs e )
		{
			Username.BackColor = activeColor;
			Username.Select( Username.Text.Length, 0 );
		}

		private void help_Click( object sender, EventArgs e )
		{
			launchUrl( "https://vendor.example/vpn/faq.html?src=vpn-utility" );
		}

		private void ExitButton_Click( object sender, EventArgs e )
		{
			Manager.Exit();
		}

		private void MainForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Shutdown and other close reasons proceed normally. Only a user close is cancelled
			// and turned into Hide, so the process keeps running.
			if( e.CloseReason == CloseReason.WindowsShutDown ) return;

			if ( e.CloseReason == CloseReason.UserClosing )
			{
				// Cancel the Closing event from closing the form.
				e.Cancel = true;
				Hide();
			}
		}

		public void SetCountry( string country )
		{
			// A null or empty code hides the flag. An unrecognised code leaves the flag visible
			// with its previous image.
			countryFlag.Visible = true;
			if ( string.IsNullOrEmpty( country ) )
			{
				countryFlag.Visible = false;
				return;
			}

			if ( "US" == country ) countryFlag.Image = usFlag;
			else if ( "UK" == country ) countryFlag.Image = ukFlag;
		}

		private void doNotSave_CheckedChanged( object sender, EventArgs e )
		{
			Manager.toggleSaveSettings();
		}

		private void statusGroupBox_Enter( object sender, EventArgs e )
		{
		}

		private void launchUrl( string url )
		{
			try
			{
				// Sets the WPF input cursor while the URL is launched. Launch errors are ignored,
				// and finally always clears the cursor.
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
				Process.Start( url );
			}
			catch ( System.Exception )
			{
			}
			finally
			{
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
		}

		private void optionsButton_Click( object sender, EventArgs e )
		{
			// Current values are passed by position, so their order must match the Options
			// constructor. Nothing is saved unless the dialog returns OK.
			Options o = new Options( Manager.AutoStart, Manager.AutoConnect, Manager.sendToTrayAfterConnect, Manager.startInSystemTray, Manager.showConnectedDialog, Manager.promptOnExitIfConnected );
			if ( o.ShowDialog() == DialogResult.OK )
			{
				Manager.SaveStartInSystemTray( o.getStartInSystemTray() );
				Manager.SaveAutoConnect( o.getAutoConnect() );
				Manager.SaveSendToTrayAfterConnect( o.getSendToTrayAfterConnect() );
				Manager.SaveAutoStart( o.getAutoStart() );
				Manager.SaveShowConnectedDialog( o.getShowConnectedDialog() );
				Manager.SavePromptOnExitIfConnected( o.getPromptOnExitIfConnected() );
			}
		}

		private void buyVPN_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			launchUrl( "https://vendor.example/proxyservice?src=vpn-utility" );
		}


		private void whatsMyIp_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			launchUrl( "https://vendor.example/proxyservice/geoip/whatsmyip.html?src=vpn-utility" );
		}

	}
}
