/*
 * Shows and edits the user's stored preferences in a tabbed dialog, with the lists of active
 * countries and credit purchase amounts fetched from the server over XML-RPC. The constructor
 * starts an init thread, which starts one download thread per list, waits for both and then runs
 * updateDialog on the form's thread to copy UserPreferences values into the controls. Edits to the
 * fields raise events that call updateApplyButton, which the initializing flag holds off while
 * values are being loaded. Apply and OK send the trimmed account fields to the server with
 * updateUserInfo, then write every field back to UserPreferences and save it locally; OK then
 * closes the form.
 */
namespace Welveno.Preferences
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Welveno.XMLRPC;
	using CookComputing.XmlRpc;

	using Welveno;
	using Welveno.Datatypes;
	using Welveno.Dialogs;
	
	using Welveno.Dialogs.CreateNewAccount; 

	/// <summary>
	/// Settings dialog with User, Delivery and Credit tabs. Fields load from UserPreferences; the
	/// country and credit lists come from the server.
	/// </summary>
	public class PreferencesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button ApplyButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CancelPreferencesButton;
		private System.Windows.Forms.GroupBox userAccountBox;
		private System.Windows.Forms.PictureBox userAccountIcon;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.LinkLabel changePassLink;
		private System.Windows.Forms.TabControl PreferencesControl;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox pictureBox1;

		/// <summary>
		/// One client is shared by both download threads and by the saves made from Apply and OK.
		/// </summary>
		private EvbeBexClient client;

		/// <summary>
		/// Assigned only after the whole list has been read, so it stays null if the download
		/// throws partway through.
		/// </summary>
		private SupportedCountry[] supportedCountries;
		/// <summary>
		/// Indexes here follow the server array, not the combo. For example, with server entries
		/// active, inactive, active, combo positions 0 and 1 match creditAmounts[0] and
		/// creditAmounts[2], and creditAmounts[1] is null.
		/// </summary>
		private SolveNixCreditAmount[] creditAmounts;
		/// <summary>
		/// Created by downloadInfo and joined by initDialog and updateDialog. Joining a thread that
		/// has already ended returns at once, so later updateDialog calls from Apply don't wait.
		/// </summary>
		private System.Threading.Thread countryCodeDownloadThread;
		private System.Threading.Thread creditAmountsDownloadThread;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label companyLabel;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Label phoneLabel;
		private System.Windows.Forms.Label faxLabel;
		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.TextBox companyBox;
		private System.Windows.Forms.TextBox emailBox;
		private System.Windows.Forms.TextBox phoneBox;
		private System.Windows.Forms.TextBox faxBox;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TextBox altEmailBox;
		private System.Windows.Forms.CheckBox alternateEmailCheckbox;
		private System.Windows.Forms.ComboBox countryCodeCombo;
		private System.Windows.Forms.TabPage userTab;
		private System.Windows.Forms.TabPage deliveryTab;
		private System.Windows.Forms.TabPage applicationTab;
		private System.Windows.Forms.CheckBox disableCoverLetterCheckbox;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label ccNameLabel;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.TextBox ccZipBox;
		private System.Windows.Forms.TextBox ccAddressBox;
		private System.Windows.Forms.TextBox ccNameBox;
		private System.Windows.Forms.Label creditAmountLabel;
		private System.Windows.Forms.ComboBox creditAmountCombo;
		private System.Windows.Forms.Label ccZipLabel;
		private System.Windows.Forms.Label ccAddressLabel;
		private System.Windows.Forms.Label currentUserValue;
		private System.Windows.Forms.CheckBox defaultCountryCheckbox;

		/// <summary>
		/// Written by the init thread and read by event handlers on the form's thread through
		/// updateApplyButton.
		/// </summary>
		private bool initializing;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PreferencesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			client = new EvbeBexClient();
			// Apply is also disabled in InitializeComponent. Only updateApplyButton turns it on,
			// and only a server-accepted save turns it off again.
			ApplyButton.Enabled = false;

			// initDialog runs on its own thread, so the constructor returns before the fields or
			// combo lists are filled. The threads hand their changes to the form's thread, which
			// needs the window handle.
			CreateHandle();
			System.Threading.Thread initThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.initDialog));
			initThread.Name = "Init Thread";
			initThread.Start();
		}

		/// <summary>
		/// Runs on the init thread. Control work happens only inside delegates passed to
		/// MainApplicationUI.onControlThread, including the new-account prompt and form.
		/// </summary>
		private void initDialog()
		{
			// While this is set, control events raised by updateDialog leave Apply disabled.
			// Loaded values then don't count as user edits.
			this.initializing = true;

			// Each download thread also adds combo items on the form's thread as entries arrive.
			downloadInfo();
			// The dialog is filled on the form's thread once both lists are in, so the joins in
			// updateDialog don't hold that thread up.
			countryCodeDownloadThread.Join();
			creditAmountsDownloadThread.Join();
			MainApplicationUI.onControlThread(this, delegate()
			{
				updateDialog();

				// An empty name means the stored username was NOT_SET, because updateDialog maps
				// NOT_SET to "".
				if (currentUserValue.Text.Trim().Equals(""))
				{
					DialogResult res = MessageBox.Show(this, "An account has not yet been set up - would you like to create a new account?", "Create New Account", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if (res.Equals(DialogResult.Yes))
					{
						SetupNewAccountForm frmSetupAccount = new SetupNewAccountForm();
						frmSetupAccount.ShowDialog(this);
						// The setup form can change the stored preferences, so the controls are
						// reloaded from UserPreferences afterwards.
						updateDialog();
					}
				}
			});
			// From here on, any edit event enables Apply.
			this.initializing = false;
		}

		/// <summary>
		/// Both downloads run at once. updateDialog joins each thread before using that list, so
		/// these threads must start before any updateDialog call.
		/// </summary>
		private void downloadInfo()
		{
			countryCodeDownloadThread  = new System.Threading.Thread(new System.Threading.ThreadStart(this.downloadCountries));
			countryCodeDownloadThread.Name = "Country Code Download Thread";
			countryCodeDownloadThread.Start();

			creditAmountsDownloadThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.downloadCreditAmounts));
			creditAmountsDownloadThread.Name = "Credit Amounts Download Thread";
			creditAmountsDownloadThread.Start();
		}

		/// <summary>
		/// Runs on its own thread. A Status value that Convert.ToInt32 can't convert throws, and is
		/// then handled like a connection failure.
		/// </summary>
		private void downloadCountries()
		{
			try
			{
				// Download country codes
				XmlRpcStruct[] countryArray = client.getSupportedCountryList();
				ArrayList list = new ArrayList();
			
				// Only countries with Status 1 are kept. Combo position i and
				// supportedCountries[i] come from the same loop, so DefaultCountryIndex is a
				// position in this filtered list.
				foreach (XmlRpcStruct xmlStruct in countryArray)
				{
					// Only put the active countries in the list
					if (Convert.ToInt32(xmlStruct["Status"]) == 1)
					{
						// sc is declared inside the loop body, so each queued delegate captures
						// its own country rather than the last one. A country "France" with code
						// "33" is shown as "France (+33)".
						SupportedCountry sc  = new SupportedCountry(xmlStruct);
						list.Add(sc);								
						MainApplicationUI.onControlThread(this, delegate() { countryCodeCombo.Items.Add(sc.Country + " (+" + sc.CountryCode + ")"); });
					}
				}

				supportedCountries = new SupportedCountry[list.Count];
				list.CopyTo(0, supportedCountries, 0, supportedCountries.Length);
			}

			// This is to report updating errors - as in not being able to connect
			catch (Exception exception)
			{
				// A failed download is reported and leaves the combo empty or partly filled. The
				// thread still ends, so the Join in initDialog returns.
				SubmitError.SubmitBug(exception.Message, exception.StackTrace);
				MainApplicationUI.onControlThread(this, delegate()
				{
					System.Windows.Forms.MessageBox.Show(this, "An error occurred while contacting the SolveNix Nice Server", "Communications Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				});
			}
		}

		/// <summary>
		/// Runs on its own thread, in parallel with downloadCountries, and fills creditAmountCombo
		/// in server order, skipping inactive entries.
		/// </summary>
		private void downloadCreditAmounts()
		{
			try
			{
				// Download credit amounts
				XmlRpcStruct[] amountArray = client.getSolveNixCreditPurchases();
				
				// The array has one slot per server entry. Slots for entries whose Status is not 1
				// stay null, and the combo lists only the active ones.
				creditAmounts = new SolveNixCreditAmount[amountArray.Length];

				for (int i=0; i < amountArray.Length; ++i)
				{
					if (Convert.ToInt32(amountArray[i]["Status"]) == 1)
					{
						creditAmounts[i] =  new SolveNixCreditAmount(amountArray[i]);
						// The small nudge makes values that sit just under a half cent round up
						// when shown to two decimals. For example, 4.995 becomes 4.9951, shown as
						// "$5.00".
						double amount = Convert.ToDouble(creditAmounts[i].USDAmount) + .0001;
						// amount and bonusAmount are declared inside the if, so each queued
						// delegate keeps its own pair of values.
						double bonusAmount = Convert.ToDouble(creditAmounts[i].USDBonus);

						MainApplicationUI.onControlThread(this, delegate()
						{
							// With the format below, an amount of 1234.5 shows as "$1,234.50". A
							// bonus of 5 adds " ($5.00 Bonus Credit)", and a bonus of exactly 0
							// adds nothing.
							if (bonusAmount == 0)
								creditAmountCombo.Items.Add(amount.ToString("$#,###,###,##0.00"));
							else
								creditAmountCombo.Items.Add(amount.ToString("$#,###,###,##0.00") + bonusAmount.ToString(" ($#,###,###,##0.00 Bonus Credit)"));
						});
					}
				}
			}
			// This is to report updating errors - as in not being able to connect
			catch (Exception exception)
			{
				SubmitError.SubmitBug(exception.Message, exception.StackTrace);
				MainApplicationUI.onControlThread(this, delegate()
				{
					System.Windows.Forms.MessageBox.Show(this, "An error occurred while contacting the SolveNix Nice Server", "Communications Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				});
			}
		}

		/// <summary>
		/// Called on the form's thread, from initDialog, from Apply and after the new-account form
		/// closes. Setting a control raises its change event only when the value actually changes.
		/// </summary>
		private void updateDialog()
		{
			UserPreferences instance = UserPreferences.instance();
			// NOT_SET is the stored marker for "no value" and is shown as an empty box.
			currentUserValue.Text = instance.Username.Equals(UserPreferences.NOT_SET) ? "" : instance.Username ;
			nameBox.Text = instance.Name.Equals(UserPreferences.NOT_SET) ? "" : instance.Name ;
			companyBox.Text = instance.BusinessName.Equals(UserPreferences.NOT_SET) ? "" : instance.BusinessName ;
			phoneBox.Text = instance.PrimaryPhone.Equals(UserPreferences.NOT_SET) ? "" : instance.PrimaryPhone ;
			faxBox.Text = instance.PrimaryFax.Equals(UserPreferences.NOT_SET) ? "" : instance.PrimaryFax ;
			emailBox.Text = instance.EmailAddress.Equals(UserPreferences.NOT_SET) ? "" : instance.EmailAddress ;

			// Make sure the country list is downloaded
			countryCodeDownloadThread.Join();
			// If this differs from the designer default, CheckedChanged also enables or disables
			// the country combo. A stored DefaultCountryIndex of -1, which saveAllPreferences
			// writes when nothing was selected, passes the bound check below and clears the
			// selection.
			defaultCountryCheckbox.Checked = instance.UseDefaultCountry;
			// A stored index beyond the list, as when its download failed, selects nothing.
			if (instance.DefaultCountryIndex < countryCodeCombo.Items.Count)
				countryCodeCombo.SelectedIndex	= instance.DefaultCountryIndex;

			disableCoverLetterCheckbox.Checked = instance.DisableAutoCoverPage;
			// When this becomes checked, its handler enables altEmailBox, which starts disabled in
			// the designer.
			alternateEmailCheckbox.Checked = instance.UseAltEmailAdddress;
			altEmailBox.Text = instance.AltEmailAddress.Equals(UserPreferences.NOT_SET) ? "" : instance.AltEmailAddress ;

			// Make sure the credit amounts are downloaded
			creditAmountsDownloadThread.Join();
			// TopUpAmountIndex is a combo position, which counts only the active credit entries.
			if (instance.TopUpAmountIndex < creditAmountCombo.Items.Count)
				creditAmountCombo.SelectedIndex = instance.TopUpAmountIndex;

			// A stored TopUpAmountIndex of -1 also passes the bound check above and leaves no
			// amount selected.
			ccAddressBox.Text = instance.BillingAddress.Equals(UserPreferences.NOT_SET) ? "" : instance.BillingAddress ;
			ccNameBox.Text = instance.BillingName.Equals(UserPreferences.NOT_SET) ? "" : instance.BillingName ;
			ccZipBox.Text = instance.BillingZipCode.Equals(UserPreferences.NOT_SET) ? "" : instance.BillingZipCode;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PreferencesForm));
			this.PreferencesControl = new System.Windows.Forms.TabControl();
			this.userTab = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.faxBox = new System.Windows.Forms.TextBox();
			this.phoneBox = new System.Windows.Forms.TextBox();
			this.emailBox = new System.Windows.Forms.TextBox();
			this.companyBox = new System.Windows.Forms.TextBox();
			this.nameBox = new System.Windows.Forms.TextBox();
			this.faxLabel = new System.Windows.Forms.Label();
			this.phoneLabel = new System.Windows.Forms.Label();
			this.emailLabel = new System.Windows.Forms.Label();
			this.companyLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.userAccountBox = new System.Windows.Forms.GroupBox();
			this.currentUserValue = new System.Windows.Forms.Label();
			this.changePassLink = new System.Windows.Forms.LinkLabel();
			this.userAccountIcon = new System.Windows.Forms.PictureBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.deliveryTab = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.disableCoverLetterCheckbox = new System.Windows.Forms.CheckBox();
			this.altEmailBox = new System.Windows.Forms.TextBox();
			this.alternateEmailCheckbox = new System.Windows.Forms.CheckBox();
			this.countryCodeCombo = new System.Windows.Forms.ComboBox();
			this.defaultCountryCheckbox = new System.Windows.Forms.CheckBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.applicationTab = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.ccZipBox = new System.Windows.Forms.TextBox();
			this.ccAddressBox = new System.Windows.Forms.TextBox();
			this.ccNameBox = new System.Windows.Forms.TextBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.creditAmountLabel = new System.Windows.Forms.Label();
			this.creditAmountCombo = new System.Windows.Forms.ComboBox();
			this.ccZipLabel = new System.Windows.Forms.Label();
			this.ccAddressLabel = new System.Windows.Forms.Label();
			this.ccNameLabel = new System.Windows.Forms.Label();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.CancelPreferencesButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.PreferencesControl.SuspendLayout();
			this.userTab.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.userAccountBox.SuspendLayout();
			this.deliveryTab.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.applicationTab.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// PreferencesControl
			// 
			this.PreferencesControl.Controls.Add(this.userTab);
			this.PreferencesControl.Controls.Add(this.deliveryTab);
			this.PreferencesControl.Controls.Add(this.applicationTab);
			this.PreferencesControl.Location = new System.Drawing.Point(8, 8);
			this.PreferencesControl.Name = "PreferencesControl";
			this.PreferencesControl.SelectedIndex = 0;
			this.PreferencesControl.Size = new System.Drawing.Size(376, 432);
			this.PreferencesControl.TabIndex = 0;
			// 
			// userTab
			// 
			this.userTab.Controls.Add(this.groupBox2);
			this.userTab.Controls.Add(this.userAccountBox);
			this.userTab.Location = new System.Drawing.Point(4, 22);
			this.userTab.Name = "userTab";
			this.userTab.Size = new System.Drawing.Size(368, 406);
			this.userTab.TabIndex = 0;
			this.userTab.Text = "User";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.pictureBox2);
			this.groupBox2.Controls.Add(this.faxBox);
			this.groupBox2.Controls.Add(this.phoneBox);
			this.groupBox2.Controls.Add(this.emailBox);
			this.groupBox2.Controls.Add(this.companyBox);
			this.groupBox2.Controls.Add(this.nameBox);
			this.groupBox2.Controls.Add(this.faxLabel);
			this.groupBox2.Controls.Add(this.phoneLabel);
			this.groupBox2.Controls.Add(this.emailLabel);
			this.groupBox2.Controls.Add(this.companyLabel);
			this.groupBox2.Controls.Add(this.nameLabel);
			this.groupBox2.Location = new System.Drawing.Point(16, 144);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(336, 232);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Account Settings";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(24, 32);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(72, 56);
			this.pictureBox2.TabIndex = 10;
			this.pictureBox2.TabStop = false;
			// 
			// faxBox
			// 
			this.faxBox.Location = new System.Drawing.Point(112, 200);
			this.faxBox.MaxLength = 10;
			this.faxBox.Name = "faxBox";
			this.faxBox.Size = new System.Drawing.Size(104, 20);
			this.faxBox.TabIndex = 7;
			this.faxBox.Text = "";
			this.faxBox.TextChanged += new System.EventHandler(this.faxBox_TextChanged);
			// 
			// phoneBox
			// 
			this.phoneBox.Location = new System.Drawing.Point(112, 160);
			this.phoneBox.MaxLength = 10;
			this.phoneBox.Name = "phoneBox";
			this.phoneBox.Size = new System.Drawing.Size(104, 20);
			this.phoneBox.TabIndex = 6;
			this.phoneBox.Text = "";
			this.phoneBox.TextChanged += new System.EventHandler(this.phoneBox_TextChanged);
			// 
			// emailBox
			// 
			this.emailBox.Location = new System.Drawing.Point(112, 120);
			this.emailBox.Name = "emailBox";
			this.emailBox.Size = new System.Drawing.Size(208, 20);
			this.emailBox.TabIndex = 5;
			this.emailBox.Text = "";
			this.emailBox.TextChanged += new System.EventHandler(this.emailBox_TextChanged);
			// 
			// companyBox
			// 
			this.companyBox.Location = new System.Drawing.Point(112, 80);
			this.companyBox.Name = "companyBox";
			this.companyBox.Size = new System.Drawing.Size(208, 20);
			this.companyBox.TabIndex = 4;
			this.companyBox.Text = "";
			this.companyBox.TextChanged += new System.EventHandler(this.companyBox_TextChanged);
			// 
			// nameBox
			// 
			this.nameBox.Location = new System.Drawing.Point(112, 40);
			this.nameBox.Name = "nameBox";
			this.nameBox.Size = new System.Drawing.Size(192, 20);
			this.nameBox.TabIndex = 3;
			this.nameBox.Text = "";
			this.nameBox.TextChanged += new System.EventHandler(this.nameBox_TextChanged);
			// 
			// faxLabel
			// 
			this.faxLabel.Location = new System.Drawing.Point(112, 184);
			this.faxLabel.Name = "faxLabel";
			this.faxLabel.Size = new System.Drawing.Size(64, 16);
			this.faxLabel.TabIndex = 4;
			this.faxLabel.Text = "Fax";
			// 
			// phoneLabel
			// 
			this.phoneLabel.Location = new System.Drawing.Point(112, 144);
			this.phoneLabel.Name = "phoneLabel";
			this.phoneLabel.Size = new System.Drawing.Size(64, 16);
			this.phoneLabel.TabIndex = 3;
			this.phoneLabel.Text = "Phone";
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(112, 104);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(64, 16);
			this.emailLabel.TabIndex = 2;
			this.emailLabel.Text = "Email";
			// 
			// companyLabel
			// 
			this.companyLabel.Location = new System.Drawing.Point(112, 64);
			this.companyLabel.Name = "companyLabel";
			this.companyLabel.Size = new System.Drawing.Size(64, 16);
			this.companyLabel.TabIndex = 1;
			this.companyLabel.Text = "Company";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(112, 24);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(64, 16);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "Name";
			// 
			// userAccountBox
			// 
			this.userAccountBox.Controls.Add(this.currentUserValue);
			this.userAccountBox.Controls.Add(this.changePassLink);
			this.userAccountBox.Controls.Add(this.userAccountIcon);
			this.userAccountBox.Controls.Add(this.userLabel);
			this.userAccountBox.Location = new System.Drawing.Point(16, 16);
			this.userAccountBox.Name = "userAccountBox";
			this.userAccountBox.Size = new System.Drawing.Size(336, 104);
			this.userAccountBox.TabIndex = 0;
			this.userAccountBox.TabStop = false;
			this.userAccountBox.Text = "Login Account";
			// 
			// currentUserValue
			// 
			this.currentUserValue.Location = new System.Drawing.Point(184, 32);
			this.currentUserValue.Name = "currentUserValue";
			this.currentUserValue.Size = new System.Drawing.Size(112, 16);
			this.currentUserValue.TabIndex = 5;
			this.currentUserValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// changePassLink
			// 
			this.changePassLink.Location = new System.Drawing.Point(112, 64);
			this.changePassLink.Name = "changePassLink";
			this.changePassLink.TabIndex = 2;
			this.changePassLink.TabStop = true;
			this.changePassLink.Text = "Change Password";
			this.changePassLink.Size = new System.Drawing.Size(100, 16);
			this.changePassLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.changePassLink_LinkClicked);
			// 
			// userAccountIcon
			// 
			this.userAccountIcon.Image = ((System.Drawing.Image)(resources.GetObject("userAccountIcon.Image")));
			this.userAccountIcon.Location = new System.Drawing.Point(24, 24);
			this.userAccountIcon.Name = "userAccountIcon";
			this.userAccountIcon.Size = new System.Drawing.Size(64, 64);
			this.userAccountIcon.TabIndex = 4;
			this.userAccountIcon.TabStop = false;
			// 
			// userLabel
			// 
			this.userLabel.Location = new System.Drawing.Point(112, 32);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(72, 16);
			this.userLabel.TabIndex = 2;
			this.userLabel.Text = "Current User:";
			this.userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// deliveryTab
			// 
			this.deliveryTab.Controls.Add(this.groupBox1);
			this.deliveryTab.Location = new System.Drawing.Point(4, 22);
			this.deliveryTab.Name = "deliveryTab";
			this.deliveryTab.Size = new System.Drawing.Size(368, 406);
			this.deliveryTab.TabIndex = 1;
			this.deliveryTab.Text = "Delivery";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.disableCoverLetterCheckbox);
			this.groupBox1.Controls.Add(this.altEmailBox);
			this.groupBox1.Controls.Add(this.alternateEmailCheckbox);
			this.groupBox1.Controls.Add(this.countryCodeCombo);
			this.groupBox1.Controls.Add(this.defaultCountryCheckbox);
			this.groupBox1.Controls.Add(this.pictureBox1);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 160);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Delivery Info";
			// 
			// disableCoverLetterCheckbox
			// 
			this.disableCoverLetterCheckbox.Checked = true;
			this.disableCoverLetterCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.disableCoverLetterCheckbox.Location = new System.Drawing.Point(104, 24);
			this.disableCoverLetterCheckbox.Name = "disableCoverLetterCheckbox";
			this.disableCoverLetterCheckbox.Size = new System.Drawing.Size(152, 24);
			this.disableCoverLetterCheckbox.TabIndex = 10;
			this.disableCoverLetterCheckbox.Text = "Disable cover page";
			this.disableCoverLetterCheckbox.CheckedChanged += new System.EventHandler(this.coverSheetCheckbox_CheckedChanged);
			// 
			// altEmailBox
			// 
			this.altEmailBox.Enabled = false;
			this.altEmailBox.Location = new System.Drawing.Point(104, 120);
			this.altEmailBox.Name = "altEmailBox";
			this.altEmailBox.Size = new System.Drawing.Size(216, 20);
			this.altEmailBox.TabIndex = 8;
			this.altEmailBox.Text = "";
			this.altEmailBox.TextChanged += new System.EventHandler(this.altEmailBox_TextChanged);
			// 
			// alternateEmailCheckbox
			// 
			this.alternateEmailCheckbox.Location = new System.Drawing.Point(104, 104);
			this.alternateEmailCheckbox.Name = "alternateEmailCheckbox";
			this.alternateEmailCheckbox.Size = new System.Drawing.Size(208, 16);
			this.alternateEmailCheckbox.TabIndex = 7;
			this.alternateEmailCheckbox.Text = "Use alternate sender email address";
			this.alternateEmailCheckbox.CheckedChanged += new System.EventHandler(this.alternateEmailCheckbox_CheckedChanged);
			// 
			// countryCodeCombo
			// 
			this.countryCodeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.countryCodeCombo.Location = new System.Drawing.Point(104, 72);
			this.countryCodeCombo.Name = "countryCodeCombo";
			this.countryCodeCombo.Size = new System.Drawing.Size(216, 21);
			this.countryCodeCombo.TabIndex = 6;
			this.countryCodeCombo.SelectedIndexChanged += new System.EventHandler(this.countryCodeCombo_SelectedIndexChanged);
			// 
			// defaultCountryCheckbox
			// 
			this.defaultCountryCheckbox.Checked = true;
			this.defaultCountryCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.defaultCountryCheckbox.Location = new System.Drawing.Point(104, 56);
			this.defaultCountryCheckbox.Name = "defaultCountryCheckbox";
			this.defaultCountryCheckbox.Size = new System.Drawing.Size(104, 16);
			this.defaultCountryCheckbox.TabIndex = 5;
			this.defaultCountryCheckbox.Text = "Default Country";
			this.defaultCountryCheckbox.CheckedChanged += new System.EventHandler(this.defaultCountryCheckbox_CheckedChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(16, 24);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(64, 64);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// applicationTab
			// 
			this.applicationTab.Controls.Add(this.groupBox3);
			this.applicationTab.Location = new System.Drawing.Point(4, 22);
			this.applicationTab.Name = "applicationTab";
			this.applicationTab.Size = new System.Drawing.Size(368, 406);
			this.applicationTab.TabIndex = 2;
			this.applicationTab.Text = "SolveNix Credit";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.ccZipBox);
			this.groupBox3.Controls.Add(this.ccAddressBox);
			this.groupBox3.Controls.Add(this.ccNameBox);
			this.groupBox3.Controls.Add(this.pictureBox3);
			this.groupBox3.Controls.Add(this.creditAmountLabel);
			this.groupBox3.Controls.Add(this.creditAmountCombo);
			this.groupBox3.Controls.Add(this.ccZipLabel);
			this.groupBox3.Controls.Add(this.ccAddressLabel);
			this.groupBox3.Controls.Add(this.ccNameLabel);
			this.groupBox3.Location = new System.Drawing.Point(16, 16);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(336, 224);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "SolveNix Credit Purchase Settings";
			// 
			// ccZipBox
			// 
			this.ccZipBox.Location = new System.Drawing.Point(104, 128);
			this.ccZipBox.MaxLength = 5;
			this.ccZipBox.Name = "ccZipBox";
			this.ccZipBox.Size = new System.Drawing.Size(72, 20);
			this.ccZipBox.TabIndex = 8;
			this.ccZipBox.Text = "";
			this.ccZipBox.TextChanged += new System.EventHandler(this.ccZipBox_TextChanged);
			// 
			// ccAddressBox
			// 
			this.ccAddressBox.Location = new System.Drawing.Point(104, 88);
			this.ccAddressBox.Name = "ccAddressBox";
			this.ccAddressBox.Size = new System.Drawing.Size(216, 20);
			this.ccAddressBox.TabIndex = 7;
			this.ccAddressBox.Text = "";
			this.ccAddressBox.TextChanged += new System.EventHandler(this.ccAddressBox_TextChanged);
			// 
			// ccNameBox
			// 
			this.ccNameBox.Location = new System.Drawing.Point(104, 48);
			this.ccNameBox.Name = "ccNameBox";
			this.ccNameBox.Size = new System.Drawing.Size(216, 20);
			this.ccNameBox.TabIndex = 6;
			this.ccNameBox.Text = "";
			this.ccNameBox.TextChanged += new System.EventHandler(this.ccNameBox_TextChanged);
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(16, 24);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(64, 56);
			this.pictureBox3.TabIndex = 5;
			this.pictureBox3.TabStop = false;
			// 
			// creditAmountLabel
			// 
			this.creditAmountLabel.Location = new System.Drawing.Point(104, 168);
			this.creditAmountLabel.Name = "creditAmountLabel";
			this.creditAmountLabel.Size = new System.Drawing.Size(160, 16);
			this.creditAmountLabel.TabIndex = 4;
			this.creditAmountLabel.Text = "Default Top Up Amount";
			// 
			// creditAmountCombo
			// 
			this.creditAmountCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.creditAmountCombo.Location = new System.Drawing.Point(104, 184);
			this.creditAmountCombo.Name = "creditAmountCombo";
			this.creditAmountCombo.Size = new System.Drawing.Size(160, 21);
			this.creditAmountCombo.TabIndex = 3;
			this.creditAmountCombo.SelectedIndexChanged += new System.EventHandler(this.creditAmountCombo_SelectedIndexChanged);
			// 
			// ccZipLabel
			// 
			this.ccZipLabel.Location = new System.Drawing.Point(104, 112);
			this.ccZipLabel.Name = "ccZipLabel";
			this.ccZipLabel.Size = new System.Drawing.Size(88, 16);
			this.ccZipLabel.TabIndex = 2;
			this.ccZipLabel.Text = "ZipCode";
			// 
			// ccAddressLabel
			// 
			this.ccAddressLabel.Location = new System.Drawing.Point(104, 72);
			this.ccAddressLabel.Name = "ccAddressLabel";
			this.ccAddressLabel.Size = new System.Drawing.Size(88, 16);
			this.ccAddressLabel.TabIndex = 1;
			this.ccAddressLabel.Text = "Street Addresss";
			// 
			// ccNameLabel
			// 
			this.ccNameLabel.Location = new System.Drawing.Point(104, 32);
			this.ccNameLabel.Name = "ccNameLabel";
			this.ccNameLabel.Size = new System.Drawing.Size(88, 16);
			this.ccNameLabel.TabIndex = 0;
			this.ccNameLabel.Text = "Billing Name";
			// 
			// ApplyButton
			// 
			this.ApplyButton.Enabled = false;
			this.ApplyButton.Location = new System.Drawing.Point(304, 448);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(80, 24);
			this.ApplyButton.TabIndex = 10;
			this.ApplyButton.Text = "Apply";
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// CancelPreferencesButton
			// 
			this.CancelPreferencesButton.Location = new System.Drawing.Point(216, 448);
			this.CancelPreferencesButton.Name = "CancelPreferencesButton";
			this.CancelPreferencesButton.Size = new System.Drawing.Size(80, 24);
			this.CancelPreferencesButton.TabIndex = 9;
			this.CancelPreferencesButton.Text = "Cancel";
			this.CancelPreferencesButton.Click += new System.EventHandler(this.CancelPreferencesButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(128, 448);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(80, 24);
			this.OKButton.TabIndex = 8;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// PreferencesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(392, 480);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.CancelPreferencesButton);
			this.Controls.Add(this.ApplyButton);
			this.Controls.Add(this.PreferencesControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreferencesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Application Preferences";
			this.PreferencesControl.ResumeLayout(false);
			this.userTab.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.userAccountBox.ResumeLayout(false);
			this.deliveryTab.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.applicationTab.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs on the form's thread, so the dialog waits while the server call runs. An exception
		/// from updateUserInfo is not caught here, so saveAllPreferences is then not reached.
		/// </summary>
		private void savePreferences()
		{
			// Send the new updated account info to the server
		
			UserPreferences instance = UserPreferences.instance();
			// The username and password come from the stored preferences, not from the dialog. The
			// dialog shows the username only as a label.
			string username = instance.Username;
			string password = instance.Password;
			string name = this.nameBox.Text.Trim();
			string business = this.companyBox.Text.Trim();
			string phone = this.phoneBox.Text.Trim();
			string fax = this.faxBox.Text.Trim();
			string email = this.emailBox.Text.Trim();
			bool disableAutoCoverPage = this.disableCoverLetterCheckbox.Checked;

			// The server receives trimmed account fields. The "disable cover page" checkbox value
			// goes in as the cover-sheet flag.
			XmlRpcStruct updatedAccount = client.updateUserInfo( username, password, name, business, email, phone, fax, disableAutoCoverPage);

			// Status 0 means the server refused the update, and "Error" holds the message. Apply
			// then stays enabled.
			if (Convert.ToInt32(updatedAccount["Status"]) == 0)
			{
				MessageBox.Show(this, (string)updatedAccount["Error"], "Error Saving Preferences", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				// Only an accepted update turns Apply off; a refused one leaves it enabled so the
				// user can retry.
				this.ApplyButton.Enabled = false;
			}

			// The local save runs whether or not the server accepted the update.
			saveAllPreferences();
		}

		/// <summary>
		/// Copies every control into the UserPreferences singleton, then saves it.
		/// </summary>
		private void saveAllPreferences()
		{
			// Save them all regardless
			UserPreferences instance = UserPreferences.instance();
			// These five fields are stored as typed, while the server got trimmed copies.
			instance.Name = this.nameBox.Text;
			instance.BusinessName = this.companyBox.Text;
			instance.EmailAddress = this.emailBox.Text;
			instance.PrimaryPhone = this.phoneBox.Text;
			instance.PrimaryFax = this.faxBox.Text;
			instance.DisableAutoCoverPage = this.disableCoverLetterCheckbox.Checked;
			// Index positions are stored rather than country or amount values. They stay
			// meaningful only while the server lists keep the same order.
			instance.DefaultCountryIndex = this.countryCodeCombo.SelectedIndex;
			instance.UseDefaultCountry = this.defaultCountryCheckbox.Checked;
			instance.UseAltEmailAdddress = this.alternateEmailCheckbox.Checked;
			// The alternate address and billing fields are trimmed before storing, unlike the five
			// account fields above.
			instance.AltEmailAddress = this.altEmailBox.Text.Trim();

			instance.BillingName = this.ccNameBox.Text.Trim();
			instance.BillingAddress = this.ccAddressBox.Text.Trim();
			instance.BillingZipCode = this.ccZipBox.Text.Trim();
			// SelectedIndex is -1 when no amount is chosen, and that -1 is stored as is.
			instance.TopUpAmountIndex = this.creditAmountCombo.SelectedIndex;

			instance.save();
		}

		private void ApplyButton_Click(object sender, System.EventArgs e)
		{
			// The reload can turn Apply back on. For example, if " a@b " was typed as the
			// alternate address, the stored value is "a@b". Reloading changes the box text and
			// raises TextChanged, and because initializing is false by then, Apply is enabled
			// again.
			savePreferences();
			// This reloads the controls from the saved preferences.
			updateDialog();
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// The form closes even when the server reported an error, because the error box is
			// modal and shows first.
			savePreferences();
			// Unsaved state is not checked here; the save above has already run.
			this.Close();
		}

		private void usernameTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void passwordTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void includeCoverSheetCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void CancelPreferencesButton_Click(object sender, System.EventArgs e)
		{
			// Closes without saving; edits made since the last Apply are dropped.
			this.Close();
		}

		private void changePassLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Shown modally, so the refresh below runs only after that form closes.
			ChangePasswordForm frmChangePass = new ChangePasswordForm();
			frmChangePass.ShowDialog(this);

			UserPreferences instance = UserPreferences.instance();
			// NOT_SET shows as empty, as in updateDialog.
			currentUserValue.Text = instance.Username.Equals(UserPreferences.NOT_SET) ? "" : instance.Username;
		}

		/// <summary>
		/// Also raised when updateDialog loads a different stored value. Apply stays off then
		/// because initializing is set.
		/// </summary>
		private void defaultCountryCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
			// The country combo can be used only while "Default Country" is checked.
			countryCodeCombo.Enabled = defaultCountryCheckbox.Checked;
		}

		private void countryCodeCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void coverSheetCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		/// <summary>
		/// Unchecking only disables the box. Its text is kept and is still saved by
		/// saveAllPreferences.
		/// </summary>
		private void alternateEmailCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
			// The alternate address box is editable only while its checkbox is checked.
			altEmailBox.Enabled = alternateEmailCheckbox.Checked;
		}

		private void altEmailBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void nameBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void companyBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void emailBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void phoneBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void faxBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void ccNameBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void ccAddressBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void ccZipBox_TextChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		private void creditAmountCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateApplyButton();
		}

		/// <summary>
		/// This only ever enables Apply. Apply is disabled again only after the server accepts an
		/// update.
		/// </summary>
		private void updateApplyButton()
		{
			if (!this.initializing)
				this.ApplyButton.Enabled = true;
		}
	}
}
