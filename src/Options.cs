/*
 * Fills six check boxes from the constructor arguments and lets the caller read each back through
 * its getter once ShowDialog returns. OK and Cancel only set DialogResult and do not undo the
 * boxes, so the getters report the ticked state either way. The caller must check the result
 * before saving anything.
 */
using System.Windows.Forms;

namespace SoldaZo.VpnUtility
{
	/// <summary>
	/// Shows the six program settings as check boxes; the caller reads them back after OK.
	/// </summary>
	public class Options : Form
	{
		private CheckBox autoStart;
		private CheckBox autoConnect;
		private CheckBox sendToTrayAfterConnect;
		private CheckBox startInSystemTray;
		private CheckBox showConnectedDialog;
		private CheckBox promptOnExitIfConnected;
		private Button okButton;
		private Button cancelButton;

		public Options( bool autoStart, bool autoConnect, bool sendToTrayAfterConnect, bool startInSystemTray, bool showConnectedDialog, bool promptOnExitIfConnected )
		{
			// InitializeComponent must run first, since the check box fields stay null until it
			// creates them.
			InitializeComponent();
			this.autoStart.Checked = autoStart;
			this.autoConnect.Checked = autoConnect;
			this.sendToTrayAfterConnect.Checked = sendToTrayAfterConnect;
			this.startInSystemTray.Checked = startInSystemTray;
			this.showConnectedDialog.Checked = showConnectedDialog;
			this.promptOnExitIfConnected.Checked = promptOnExitIfConnected;
		}

		public bool getAutoStart()
		{
			return autoStart.Checked;
		}

		public bool getAutoConnect()
		{
			return autoConnect.Checked;
		}

		public bool getSendToTrayAfterConnect()
		{
			return sendToTrayAfterConnect.Checked;
		}

		public bool getStartInSystemTray()
		{
			return startInSystemTray.Checked;
		}

		public bool getShowConnectedDialog()
		{
			return showConnectedDialog.Checked;
		}

		public bool getPromptOnExitIfConnected()
		{
			return promptOnExitIfConnected.Checked;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.autoStart = new System.Windows.Forms.CheckBox();
			this.autoConnect = new System.Windows.Forms.CheckBox();
			this.sendToTrayAfterConnect = new System.Windows.Forms.CheckBox();
			this.startInSystemTray = new System.Windows.Forms.CheckBox();
			this.showConnectedDialog = new System.Windows.Forms.CheckBox();
			this.promptOnExitIfConnected = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// autoStart
			// 
			this.autoStart.AutoSize = true;
			this.autoStart.Location = new System.Drawing.Point(12, 12);
			this.autoStart.Name = "autoStart";
			this.autoStart.TabIndex = 0;
			this.autoStart.Text = "Start the utility when Windows starts";
			// 
			// autoConnect
			// 
			this.autoConnect.AutoSize = true;
			this.autoConnect.Location = new System.Drawing.Point(12, 36);
			this.autoConnect.Name = "autoConnect";
			this.autoConnect.TabIndex = 1;
			this.autoConnect.Text = "Connect when the utility starts";
			// 
			// sendToTrayAfterConnect
			// 
			this.sendToTrayAfterConnect.AutoSize = true;
			this.sendToTrayAfterConnect.Location = new System.Drawing.Point(12, 60);
			this.sendToTrayAfterConnect.Name = "sendToTrayAfterConnect";
			this.sendToTrayAfterConnect.TabIndex = 2;
			this.sendToTrayAfterConnect.Text = "Send to the system tray once connected";
			// 
			// startInSystemTray
			// 
			this.startInSystemTray.AutoSize = true;
			this.startInSystemTray.Location = new System.Drawing.Point(12, 84);
			this.startInSystemTray.Name = "startInSystemTray";
			this.startInSystemTray.TabIndex = 3;
			this.startInSystemTray.Text = "Start in the system tray";
			// 
			// showConnectedDialog
			// 
			this.showConnectedDialog.AutoSize = true;
			this.showConnectedDialog.Location = new System.Drawing.Point(12, 108);
			this.showConnectedDialog.Name = "showConnectedDialog";
			this.showConnectedDialog.TabIndex = 4;
			this.showConnectedDialog.Text = "Show a message once connected";
			// 
			// promptOnExitIfConnected
			// 
			this.promptOnExitIfConnected.AutoSize = true;
			this.promptOnExitIfConnected.Location = new System.Drawing.Point(12, 132);
			this.promptOnExitIfConnected.Name = "promptOnExitIfConnected";
			this.promptOnExitIfConnected.TabIndex = 5;
			this.promptOnExitIfConnected.Text = "Ask before exiting while connected";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(156, 166);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(237, 166);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// Options
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(324, 201);
			this.Controls.Add(this.autoStart);
			this.Controls.Add(this.autoConnect);
			this.Controls.Add(this.sendToTrayAfterConnect);
			this.Controls.Add(this.startInSystemTray);
			this.Controls.Add(this.showConnectedDialog);
			this.Controls.Add(this.promptOnExitIfConnected);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
