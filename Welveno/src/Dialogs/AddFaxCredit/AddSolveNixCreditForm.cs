/*
 * Lets a user buy account credit by card. Construction builds the controls, fetches the amounts on
 * offer over XML-RPC, restores saved billing details and starts a worker thread that fetches the
 * current balance and posts it back to the form's thread. Each field edit re-checks whether
 * Purchase is enabled. A Purchase click asks for confirmation, may save billing details, and sends
 * the order through the shared client. On success it shows the new balance and closes. The amount
 * combo's selected index also serves as the index into the array of fetched amounts.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using Welveno.Datatypes;
using Welveno.XMLRPC;
using Welveno.Preferences;
using CookComputing.XmlRpc;

namespace Welveno.Dialogs.AddFaxCredit
{
	/// <summary>
	/// Dialog for purchasing SolveNix Credit by credit card.
	/// </summary>
	public class AddSolveNixCreditForm : System.Windows.Forms.Form
	{
		#region Private Variables
		private System.Windows.Forms.GroupBox topUpGroupBox;
		private System.Windows.Forms.PictureBox topUpIcon;
		private System.Windows.Forms.ComboBox amountsComboBox;
		private System.Windows.Forms.Label selectAmountLabel;
		private System.Windows.Forms.GroupBox creditCardGroupBox;
		private System.Windows.Forms.PictureBox creditCardInfoIcon;
		private System.Windows.Forms.Label cardNoLabel;
		private System.Windows.Forms.Label expiryLabel;
		private System.Windows.Forms.TextBox cardNoTextbox;
		private System.Windows.Forms.ComboBox expMonthComboBox;
		private System.Windows.Forms.ComboBox expYearCombobox;
		private System.Windows.Forms.TextBox nameTextbox;
		private System.Windows.Forms.GroupBox billingGroupBox;
		private System.Windows.Forms.PictureBox addressIcon;
		private System.Windows.Forms.Button purchaseButton;
		private System.Windows.Forms.Label billingAddressLabel;
		private System.Windows.Forms.Label zipLabel;
		private System.Windows.Forms.TextBox zipTextBox;
		private System.Windows.Forms.CheckBox rememberSettingsCheckBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label firstNameLabel;
		
		/// <summary>
		/// Sized to the number of entries the service returned. If listing stops early, this can be
		/// more than the number of combo items.
		/// </summary>
		private SolveNixCreditAmount[] creditAmounts;
		/// <summary>
		/// Serves the amount list and the purchase call, both made on the form's thread.
		/// </summary>
		private EvbeBexClient client;
		
		private System.Windows.Forms.TextBox billingAddressTextBox;
		private System.Windows.Forms.Label balanceTitleLabel;
		private System.Windows.Forms.Label balanceLabel;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.LinkLabel securityLabel;
		private System.Windows.Forms.PictureBox securePicture;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion Private Variables

		#region Public Methods
		/// <summary>
		/// The amount fetch inside loadSettings is a blocking network call. The form is built only
		/// after the service replies, and an exception from that call leaves this constructor.
		/// </summary>
		public AddSolveNixCreditForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The shared client must exist before loadSettings, which uses it to fetch the
			// purchase amounts.
			client = new EvbeBexClient();
			// The balance thread hands the balance to the form's thread, which needs the window
			// handle.
			CreateHandle();
			loadSettings();
			// This sets the button state once from the values loaded above, since setting them may
			// happen before any handler runs.
			updatePurchaseButton();

		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here. The base Form releases the controls it
			// holds.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Public Methods

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddSolveNixCreditForm));
			this.topUpGroupBox = new System.Windows.Forms.GroupBox();
			this.topUpIcon = new System.Windows.Forms.PictureBox();
			this.amountsComboBox = new System.Windows.Forms.ComboBox();
			this.selectAmountLabel = new System.Windows.Forms.Label();
			this.creditCardGroupBox = new System.Windows.Forms.GroupBox();
			this.creditCardInfoIcon = new System.Windows.Forms.PictureBox();
			this.expYearCombobox = new System.Windows.Forms.ComboBox();
			this.expMonthComboBox = new System.Windows.Forms.ComboBox();
			this.cardNoTextbox = new System.Windows.Forms.TextBox();
			this.expiryLabel = new System.Windows.Forms.Label();
			this.cardNoLabel = new System.Windows.Forms.Label();
			this.billingGroupBox = new System.Windows.Forms.GroupBox();
			this.addressIcon = new System.Windows.Forms.PictureBox();
			this.zipTextBox = new System.Windows.Forms.TextBox();
			this.zipLabel = new System.Windows.Forms.Label();
			this.billingAddressTextBox = new System.Windows.Forms.TextBox();
			this.nameTextbox = new System.Windows.Forms.TextBox();
			this.billingAddressLabel = new System.Windows.Forms.Label();
			this.firstNameLabel = new System.Windows.Forms.Label();
			this.purchaseButton = new System.Windows.Forms.Button();
			this.rememberSettingsCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.balanceTitleLabel = new System.Windows.Forms.Label();
			this.balanceLabel = new System.Windows.Forms.Label();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.securityLabel = new System.Windows.Forms.LinkLabel();
			this.securePicture = new System.Windows.Forms.PictureBox();
			this.topUpGroupBox.SuspendLayout();
			this.creditCardGroupBox.SuspendLayout();
			this.billingGroupBox.SuspendLayout();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topUpGroupBox
			// 
			this.topUpGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																																								this.topUpIcon,
																																								this.amountsComboBox,
																																								this.selectAmountLabel});
			this.topUpGroupBox.Location = new System.Drawing.Point(8, 40);
			this.topUpGroupBox.Name = "topUpGroupBox";
			this.topUpGroupBox.Size = new System.Drawing.Size(352, 80);
			this.topUpGroupBox.TabIndex = 0;
			this.topUpGroupBox.TabStop = false;
			this.topUpGroupBox.Text = "Select Top Up Amount";
			// 
			// topUpIcon
			// 
			this.topUpIcon.Image = ((System.Drawing.Image)(resources.GetObject("topUpIcon.Image")));
			this.topUpIcon.Location = new System.Drawing.Point(16, 16);
			this.topUpIcon.Name = "topUpIcon";
			this.topUpIcon.Size = new System.Drawing.Size(64, 56);
			this.topUpIcon.TabIndex = 3;
			this.topUpIcon.TabStop = false;
			// 
			// amountsComboBox
			// 
			this.amountsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.amountsComboBox.Location = new System.Drawing.Point(96, 40);
			this.amountsComboBox.Name = "amountsComboBox";
			this.amountsComboBox.Size = new System.Drawing.Size(232, 21);
			this.amountsComboBox.TabIndex = 1;
			this.amountsComboBox.SelectedIndexChanged += new System.EventHandler(this.amountsComboBox_SelectedIndexChanged);
			// 
			// selectAmountLabel
			// 
			this.selectAmountLabel.Location = new System.Drawing.Point(96, 24);
			this.selectAmountLabel.Name = "selectAmountLabel";
			this.selectAmountLabel.Size = new System.Drawing.Size(128, 16);
			this.selectAmountLabel.TabIndex = 1;
			this.selectAmountLabel.Text = "Select Top Up Amount";
			this.selectAmountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// creditCardGroupBox
			// 
			this.creditCardGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																																										this.securePicture,
																																										this.securityLabel,
																																										this.creditCardInfoIcon,
																																										this.expYearCombobox,
																																										this.expMonthComboBox,
																																										this.cardNoTextbox,
																																										this.expiryLabel,
																																										this.cardNoLabel});
			this.creditCardGroupBox.Location = new System.Drawing.Point(8, 128);
			this.creditCardGroupBox.Name = "creditCardGroupBox";
			this.creditCardGroupBox.Size = new System.Drawing.Size(352, 136);
			this.creditCardGroupBox.TabIndex = 1;
			this.creditCardGroupBox.TabStop = false;
			this.creditCardGroupBox.Text = "Credit Card Info";
			// 
			// creditCardInfoIcon
			// 
			this.creditCardInfoIcon.Image = ((System.Drawing.Image)(resources.GetObject("creditCardInfoIcon.Image")));
			this.creditCardInfoIcon.Location = new System.Drawing.Point(16, 24);
			this.creditCardInfoIcon.Name = "creditCardInfoIcon";
			this.creditCardInfoIcon.Size = new System.Drawing.Size(64, 64);
			this.creditCardInfoIcon.TabIndex = 10;
			this.creditCardInfoIcon.TabStop = false;
			// 
			// expYearCombobox
			// 
			this.expYearCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.expYearCombobox.Location = new System.Drawing.Point(200, 80);
			this.expYearCombobox.Name = "expYearCombobox";
			this.expYearCombobox.Size = new System.Drawing.Size(56, 21);
			this.expYearCombobox.TabIndex = 4;
			this.expYearCombobox.SelectedIndexChanged += new System.EventHandler(this.expYearCombobox_SelectedIndexChanged);
			// 
			// expMonthComboBox
			// 
			this.expMonthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.expMonthComboBox.Location = new System.Drawing.Point(96, 80);
			this.expMonthComboBox.Name = "expMonthComboBox";
			this.expMonthComboBox.Size = new System.Drawing.Size(96, 21);
			this.expMonthComboBox.TabIndex = 3;
			this.expMonthComboBox.SelectedIndexChanged += new System.EventHandler(this.expMonthComboBox_SelectedIndexChanged);
			// 
			// cardNoTextbox
			// 
			this.cardNoTextbox.Location = new System.Drawing.Point(96, 40);
			this.cardNoTextbox.MaxLength = 16;
			this.cardNoTextbox.Name = "cardNoTextbox";
			this.cardNoTextbox.Size = new System.Drawing.Size(232, 20);
			this.cardNoTextbox.TabIndex = 2;
			this.cardNoTextbox.Text = "";
			this.cardNoTextbox.TextChanged += new System.EventHandler(this.cardNoTextbox_TextChanged);
			// 
			// expiryLabel
			// 
			this.expiryLabel.Location = new System.Drawing.Point(96, 64);
			this.expiryLabel.Name = "expiryLabel";
			this.expiryLabel.Size = new System.Drawing.Size(72, 16);
			this.expiryLabel.TabIndex = 1;
			this.expiryLabel.Text = "Expiry Date";
			this.expiryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cardNoLabel
			// 
			this.cardNoLabel.Location = new System.Drawing.Point(96, 24);
			this.cardNoLabel.Name = "cardNoLabel";
			this.cardNoLabel.Size = new System.Drawing.Size(112, 16);
			this.cardNoLabel.TabIndex = 0;
			this.cardNoLabel.Text = "Credit Card Number";
			this.cardNoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// billingGroupBox
			// 
			this.billingGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																																									this.addressIcon,
																																									this.zipTextBox,
																																									this.zipLabel,
																																									this.billingAddressTextBox,
																																									this.nameTextbox,
																																									this.billingAddressLabel,
																																									this.firstNameLabel});
			this.billingGroupBox.Location = new System.Drawing.Point(8, 272);
			this.billingGroupBox.Name = "billingGroupBox";
			this.billingGroupBox.Size = new System.Drawing.Size(352, 160);
			this.billingGroupBox.TabIndex = 2;
			this.billingGroupBox.TabStop = false;
			this.billingGroupBox.Text = "Billing && Address Info";
			// 
			// addressIcon
			// 
			this.addressIcon.Image = ((System.Drawing.Image)(resources.GetObject("addressIcon.Image")));
			this.addressIcon.Location = new System.Drawing.Point(16, 24);
			this.addressIcon.Name = "addressIcon";
			this.addressIcon.Size = new System.Drawing.Size(64, 56);
			this.addressIcon.TabIndex = 9;
			this.addressIcon.TabStop = false;
			// 
			// zipTextBox
			// 
			this.zipTextBox.Location = new System.Drawing.Point(96, 120);
			this.zipTextBox.MaxLength = 8;
			this.zipTextBox.Name = "zipTextBox";
			this.zipTextBox.Size = new System.Drawing.Size(72, 20);
			this.zipTextBox.TabIndex = 8;
			this.zipTextBox.Text = "";
			this.zipTextBox.TextChanged += new System.EventHandler(this.zipTextBox_TextChanged);
			// 
			// zipLabel
			// 
			this.zipLabel.Location = new System.Drawing.Point(96, 104);
			this.zipLabel.Name = "zipLabel";
			this.zipLabel.Size = new System.Drawing.Size(72, 16);
			this.zipLabel.TabIndex = 7;
			this.zipLabel.Text = "Zip Code";
			this.zipLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// billingAddressTextBox
			// 
			this.billingAddressTextBox.Location = new System.Drawing.Point(96, 80);
			this.billingAddressTextBox.Name = "billingAddressTextBox";
			this.billingAddressTextBox.Size = new System.Drawing.Size(232, 20);
			this.billingAddressTextBox.TabIndex = 6;
			this.billingAddressTextBox.Text = "";
			this.billingAddressTextBox.TextChanged += new System.EventHandler(this.billingAddress1TextBox_TextChanged);
			// 
			// nameTextbox
			// 
			this.nameTextbox.Location = new System.Drawing.Point(96, 40);
			this.nameTextbox.Name = "nameTextbox";
			this.nameTextbox.Size = new System.Drawing.Size(232, 20);
			this.nameTextbox.TabIndex = 5;
			this.nameTextbox.Text = "";
			this.nameTextbox.TextChanged += new System.EventHandler(this.nameTextbox_TextChanged);
			// 
			// billingAddressLabel
			// 
			this.billingAddressLabel.Location = new System.Drawing.Point(96, 64);
			this.billingAddressLabel.Name = "billingAddressLabel";
			this.billingAddressLabel.Size = new System.Drawing.Size(80, 16);
			this.billingAddressLabel.TabIndex = 2;
			this.billingAddressLabel.Text = "Street Address";
			this.billingAddressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// firstNameLabel
			// 
			this.firstNameLabel.Location = new System.Drawing.Point(96, 24);
			this.firstNameLabel.Name = "firstNameLabel";
			this.firstNameLabel.Size = new System.Drawing.Size(80, 16);
			this.firstNameLabel.TabIndex = 0;
			this.firstNameLabel.Text = "Billing Name";
			this.firstNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// purchaseButton
			// 
			this.purchaseButton.Enabled = false;
			this.purchaseButton.Location = new System.Drawing.Point(288, 464);
			this.purchaseButton.Name = "purchaseButton";
			this.purchaseButton.Size = new System.Drawing.Size(72, 23);
			this.purchaseButton.TabIndex = 11;
			this.purchaseButton.Text = "Purchase";
			this.purchaseButton.Click += new System.EventHandler(this.purchaseButton_Click);
			// 
			// rememberSettingsCheckBox
			// 
			this.rememberSettingsCheckBox.Checked = true;
			this.rememberSettingsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rememberSettingsCheckBox.Location = new System.Drawing.Point(24, 440);
			this.rememberSettingsCheckBox.Name = "rememberSettingsCheckBox";
			this.rememberSettingsCheckBox.Size = new System.Drawing.Size(336, 16);
			this.rememberSettingsCheckBox.TabIndex = 9;
			this.rememberSettingsCheckBox.Text = "Remember these settings for next time (Credit card not saved)";
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(208, 464);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 23);
			this.cancelButton.TabIndex = 10;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// balanceTitleLabel
			// 
			this.balanceTitleLabel.Location = new System.Drawing.Point(16, 16);
			this.balanceTitleLabel.Name = "balanceTitleLabel";
			this.balanceTitleLabel.Size = new System.Drawing.Size(192, 16);
			this.balanceTitleLabel.TabIndex = 12;
			this.balanceTitleLabel.Text = "Your current SolveNix Credit balance is";
			// 
			// balanceLabel
			// 
			this.balanceLabel.Location = new System.Drawing.Point(185, 16);
			this.balanceLabel.Name = "balanceLabel";
			this.balanceLabel.Size = new System.Drawing.Size(152, 16);
			this.balanceLabel.TabIndex = 13;
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																																							this.balanceLabel,
																																							this.balanceTitleLabel});
			this.titlePanel.Location = new System.Drawing.Point(0, -8);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(384, 40);
			this.titlePanel.TabIndex = 14;
			// 
			// securityLabel
			// 
			this.securityLabel.Location = new System.Drawing.Point(96, 112);
			this.securityLabel.Name = "securityLabel";
			this.securityLabel.Size = new System.Drawing.Size(248, 16);
			this.securityLabel.TabIndex = 11;
			this.securityLabel.TabStop = true;
			this.securityLabel.Text = "All information is transimtted securely over SSL";
			this.securityLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.securityLabel_LinkClicked);
			// 
			// securePicture
			// 
			this.securePicture.Image = ((System.Drawing.Image)(resources.GetObject("securePicture.Image")));
			this.securePicture.Location = new System.Drawing.Point(32, 88);
			this.securePicture.Name = "securePicture";
			this.securePicture.Size = new System.Drawing.Size(40, 32);
			this.securePicture.TabIndex = 12;
			this.securePicture.TabStop = false;
			// 
			// AddSolveNixCreditForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 496);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.cancelButton,
																																	this.rememberSettingsCheckBox,
																																	this.purchaseButton,
																																	this.billingGroupBox,
																																	this.creditCardGroupBox,
																																	this.topUpGroupBox,
																																	this.titlePanel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "AddSolveNixCreditForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Purchase SolveNix Credit";
			this.topUpGroupBox.ResumeLayout(false);
			this.creditCardGroupBox.ResumeLayout(false);
			this.billingGroupBox.ResumeLayout(false);
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Methods
		private void loadSettings()
		{
			// Amounts must be loaded before saved preferences are applied, because the saved
			// TopUpAmountIndex is set as SelectedIndex on this combo and must fall within its
			// items.
			loadSolveNixCreditAmounts();	
			loadSavedUserPreferences();
			loadExpDateComboboxes();
			//fetch and popuate balance
			System.Threading.Thread DownloadBalanceThread = new System.Threading.Thread( new System.Threading.ThreadStart( downloadBalance ) );
			// The thread keeps the default IsBackground of false, so a balance download still
			// waiting on the service keeps the process running until the call returns.
			DownloadBalanceThread.Name = "Download Balance Thread";
			DownloadBalanceThread.Start();
			

		}
		/// <summary>
		/// Runs on the worker thread started by loadSettings and never touches controls directly.
		/// </summary>
		private void downloadBalance()
		{
				// This uses its own client instead of the shared field used on the form's thread.
				EvbeBexClient xmlRpcClient = new EvbeBexClient();
				UserPreferences preferences = UserPreferences.instance();
				SolveNixCreditBalance balance;
				try
				{
					// The raw reply is wrapped in SolveNixCreditBalance, whose USDBalance the
					// label shows.
					balance = new SolveNixCreditBalance(xmlRpcClient.getSolveNixCreditBalance(preferences.Username, preferences.Password));
				}
				catch (Exception e)
				{
					// A balance that can't be had leaves the label blank; a purchase reports its own
					// errors.
					Console.Out.WriteLine(e);
					return;
				}
				// The label is set on the form's thread, and not at all once the form is gone.
				if (this.IsHandleCreated)
				{
					// The custom format gives at least one integer digit and two decimals with
					// group separators. For example, 1234.5 shows as $1,234.50 and 0 shows as
					// $0.00.
					this.BeginInvoke(new MethodInvoker(delegate() { this.balanceLabel.Text = balance.USDBalance.ToString("$#,###,###,##0.00"); }));
				}
		}
		/// <summary>
		/// Month item i stands for month i+1, and purchaseCredit turns SelectedIndex back into a
		/// month number on that basis. Both selections set below raise SelectedIndexChanged and so
		/// re-check the Purchase button.
		/// </summary>
		private void loadExpDateComboboxes()
		{
			//First do months
			expMonthComboBox.Items.AddRange( new Object[] {"January",
																					"February",
																					"March",
																					"April",
																					"May",
																					"June",
																					"July",
																					"August",
																					"September",
																					"October",
																					"November",
																					"December"});
			//Next do year comboboxes
			//Get current date as base
			DateTime date = DateTime.Now;
			// The year list offers the current year and the next nine.
			for(int i=0; i<10; i++)
			{
				// Years are stored as text, and purchaseCredit copies that text into the expiry.
				// If the current year is Y, the items run from Y to Y+9.
				expYearCombobox.Items.Add(Convert.ToString(date.Year + i)); 
			}
			// The expiry defaults to the current month of the current year.
			this.expMonthComboBox.SelectedIndex = date.Month - 1;
			this.expYearCombobox.SelectedIndex = 0;

		}
		private void loadSavedUserPreferences()
		{
			UserPreferences preferences = UserPreferences.instance();
			// Stored values are re-read before they are applied, so the fields show what was last
			// saved rather than values cached in the shared instance.
			preferences.reload();
			// A saved index outside the loaded amounts, for example when fewer amounts were returned
			// than when it was saved, selects nothing.
			if (preferences.TopUpAmountIndex < this.amountsComboBox.Items.Count)
			{
				// Setting SelectedIndex raises amountsComboBox_SelectedIndexChanged, which
				// re-checks the Purchase button.
				this.amountsComboBox.SelectedIndex = preferences.TopUpAmountIndex;
			}
			// The NOT_SET value from preferences shows as an empty field.
			this.nameTextbox.Text = (preferences.BillingName.Equals(UserPreferences.NOT_SET) ? "" : preferences.BillingName);
			this.billingAddressTextBox.Text = (preferences.BillingAddress.Equals(UserPreferences.NOT_SET) ? "" : preferences.BillingAddress);
			this.zipTextBox.Text = (preferences.BillingZipCode.Equals(UserPreferences.NOT_SET) ? "" : preferences.BillingZipCode);
		}
		/// <summary>
		/// Each returned struct carries a Status. A Status of 0 means Error holds a message, and
		/// any other Status means the struct describes one purchasable amount.
		/// </summary>
		private void loadSolveNixCreditAmounts()
		{
			
			//Get available SolveNix Credit Amounts
			XmlRpcStruct[] amounts = client.getSolveNixCreditPurchases();
			//Construct SolveNixCreditAmount array and populate
			creditAmounts = new SolveNixCreditAmount[amounts.Length];		
			// Combo item i always describes creditAmounts[i], and purchaseCredit and
			// showConfirmationDialog rely on that pairing. On the first entry with Status 0 the
			// loop stops, so later array slots stay null and their amounts are never listed.
			for (int i=0; i<amounts.Length; i++)
			{
				if (Convert.ToInt32(amounts[i]["Status"]) == 0)
				{
					String error = (String)amounts[i]["Error"];
					// This runs during construction, before the form is shown. The items added so
					// far stay listed.
					MessageBox.Show(this, error, "Purchase SolveNix Credit Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				else
				{
					creditAmounts[i] = new SolveNixCreditAmount(amounts[i]);
					// USDAmount is a float. The small nudge keeps a value stored just under a half
					// cent from rounding down when shown to two places. For example, 4.995f is
					// held as 4.99499988 and would show $4.99; with the nudge it shows $5.00.
					double usdAmount = Convert.ToDouble(creditAmounts[i].USDAmount) + 0.0001;
					double usdBonus = Convert.ToDouble(creditAmounts[i].USDBonus);
					// With a zero bonus only the amount is listed. Otherwise the bonus is
					// appended. For example, an amount of 10 with a bonus of 2 lists as "$10.00
					// ($2.00 Bonus Credit)".
					if (usdBonus == 0)
					{
						this.amountsComboBox.Items.Add(usdAmount.ToString("$#,###,###,##0.00"));
					}
					else
					{
						this.amountsComboBox.Items.Add(usdAmount.ToString("$#,###,###,##0.00") + usdBonus.ToString(" ($#,###,###,##0.00 Bonus Credit)"));
					}
				}
			}

		}


		/// <summary>
		/// Stores the amount position and the trimmed billing name, address and zip. Neither the
		/// expiry month nor the year is stored.
		/// </summary>
		private void saveSettings()
		{
			UserPreferences preferences = UserPreferences.instance();
			// loadSavedUserPreferences restores this position only while it is below the number of
			// listed amounts.
			preferences.TopUpAmountIndex = this.amountsComboBox.SelectedIndex;
			preferences.BillingName = this.nameTextbox.Text.Trim();
			preferences.BillingAddress = this.billingAddressTextBox.Text.Trim();
			preferences.BillingZipCode = this.zipTextBox.Text.Trim();
			preferences.save();
		}

		/// <summary>
		/// Reads every field and makes the XML-RPC purchase call on the form's thread. The dialog
		/// does not respond until the service answers.
		/// </summary>
		private void purchaseCredit()
		{
			UserPreferences preferences = UserPreferences.instance();

			//Setup Parameters
			String FullName = this.nameTextbox.Text.Trim();
			// Only the first and last space-separated words are sent. For example, "Jo Van Dam"
			// gives "Jo" and "Dam", and the middle word is dropped. A single word gives an empty
			// last name.
			String[] Name = FullName.Split(' ');
			// Split keeps empty entries, so "Jo  Dam" with two spaces gives "Jo", "" and "Dam",
			// and the last name is still "Dam".
			String FirstName = Name[0];
			String LastName =  (Name.Length >= 2 ? Name[Name.Length-1] : "");
			// Works because Purchase is enabled only with an amount selected, and combo item i
			// pairs with creditAmounts[i].
			int SolveNixCreditPurchaseID = creditAmounts[this.amountsComboBox.SelectedIndex].SolveNixCreditPurchaseId;
			String UserName = preferences.Username;
			String Password = preferences.Password;
			// Sent as typed after trimming. The text box holds at most 16 characters, and its
			// content is not checked beyond being non-blank.
			String CreditCard = this.cardNoTextbox.Text.Trim();
			// The expiry is sent as month/01/year with no zero padding. For example, March gives
			// "3/01/" followed by the chosen year text.
			String CardExpiryDate = Convert.ToString(this.expMonthComboBox.SelectedIndex + 1) + "/01/" + this.expYearCombobox.Text;
			String Address = this.billingAddressTextBox.Text.Trim();
			String Zip = this.zipTextBox.Text.Trim();

			//Make  XMLRPC call
			XmlRpcStruct purchaseResults = client.purchaseSolveNixCredit(UserName, Password, SolveNixCreditPurchaseID, FirstName, LastName, CreditCard, CardExpiryDate, Address, Zip);
			// Only Status 1 counts as success. Any other value shows the service's Error text and
			// leaves the form open.
			if (Convert.ToInt32(purchaseResults["Status"]) == 1)
			{
				//Purchase successful! update balance label and show OK dialog
				float balance = (float) Convert.ToDouble(purchaseResults["USDBalance"]);
				// The reported balance goes from double to float before display. After this call
				// the form is closed.
				this.showResultMessage(balance);
			}
			else
			{
				// The form stays open with its fields intact, so the user can correct them and try
				// again.
				MessageBox.Show(this, (String)purchaseResults["Error"], "SolveNix Credit Purchase Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			

		}

		/// <summary>
		/// The form closes after the success message is dismissed.
		/// </summary>
		private void showResultMessage(float balance)
		{
			String messageBoxCaption = "SolveNix Credit Purchase Complete";
			// The balance uses the same format as the balance label. For example, 25 reads
			// "$25.00".
			String messageBoxText = "Your SolveNix Credit purchase is complete. Your new SolveNix Credit balance is " + balance.ToString("$#,###,###,##0.00") + ".";
			MessageBox.Show(this, messageBoxText, messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);		
			//now close the form
			this.Close();
			
		}

		/// <summary>
		/// Returns the user's choice. Only OK leads purchaseButton_Click on to saving and charging.
		/// </summary>
		private DialogResult showConfirmationDialog()
		{
			String messageBoxCaption = "Confirm SolveNix Credit Purchase";
			// Shows the base amount only. Any bonus from the combo text is not repeated in the
			// message.
			float amount = creditAmounts[this.amountsComboBox.SelectedIndex].USDAmount;
			String cardNumber = this.cardNoTextbox.Text.Trim();
			// Only the last four digits are shown. A number shorter than four characters is shown
			// whole.
			String lastDigits = (cardNumber.Length >= 4 ? cardNumber.Substring(cardNumber.Length - 4, 4) : cardNumber);
			// For example, card number 1234567812345678 is shown as xxxx-xxxx-xxxx-5678.
			String messageBoxText = "You are about to purchase SolveNix Credit. The amount of " + amount.ToString("$#,###,##0.00") + "\r\nwill be charged to xxxx-xxxx-xxxx-" + lastDigits + ". ";
			messageBoxText = messageBoxText + "\r\n\nThis charge will appear on your statement from Example Billing Corp." + "\r\n\nClick 'Ok' to complete the purchase or 'Cancel' to cancel the transaction";
			return MessageBox.Show(this, messageBoxText, messageBoxCaption, MessageBoxButtons.OKCancel , MessageBoxIcon.Question);		
		}
		/// <summary>
		/// Called by every field handler and once by the constructor. Once the expiry combos are
		/// filled, their selections keep the month and year checks true.
		/// </summary>
		private void updatePurchaseButton()
		{
			// Every field only has to be non-blank after trimming. No format checks happen here.
			// The amount combo's Text stays empty until an amount is selected.
			this.purchaseButton.Enabled = ((this.amountsComboBox.Text.Trim().Length > 0 ) &&
																	  (this.cardNoTextbox.Text.Trim().Length > 0) && 
																	  (this.expMonthComboBox.Text.Trim().Length > 0 ) &&
																	  (this.expYearCombobox.Text.Trim().Length > 0 ) &&
																	  (this.nameTextbox.Text.Trim().Length > 0 ) &&
																	  (this.billingAddressTextBox.Text.Trim().Length > 0 ) &&
																	  (this.zipTextBox.Text.Trim().Length > 0 ) );
																	  
		}
		#endregion Private Methods

		#region Event Handler functions
		/// <summary>
		/// Cancelling the confirmation does nothing: no settings are saved and no call is made.
		/// </summary>
		private void purchaseButton_Click(object sender, System.EventArgs e)
		{
			DialogResult confirmationResult = showConfirmationDialog();
			if (confirmationResult.Equals(DialogResult.OK))
			{
				// Billing details are saved before the charge is attempted, so they persist even
				// if the purchase fails. The card number is not part of what saveSettings stores.
				if (this.rememberSettingsCheckBox.Checked)
				{
					saveSettings();
				}
				purchaseCredit();
			}
		}

		/// <summary>
		/// Closes without saving any of the entered details.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Each handler below re-runs the same check, so the Purchase button follows every edit.
		/// </summary>
		private void amountsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void cardNoTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void expMonthComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void expYearCombobox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void nameTextbox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void billingAddress1TextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void billingAddress2TextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}

		private void zipTextBox_TextChanged(object sender, System.EventArgs e)
		{
			updatePurchaseButton();
		}
		#endregion Event Handler functions

		/// <summary>
		/// Hands a fixed search address to MainApplicationUI.openAddress.
		/// </summary>
		private void securityLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MainApplicationUI.openAddress("http://www.google.com/search?hl=en&lr=&oi=definer&q=define:ssl-encrypted+session&defl=en");	
		}
	}
}
