/*
 * Dialog that asks a remote service to change the password of the user held in the UserPreferences
 * singleton. The Change button runs changePassword, which trims the three fields and sends them
 * with the stored username through EvbeBexClient.changeUserPassword. It then reads the reply's
 * "Status" and "Error" entries. Only status 1 updates the local password, saves it and closes the
 * form; otherwise the dialog stays open and shows the reply's error message.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Welveno.Dialogs;
using Welveno.XMLRPC;
using CookComputing.XmlRpc;

namespace Welveno.Preferences {
	public class ChangePasswordForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label oldPassLabel;
		private System.Windows.Forms.Label newPassLabel;
		private System.Windows.Forms.Label confirmNewPassLabel;
		private System.Windows.Forms.TextBox newPassTextbox;
		private System.Windows.Forms.TextBox oldPassTextbox;
		private System.Windows.Forms.TextBox confirmPassTextbox;
		private System.Windows.Forms.Button changeButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		public ChangePasswordForm() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChangePasswordForm));
			this.oldPassLabel = new System.Windows.Forms.Label();
			this.newPassLabel = new System.Windows.Forms.Label();
			this.confirmNewPassLabel = new System.Windows.Forms.Label();
			this.newPassTextbox = new System.Windows.Forms.TextBox();
			this.oldPassTextbox = new System.Windows.Forms.TextBox();
			this.confirmPassTextbox = new System.Windows.Forms.TextBox();
			this.changeButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// oldPassLabel
			// 
			this.oldPassLabel.Location = new System.Drawing.Point(16, 16);
			this.oldPassLabel.Name = "oldPassLabel";
			this.oldPassLabel.Size = new System.Drawing.Size(100, 16);
			this.oldPassLabel.TabIndex = 0;
			this.oldPassLabel.Text = "Old Password";
			// 
			// newPassLabel
			// 
			this.newPassLabel.Location = new System.Drawing.Point(16, 48);
			this.newPassLabel.Name = "newPassLabel";
			this.newPassLabel.Size = new System.Drawing.Size(100, 16);
			this.newPassLabel.TabIndex = 1;
			this.newPassLabel.Text = "New Password";
			// 
			// confirmNewPassLabel
			// 
			this.confirmNewPassLabel.Location = new System.Drawing.Point(16, 72);
			this.confirmNewPassLabel.Name = "confirmNewPassLabel";
			this.confirmNewPassLabel.Size = new System.Drawing.Size(104, 16);
			this.confirmNewPassLabel.TabIndex = 2;
			this.confirmNewPassLabel.Text = "Confirm Password";
			// 
			// newPassTextbox
			// 
			this.newPassTextbox.Location = new System.Drawing.Point(128, 48);
			this.newPassTextbox.Name = "newPassTextbox";
			this.newPassTextbox.PasswordChar = '*';
			this.newPassTextbox.Size = new System.Drawing.Size(152, 20);
			this.newPassTextbox.TabIndex = 2;
			this.newPassTextbox.Text = "";
			// 
			// oldPassTextbox
			// 
			this.oldPassTextbox.Location = new System.Drawing.Point(128, 16);
			this.oldPassTextbox.Name = "oldPassTextbox";
			this.oldPassTextbox.PasswordChar = '*';
			this.oldPassTextbox.Size = new System.Drawing.Size(152, 20);
			this.oldPassTextbox.TabIndex = 1;
			this.oldPassTextbox.Text = "";
			// 
			// confirmPassTextbox
			// 
			this.confirmPassTextbox.Location = new System.Drawing.Point(128, 72);
			this.confirmPassTextbox.Name = "confirmPassTextbox";
			this.confirmPassTextbox.PasswordChar = '*';
			this.confirmPassTextbox.Size = new System.Drawing.Size(152, 20);
			this.confirmPassTextbox.TabIndex = 3;
			this.confirmPassTextbox.Text = "";
			// 
			// changeButton
			// 
			this.changeButton.Location = new System.Drawing.Point(208, 112);
			this.changeButton.Name = "changeButton";
			this.changeButton.TabIndex = 6;
			this.changeButton.Text = "Change";
			this.changeButton.Click += new System.EventHandler(this.changeButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(120, 112);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// ChangePasswordForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(298, 143);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.changeButton);
			this.Controls.Add(this.confirmPassTextbox);
			this.Controls.Add(this.oldPassTextbox);
			this.Controls.Add(this.newPassTextbox);
			this.Controls.Add(this.confirmNewPassLabel);
			this.Controls.Add(this.newPassLabel);
			this.Controls.Add(this.oldPassLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePasswordForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change User Password";
			this.ResumeLayout(false);

		}

		private void changePassword() {
			try {
				UserPreferences up = UserPreferences.instance();

				// Trimming means " abc " is sent and saved as "abc", so the stored password
				// matches what the service received.
				string oldPass = oldPassTextbox.Text.Trim();
				string newPass = newPassTextbox.Text.Trim();
				string confirmPass = confirmPassTextbox.Text.Trim();

				EvbeBexClient client = new EvbeBexClient();
				// The form does not check that the new and confirm values match; it leaves that to
				// the service.
				XmlRpcStruct result = client.changeUserPassword(up.Username, oldPass, newPass, confirmPass);

				// Any status other than 1 counts as failure.
				if(Convert.ToInt32(result["Status"]) == 1) {
					// Preferences change only after the service accepts, so a failed attempt
					// leaves the saved password as it was.
					up.Password = newPass;
					up.save();
					this.Close();
				}
				else {
					MessageBox.Show(this, (string)result["Error"], "Failed to Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch(Exception ex) {
				// SubmitBug writes its own send failures to the console, so the message box below
				// is still shown.
				SubmitError.SubmitBug(ex.Message, ex.StackTrace);
				MessageBox.Show(this, "An unknown error occurred while attempting to change passwords", "Failed to Change Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void changeButton_Click(object sender, System.EventArgs e) {
			changePassword();
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
