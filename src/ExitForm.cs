/*
 * Modal dialog that closes through its buttons' DialogResult, with Enter pressing OK and Escape
 * pressing Cancel; getDoNotShowAgain reports the check box once ShowDialog returns.
 */
using System.Windows.Forms;

namespace SoldaZo.VpnUtility
{
	/// <summary>
	/// Asks whether to disconnect and exit while connected: OK goes on, Cancel keeps the program
	/// running. The caller reads the don't-show-again choice after OK.
	/// </summary>
	public class ExitForm : Form
	{
		private Label questionLabel;
		private CheckBox doNotShowAgain;
		private Button okButton;
		private Button cancelButton;

		public ExitForm()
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
			this.questionLabel = new System.Windows.Forms.Label();
			this.doNotShowAgain = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// questionLabel
			// 
			this.questionLabel.Location = new System.Drawing.Point(12, 12);
			this.questionLabel.Name = "questionLabel";
			this.questionLabel.Size = new System.Drawing.Size(300, 40);
			this.questionLabel.TabIndex = 0;
			this.questionLabel.Text = "You are connected to the VPN. Disconnect and exit?";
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
			this.okButton.Location = new System.Drawing.Point(156, 88);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(237, 88);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// ExitForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(324, 123);
			this.Controls.Add(this.questionLabel);
			this.Controls.Add(this.doNotShowAgain);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExitForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Properties.Resources.vpnUtility;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
