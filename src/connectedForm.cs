/*
 * Modal notice with one OK button, also pressed by Enter, whose DialogResult closes it;
 * getDoNotShowAgain returns the check box state afterwards.
 */
using System.Windows.Forms;

namespace SoldaZo.VpnUtility
{
	/// <summary>
	/// Tells the user that the connection is made; the caller reads the don't-show-again choice
	/// after OK.
	/// </summary>
	public class connectedForm : Form
	{
		private Label messageLabel;
		private CheckBox doNotShowAgain;
		private Button okButton;

		public connectedForm()
		{
			InitializeComponent();
		}

		public bool getDoNotShowAgain()
		{
			return doNotShowAgain.Checked;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.doNotShowAgain = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(300, 40);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = Properties.Resources.connectionSuccessful;
			// 
			// doNotShowAgain
			// 
			this.doNotShowAgain.AutoSize = true;
			this.doNotShowAgain.Location = new System.Drawing.Point(12, 60);
			this.doNotShowAgain.Name = "doNotShowAgain";
			this.doNotShowAgain.TabIndex = 1;
			this.doNotShowAgain.Text = "Do not show this again";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(237, 88);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// connectedForm
			// 
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(324, 123);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.doNotShowAgain);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "connectedForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Properties.Resources.vpnUtility;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
