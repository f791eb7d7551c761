/*
 * A sign-up dialog that collects login and contact details and registers a new account through the
 * XML-RPC client. The constructor starts a background download of the terms text. The terms link
 * waits for that download before showing the text or the stored error. Every required field and
 * the terms checkbox recompute whether Create Account is enabled. On click, the two confirmation
 * pairs are checked and the user confirms. Then the details go to the server, and on success they
 * are written to the user preferences singleton and saved, followed by an offer to buy credit.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Welveno.XMLRPC;
using CookComputing.XmlRpc;

namespace Welveno.Dialogs.CreateNewAccount {
	/// <summary>
	/// Sign-up dialog. Create Account stays disabled until the terms box is ticked and every
	/// starred field has text.
	/// </summary>
	public class SetupNewAccountForm : System.Windows.Forms.Form {
		private System.Windows.Forms.LinkLabel termsAndConditionsLink;
		/// <summary>
		/// Stays null until the background fetch succeeds. The link handler treats null as a failed
		/// download.
		/// </summary>
		private string termsAndConditions;
		/// <summary>
		/// Set only when the server's reply lacks the "TandC" key.
		/// </summary>
		private string termsAndConditionsError;
		/// <summary>
		/// Kept so the link handler can Join it before reading either terms field.
		/// </summary>
		private System.Threading.Thread termsAndConditionsThread;
		private System.Windows.Forms.GroupBox loginInfoGroup;
		private System.Windows.Forms.PictureBox loginInfoIcon;
		private System.Windows.Forms.GroupBox accountSettingsGroup;
		private System.Windows.Forms.PictureBox accountSettingsIcon;
		private System.Windows.Forms.CheckBox tandcCheckbox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox confirmPassTextbox;
		private System.Windows.Forms.TextBox passTextbox;
		private System.Windows.Forms.TextBox userTextbox;
		private System.Windows.Forms.Label confirmPassLabel;
		private System.Windows.Forms.Label passLabel;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.TextBox faxTextbox;
		private System.Windows.Forms.TextBox phoneTextbox;
		private System.Windows.Forms.TextBox businessTextbox;
		private System.Windows.Forms.TextBox confirmEmailTextbox;
		private System.Windows.Forms.TextBox emailTextbox;
		private System.Windows.Forms.Label faxLabel;
		private System.Windows.Forms.Label phoneLabel;
		private System.Windows.Forms.Label businessLabel;
		private System.Windows.Forms.Label confirmEmailLabel;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Button createAccountButton;
		private System.Windows.Forms.Label requiredFieldLabel;
		private System.Windows.Forms.TextBox nameTextbox;
		private System.Windows.Forms.Label nameLabel;

		/// <summary>
		/// Used by both threads: the background thread calls getTermsAndConditions, and the form's
		/// thread calls registerUser.
		/// </summary>
		private EvbeBexClient client;
		/// <summary>
		/// InitializeComponent never assigns this, so it stays null unless other code sets it.
		/// Dispose checks for null before using it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SetupNewAccountForm()
		{
			InitializeComponent();
			// Must be assigned before loadData, because the thread started there calls
			// client.getTermsAndConditions straight away.
			client = new EvbeBexClient();
			loadData();
		}

		#region Terms And Conditions 
		/// <summary>
		/// Starts the terms download in the background so the dialog can open without waiting. This
		/// catch only covers creating and starting the thread. A failed download is kept by
		/// getTermsAndConditions for the terms link, which shows it.
		/// </summary>
		private void loadData() { 
			try { 
				termsAndConditionsThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.getTermsAndConditions));
				termsAndConditionsThread.Name = "Terms and Conditions Thread";
				termsAndConditionsThread.Start();
			}
			catch(Exception e) { 
				SubmitError.SubmitBug(e.Message, e.StackTrace);
				string error = "Error";
				MessageBox.Show(this, e.Message, error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
			}
		}

		/// <summary>
		/// Runs on the background thread. The result is read only after
		/// termsAndConditionsThread.Join().
		/// </summary>
		private void getTermsAndConditions() { 
			XmlRpcStruct result = client.getTermsAndConditions();
			// When the call returns normally, exactly one of the two fields is set. The link
			// handler relies on this to pick which one to show.
			if(result.ContainsKey("TandC"))  
				termsAndConditions = (string)result["TandC"];
			else 
				termsAndConditionsError = "Unable to load terms and conditions - " + result["Error"];
		}
		#endregion

		protected override void Dispose( bool disposing ){
			if( disposing ){
				if (components != null) { 
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout. Create Account starts disabled. Phone and fax are capped at 10
		/// characters. Only the six required textboxes and the checkbox get change handlers, which
		/// is why the optional fields never affect the button.
		/// </summary>
		private void InitializeComponent(){
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SetupNewAccountForm));
			this.loginInfoGroup = new System.Windows.Forms.GroupBox();
			this.loginInfoIcon = new System.Windows.Forms.PictureBox();
			this.confirmPassTextbox = new System.Windows.Forms.TextBox();
			this.passTextbox = new System.Windows.Forms.TextBox();
			this.userTextbox = new System.Windows.Forms.TextBox();
			this.confirmPassLabel = new System.Windows.Forms.Label();
			this.passLabel = new System.Windows.Forms.Label();
			this.userLabel = new System.Windows.Forms.Label();
			this.accountSettingsGroup = new System.Windows.Forms.GroupBox();
			this.nameTextbox = new System.Windows.Forms.TextBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.accountSettingsIcon = new System.Windows.Forms.PictureBox();
			this.faxTextbox = new System.Windows.Forms.TextBox();
			this.phoneTextbox = new System.Windows.Forms.TextBox();
			this.businessTextbox = new System.Windows.Forms.TextBox();
			this.confirmEmailTextbox = new System.Windows.Forms.TextBox();
			this.emailTextbox = new System.Windows.Forms.TextBox();
			this.faxLabel = new System.Windows.Forms.Label();
			this.phoneLabel = new System.Windows.Forms.Label();
			this.businessLabel = new System.Windows.Forms.Label();
			this.confirmEmailLabel = new System.Windows.Forms.Label();
			this.emailLabel = new System.Windows.Forms.Label();
			this.tandcCheckbox = new System.Windows.Forms.CheckBox();
			this.termsAndConditionsLink = new System.Windows.Forms.LinkLabel();
			this.createAccountButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.requiredFieldLabel = new System.Windows.Forms.Label();
			this.loginInfoGroup.SuspendLayout();
			this.accountSettingsGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// loginInfoGroup
			// 
			this.loginInfoGroup.Controls.Add(this.loginInfoIcon);
			this.loginInfoGroup.Controls.Add(this.confirmPassTextbox);
			this.loginInfoGroup.Controls.Add(this.passTextbox);
			this.loginInfoGroup.Controls.Add(this.userTextbox);
			this.loginInfoGroup.Controls.Add(this.confirmPassLabel);
			this.loginInfoGroup.Controls.Add(this.passLabel);
			this.loginInfoGroup.Controls.Add(this.userLabel);
			this.loginInfoGroup.Location = new System.Drawing.Point(16, 8);
			this.loginInfoGroup.Name = "loginInfoGroup";
			this.loginInfoGroup.Size = new System.Drawing.Size(368, 152);
			this.loginInfoGroup.TabIndex = 0;
			this.loginInfoGroup.TabStop = false;
			this.loginInfoGroup.Text = "Login Info";
			// 
			// loginInfoIcon
			// 
			this.loginInfoIcon.Image = ((System.Drawing.Image)(resources.GetObject("loginInfoIcon.Image")));
			this.loginInfoIcon.Location = new System.Drawing.Point(30, 32);
			this.loginInfoIcon.Name = "loginInfoIcon";
			this.loginInfoIcon.Size = new System.Drawing.Size(64, 56);
			this.loginInfoIcon.TabIndex = 6;
			this.loginInfoIcon.TabStop = false;
			// 
			// confirmPassTextbox
			// 
			this.confirmPassTextbox.Location = new System.Drawing.Point(120, 120);
			this.confirmPassTextbox.Name = "confirmPassTextbox";
			this.confirmPassTextbox.PasswordChar = '*';
			this.confirmPassTextbox.Size = new System.Drawing.Size(144, 20);
			this.confirmPassTextbox.TabIndex = 3;
			this.confirmPassTextbox.Text = "";
			this.confirmPassTextbox.TextChanged += new System.EventHandler(this.confirmPassTextbox_TextChanged);
			// 
			// passTextbox
			// 
			this.passTextbox.Location = new System.Drawing.Point(120, 80);
			this.passTextbox.Name = "passTextbox";
			this.passTextbox.PasswordChar = '*';
			this.passTextbox.Size = new System.Drawing.Size(144, 20);
			this.passTextbox.TabIndex = 2;
			this.passTextbox.Text = "";
			this.passTextbox.TextChanged += new System.EventHandler(this.passTextbox_TextChanged);
			// 
			// userTextbox
			// 
			this.userTextbox.Location = new System.Drawing.Point(120, 40);
			this.userTextbox.Name = "userTextbox";
			this.userTextbox.Size = new System.Drawing.Size(184, 20);
			this.userTextbox.TabIndex = 1;
			this.userTextbox.Text = "";
			this.userTextbox.TextChanged += new System.EventHandler(this.userTextbox_TextChanged);
			// 
			// confirmPassLabel
			// 
			this.confirmPassLabel.Location = new System.Drawing.Point(120, 104);
			this.confirmPassLabel.Name = "confirmPassLabel";
			this.confirmPassLabel.Size = new System.Drawing.Size(104, 16);
			this.confirmPassLabel.TabIndex = 2;
			this.confirmPassLabel.Text = "Confirm Password *";
			this.confirmPassLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// passLabel
			// 
			this.passLabel.Location = new System.Drawing.Point(120, 64);
			this.passLabel.Name = "passLabel";
			this.passLabel.Size = new System.Drawing.Size(100, 16);
			this.passLabel.TabIndex = 1;
			this.passLabel.Text = "Password *";
			this.passLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// userLabel
			// 
			this.userLabel.Location = new System.Drawing.Point(120, 24);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(100, 16);
			this.userLabel.TabIndex = 0;
			this.userLabel.Text = "Username *";
			this.userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// accountSettingsGroup
			// 
			this.accountSettingsGroup.Controls.Add(this.nameTextbox);
			this.accountSettingsGroup.Controls.Add(this.nameLabel);
			this.accountSettingsGroup.Controls.Add(this.accountSettingsIcon);
			this.accountSettingsGroup.Controls.Add(this.faxTextbox);
			this.accountSettingsGroup.Controls.Add(this.phoneTextbox);
			this.accountSettingsGroup.Controls.Add(this.businessTextbox);
			this.accountSettingsGroup.Controls.Add(this.confirmEmailTextbox);
			this.accountSettingsGroup.Controls.Add(this.emailTextbox);
			this.accountSettingsGroup.Controls.Add(this.faxLabel);
			this.accountSettingsGroup.Controls.Add(this.phoneLabel);
			this.accountSettingsGroup.Controls.Add(this.businessLabel);
			this.accountSettingsGroup.Controls.Add(this.confirmEmailLabel);
			this.accountSettingsGroup.Controls.Add(this.emailLabel);
			this.accountSettingsGroup.Location = new System.Drawing.Point(16, 168);
			this.accountSettingsGroup.Name = "accountSettingsGroup";
			this.accountSettingsGroup.Size = new System.Drawing.Size(368, 280);
			this.accountSettingsGroup.TabIndex = 1;
			this.accountSettingsGroup.TabStop = false;
			this.accountSettingsGroup.Text = "Account Settings";
			// 
			// nameTextbox
			// 
			this.nameTextbox.Location = new System.Drawing.Point(120, 40);
			this.nameTextbox.MaxLength = 10000;
			this.nameTextbox.Name = "nameTextbox";
			this.nameTextbox.Size = new System.Drawing.Size(208, 20);
			this.nameTextbox.TabIndex = 4;
			this.nameTextbox.Text = "";
			this.nameTextbox.TextChanged += new System.EventHandler(this.nameTextbox_TextChanged);
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(120, 24);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(88, 16);
			this.nameLabel.TabIndex = 12;
			this.nameLabel.Text = "Name *";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// accountSettingsIcon
			// 
			this.accountSettingsIcon.Image = ((System.Drawing.Image)(resources.GetObject("accountSettingsIcon.Image")));
			this.accountSettingsIcon.Location = new System.Drawing.Point(30, 32);
			this.accountSettingsIcon.Name = "accountSettingsIcon";
			this.accountSettingsIcon.Size = new System.Drawing.Size(64, 56);
			this.accountSettingsIcon.TabIndex = 11;
			this.accountSettingsIcon.TabStop = false;
			// 
			// faxTextbox
			// 
			this.faxTextbox.Location = new System.Drawing.Point(120, 240);
			this.faxTextbox.MaxLength = 10;
			this.faxTextbox.Name = "faxTextbox";
			this.faxTextbox.Size = new System.Drawing.Size(140, 20);
			this.faxTextbox.TabIndex = 9;
			this.faxTextbox.Text = "";
			// 
			// phoneTextbox
			// 
			this.phoneTextbox.Location = new System.Drawing.Point(120, 200);
			this.phoneTextbox.MaxLength = 10;
			this.phoneTextbox.Name = "phoneTextbox";
			this.phoneTextbox.Size = new System.Drawing.Size(140, 20);
			this.phoneTextbox.TabIndex = 8;
			this.phoneTextbox.Text = "";
			// 
			// businessTextbox
			// 
			this.businessTextbox.Location = new System.Drawing.Point(120, 160);
			this.businessTextbox.Name = "businessTextbox";
			this.businessTextbox.Size = new System.Drawing.Size(232, 20);
			this.businessTextbox.TabIndex = 7;
			this.businessTextbox.Text = "";
			// 
			// confirmEmailTextbox
			// 
			this.confirmEmailTextbox.Location = new System.Drawing.Point(120, 120);
			this.confirmEmailTextbox.Name = "confirmEmailTextbox";
			this.confirmEmailTextbox.Size = new System.Drawing.Size(232, 20);
			this.confirmEmailTextbox.TabIndex = 6;
			this.confirmEmailTextbox.Text = "";
			this.confirmEmailTextbox.TextChanged += new System.EventHandler(this.confirmEmailTextbox_TextChanged);
			// 
			// emailTextbox
			// 
			this.emailTextbox.Location = new System.Drawing.Point(120, 80);
			this.emailTextbox.Name = "emailTextbox";
			this.emailTextbox.Size = new System.Drawing.Size(232, 20);
			this.emailTextbox.TabIndex = 5;
			this.emailTextbox.Text = "";
			this.emailTextbox.TextChanged += new System.EventHandler(this.emailTextbox_TextChanged);
			// 
			// faxLabel
			// 
			this.faxLabel.Location = new System.Drawing.Point(120, 224);
			this.faxLabel.Name = "faxLabel";
			this.faxLabel.Size = new System.Drawing.Size(88, 16);
			this.faxLabel.TabIndex = 4;
			this.faxLabel.Text = "Primary Fax";
			this.faxLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// phoneLabel
			// 
			this.phoneLabel.Location = new System.Drawing.Point(120, 184);
			this.phoneLabel.Name = "phoneLabel";
			this.phoneLabel.Size = new System.Drawing.Size(88, 16);
			this.phoneLabel.TabIndex = 3;
			this.phoneLabel.Text = "Primary Phone";
			this.phoneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// businessLabel
			// 
			this.businessLabel.Location = new System.Drawing.Point(120, 144);
			this.businessLabel.Name = "businessLabel";
			this.businessLabel.Size = new System.Drawing.Size(88, 16);
			this.businessLabel.TabIndex = 2;
			this.businessLabel.Text = "Business Name";
			this.businessLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// confirmEmailLabel
			// 
			this.confirmEmailLabel.Location = new System.Drawing.Point(120, 104);
			this.confirmEmailLabel.Name = "confirmEmailLabel";
			this.confirmEmailLabel.Size = new System.Drawing.Size(136, 16);
			this.confirmEmailLabel.TabIndex = 1;
			this.confirmEmailLabel.Text = "Confirm Email Address *";
			this.confirmEmailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(120, 64);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(88, 16);
			this.emailLabel.TabIndex = 0;
			this.emailLabel.Text = "Email Address *";
			this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tandcCheckbox
			// 
			this.tandcCheckbox.Location = new System.Drawing.Point(16, 448);
			this.tandcCheckbox.Name = "tandcCheckbox";
			this.tandcCheckbox.Size = new System.Drawing.Size(280, 24);
			this.tandcCheckbox.TabIndex = 10;
			this.tandcCheckbox.Text = "I have read and agree to the terms && conditions";
			this.tandcCheckbox.CheckedChanged += new System.EventHandler(this.tandcCheckbox_CheckedChanged);
			// 
			// termsAndConditionsLink
			// 
			this.termsAndConditionsLink.Location = new System.Drawing.Point(264, 448);
			this.termsAndConditionsLink.Name = "termsAndConditionsLink";
			this.termsAndConditionsLink.Size = new System.Drawing.Size(104, 23);
			this.termsAndConditionsLink.TabIndex = 11;
			this.termsAndConditionsLink.TabStop = true;
			this.termsAndConditionsLink.Text = "Terms && Conditions";
			this.termsAndConditionsLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.termsAndConditionsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.termsAndConditionsLink_LinkClicked);
			// 
			// createAccountButton
			// 
			this.createAccountButton.Enabled = false;
			this.createAccountButton.Location = new System.Drawing.Point(288, 488);
			this.createAccountButton.Name = "createAccountButton";
			this.createAccountButton.Size = new System.Drawing.Size(96, 23);
			this.createAccountButton.TabIndex = 13;
			this.createAccountButton.Text = "&Create Account";
			this.createAccountButton.Click += new System.EventHandler(this.createAccountButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(208, 488);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 12;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// requiredFieldLabel
			// 
			this.requiredFieldLabel.Location = new System.Drawing.Point(16, 488);
			this.requiredFieldLabel.Name = "requiredFieldLabel";
			this.requiredFieldLabel.Size = new System.Drawing.Size(100, 16);
			this.requiredFieldLabel.TabIndex = 13;
			this.requiredFieldLabel.Text = "* Required Field";
			this.requiredFieldLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SetupNewAccountForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(394, 520);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.createAccountButton);
			this.Controls.Add(this.termsAndConditionsLink);
			this.Controls.Add(this.tandcCheckbox);
			this.Controls.Add(this.accountSettingsGroup);
			this.Controls.Add(this.loginInfoGroup);
			this.Controls.Add(this.requiredFieldLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SetupNewAccountForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create New SolveNix Nice Account";
			this.loginInfoGroup.ResumeLayout(false);
			this.accountSettingsGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void termsAndConditionsLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// Join blocks the UI thread until the background fetch has finished, so the terms
			// field is never read while it is still being written.
			termsAndConditionsThread.Join();
			// A failed download is shown here, on the form's thread.
			if(termsAndConditions == null) {
				MessageBox.Show(this, termsAndConditionsError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The dialog receives the downloaded text. It is disposed explicitly after ShowDialog
			// returns, because a modal form is not disposed when it closes.
			TermsAndConditionsForm form = new TermsAndConditionsForm(termsAndConditions);
			form.ShowDialog(this);
			form.Dispose();
		}
		
		private void cancelButton_Click(object sender, System.EventArgs e){
			this.Close();
		}

		/// <summary>
		/// Business name, phone and fax are optional and never block the button. Text that is only
		/// whitespace counts as empty.
		/// </summary>
		private void updateCreateButtonState() { 
			// For example, with the box ticked and every required field filled except Name, which
			// holds "   ", Trim gives length 0 and the button stays disabled.
			createAccountButton.Enabled =
				tandcCheckbox.Checked && 
				userTextbox.Text.Trim().Length > 0 &&
				passTextbox.Text.Trim().Length > 0 &&
				confirmPassTextbox.Text.Trim().Length > 0 &&
				emailTextbox.Text.Trim().Length > 0 &&
				confirmEmailTextbox.Text.Trim().Length > 0 &&
				nameTextbox.Text.Trim().Length > 0;
		}

		private void createAccountButton_Click(object sender, System.EventArgs e){
			// checkForErrors returns true when it finds a problem. Because of the short-circuit,
			// the confirmation prompt appears only when both pairs match.
			if(!checkForErrors() && showConfirmDialog().Equals(DialogResult.Yes)) { 
				// Besides the typed fields, ReferralMedium is taken from the stored preferences
				// and sent with the registration. It is not entered on this form.
				Welveno.Preferences.UserPreferences preferences = Welveno.Preferences.UserPreferences.instance();
				String username = userTextbox.Text.Trim();
				String password = passTextbox.Text.Trim();
				String emailAddress = emailTextbox.Text.Trim();
				String name = nameTextbox.Text.Trim();
				String referralMedium = preferences.ReferralMedium;
				String primaryPhone = phoneTextbox.Text.Trim();
				String primaryFax = faxTextbox.Text.Trim();
				String businessName = businessTextbox.Text.Trim();

				// A synchronous call on the form's thread. The dialog does not respond until the
				// server replies.
				XmlRpcStruct result = client.registerUser(name, username, password, emailAddress, businessName, primaryPhone, primaryFax, referralMedium);
				// A status of 1 means the account was created. Any other value shows the server's
				// "Error" text, and nothing is saved locally.
				if(Int32.Parse(result["Status"].ToString()) == 1) { 
					// Saves the same trimmed values that were sent to the server, so the local
					// copy matches the registered account.
					Welveno.Preferences.UserPreferences.instance().EmailAddress = emailAddress;
					Welveno.Preferences.UserPreferences.instance().Username = username;
					Welveno.Preferences.UserPreferences.instance().Password = password;
					Welveno.Preferences.UserPreferences.instance().Name = name;
					Welveno.Preferences.UserPreferences.instance().PrimaryPhone = primaryPhone;
					Welveno.Preferences.UserPreferences.instance().PrimaryFax = primaryFax;
					Welveno.Preferences.UserPreferences.instance().BusinessName = businessName;
					
					// Settings this form does not collect are reset here. Values saved earlier
					// therefore do not carry into the new account's preferences.
					Welveno.Preferences.UserPreferences.instance().DisableAutoCoverPage = false;
					Welveno.Preferences.UserPreferences.instance().UseAltEmailAdddress = false;
					Welveno.Preferences.UserPreferences.instance().AltEmailAddress = Welveno.Preferences.UserPreferences.NOT_SET;
					Welveno.Preferences.UserPreferences.instance().DefaultCountryIndex = 0;
					Welveno.Preferences.UserPreferences.instance().BillingName = Welveno.Preferences.UserPreferences.NOT_SET;
					Welveno.Preferences.UserPreferences.instance().BillingZipCode = Welveno.Preferences.UserPreferences.NOT_SET;
					Welveno.Preferences.UserPreferences.instance().BillingAddress = Welveno.Preferences.UserPreferences.NOT_SET;
					Welveno.Preferences.UserPreferences.instance().TopUpAmountIndex = 0;
					// Persists the preferences only after every field above has been assigned.
					Welveno.Preferences.UserPreferences.instance().save();

					// showSuccessMessage closes this form whether or not credit is bought.
					showSuccessMessage();
				}
				else
					MessageBox.Show(this, (string)result["Error"], "Error Creating Account", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void showSuccessMessage() { 
			// "No" is the default button, so pressing Enter skips buying credit.
			DialogResult result = MessageBox.Show(this, "Congratulations, you have successfully created\r\na SolveNix Nice account - Would you like to add \r\nSolveNix Credit to your account now?", "Account Created", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
			if(result.Equals(DialogResult.Yes)) { 
				Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm creditForm = new Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm();
				// The form is hidden while the credit dialog is open. It closes afterwards
				// whichever answer was given.
				this.Hide();
				creditForm.ShowDialog(this);
			}
			this.Close();
						
		}

		/// <summary>
		/// Only a Yes answer lets createAccountButton_Click go on to register.
		/// </summary>
		private DialogResult showConfirmDialog() { 
			string title = "Confirm Account Creation";
			string message = "Are you sure you want to create a new account?";
			return MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}

		/// <summary>
		/// Both comparisons always run, so a single message can report both mismatches at once. It
		/// returns true whenever at least one mismatch was found.
		/// </summary>
		private bool checkForErrors() { 
			ArrayList errors = new ArrayList();
			// The matches compare the raw text, but registration sends the trimmed text. So "abc "
			// and "abc" fail here, even though both would register as "abc".
			if(!passTextbox.Text.Equals(confirmPassTextbox.Text)) { 
				errors.Add("Passwords do not match");
			}			

			if(!emailTextbox.Text.Equals(confirmEmailTextbox.Text)) { 
				errors.Add("Email addresses do not match");
			}
			
			// With both mismatches, the message reads "...reason(s):", then "\t(1) Passwords do
			// not match" and "\t(2) Email addresses do not match", each on its own line.
			if(errors.Count > 0) {
				string error = "Could not create a new account for the following reason(s):";
				int counter = 1;
				foreach(string err in errors)
					error += "\r\n\t(" + counter++ + ") " + err;
				MessageBox.Show(this, error, "Account Creation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Returning true stops registration. The error message has already been shown by then.
			return errors.Count > 0;
		}

		/// <summary>
		/// Each change handler only recomputes the button state. The enable rule lives in
		/// updateCreateButtonState alone.
		/// </summary>
		private void userTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void passTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void confirmPassTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void emailTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void confirmEmailTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void tandcCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}

		private void nameTextbox_TextChanged(object sender, System.EventArgs e) {
			updateCreateButtonState();
		}
	}
}
