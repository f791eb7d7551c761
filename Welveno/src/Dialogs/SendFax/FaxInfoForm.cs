/*
 * Collects the recipient, destination and cover page entries for the fax wizard, keeping them in
 * the shared FaxData instance rather than in this form. The constructor fills the controls from
 * FaxData, and those assignments raise the change events that decide whether Next is enabled. Back
 * and Next each save the trimmed entries, hide this form, show the neighbouring page modally with
 * this form as owner, and close this form only when that page returns. Cancel closes without
 * saving. The country is kept as a combo box position that follows the SupportedCountries order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Welveno.Datatypes;

namespace Welveno.Dialogs.SendFax
{
	/// <summary>
	/// Wizard step for delivery and cover page details. It fills its controls from the shared
	/// FaxData and writes them back before moving to another page.
	/// </summary>
	public class FaxInfoForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label nameLabel;

		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Label countryLabel;
		private System.Windows.Forms.Label faxNumberLabel;

		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.TextBox emailBox;
		private System.Windows.Forms.ComboBox countryComboBox;
		private System.Windows.Forms.TextBox numberBox;

		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.TextBox subjectBox;

		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;

		private System.Windows.Forms.TextBox commentsBox;

        private System.Windows.Forms.PictureBox deliveryIcon;
        private System.Windows.Forms.PictureBox faxIcon;
		private System.Windows.Forms.GroupBox deliveryGroupBox;
		private System.Windows.Forms.GroupBox coverLetterDetailsGroupBox;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.CheckBox disableCoverPageCheckbox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FaxInfoForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.CenterToParent();

			// load needs the controls that InitializeComponent creates. Its text assignments call
			// updateNextButton through the change handlers, so a form reopened with saved name,
			// number and subject starts with Next enabled.
			load();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FaxInfoForm));
            this.nameLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.deliveryGroupBox = new System.Windows.Forms.GroupBox();
            this.deliveryIcon = new System.Windows.Forms.PictureBox();
            this.numberBox = new System.Windows.Forms.TextBox();
            this.countryComboBox = new System.Windows.Forms.ComboBox();
            this.emailBox = new System.Windows.Forms.TextBox();
            this.nameBox = new System.Windows.Forms.TextBox();
            this.faxNumberLabel = new System.Windows.Forms.Label();
            this.countryLabel = new System.Windows.Forms.Label();
            this.coverLetterDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.faxIcon = new System.Windows.Forms.PictureBox();
            this.commentsBox = new System.Windows.Forms.TextBox();
            this.disableCoverPageCheckbox = new System.Windows.Forms.CheckBox();
            this.subjectBox = new System.Windows.Forms.TextBox();
            this.subjectLabel = new System.Windows.Forms.Label();
            this.nextButton = new System.Windows.Forms.Button();
            this.backButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.deliveryGroupBox.SuspendLayout();
            this.coverLetterDetailsGroupBox.SuspendLayout();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(104, 24);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(104, 16);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Recipient Name";
            this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(104, 72);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(104, 16);
            this.emailLabel.TabIndex = 1;
            this.emailLabel.Text = "Recipient Email";
            this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // deliveryGroupBox
            // 
            this.deliveryGroupBox.Controls.Add(this.deliveryIcon);
            this.deliveryGroupBox.Controls.Add(this.numberBox);
            this.deliveryGroupBox.Controls.Add(this.countryComboBox);
            this.deliveryGroupBox.Controls.Add(this.emailBox);
            this.deliveryGroupBox.Controls.Add(this.nameBox);
            this.deliveryGroupBox.Controls.Add(this.faxNumberLabel);
            this.deliveryGroupBox.Controls.Add(this.countryLabel);
            this.deliveryGroupBox.Controls.Add(this.nameLabel);
            this.deliveryGroupBox.Controls.Add(this.emailLabel);
            this.deliveryGroupBox.Location = new System.Drawing.Point(12, 64);
            this.deliveryGroupBox.Name = "deliveryGroupBox";
            this.deliveryGroupBox.Size = new System.Drawing.Size(416, 224);
            this.deliveryGroupBox.TabIndex = 2;
            this.deliveryGroupBox.TabStop = false;
            this.deliveryGroupBox.Text = "Delivery Details";
            // 
            // deliveryIcon
            // 
            this.deliveryIcon.Image = ((System.Drawing.Image)(resources.GetObject("deliveryIcon.Image")));
            this.deliveryIcon.Location = new System.Drawing.Point(16, 32);
            this.deliveryIcon.Name = "deliveryIcon";
            this.deliveryIcon.Size = new System.Drawing.Size(64, 64);
            this.deliveryIcon.TabIndex = 8;
            this.deliveryIcon.TabStop = false;
            // 
            // numberBox
            // 
            this.numberBox.Location = new System.Drawing.Point(104, 184);
            this.numberBox.Name = "numberBox";
            this.numberBox.Size = new System.Drawing.Size(128, 20);
            this.numberBox.TabIndex = 4;
            this.numberBox.Text = "";
            this.numberBox.TextChanged += new System.EventHandler(this.numberBox_TextChanged);
            // 
            // countryComboBox
            // 
            this.countryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.countryComboBox.Location = new System.Drawing.Point(104, 136);
            this.countryComboBox.Name = "countryComboBox";
            this.countryComboBox.Size = new System.Drawing.Size(176, 21);
            this.countryComboBox.TabIndex = 3;
            this.countryComboBox.SelectedIndexChanged += new System.EventHandler(this.countryComboBox_SelectedIndexChanged);
            // 
            // emailBox
            // 
            this.emailBox.Location = new System.Drawing.Point(104, 88);
            this.emailBox.Name = "emailBox";
            this.emailBox.Size = new System.Drawing.Size(288, 20);
            this.emailBox.TabIndex = 2;
            this.emailBox.Text = "";
            // 
            // nameBox
            // 
            this.nameBox.Location = new System.Drawing.Point(104, 40);
            this.nameBox.Name = "nameBox";
            this.nameBox.Size = new System.Drawing.Size(176, 20);
            this.nameBox.TabIndex = 1;
            this.nameBox.Text = "";
            this.nameBox.TextChanged += new System.EventHandler(this.nameBox_TextChanged);
            // 
            // faxNumberLabel
            // 
            this.faxNumberLabel.Location = new System.Drawing.Point(104, 168);
            this.faxNumberLabel.Name = "faxNumberLabel";
            this.faxNumberLabel.Size = new System.Drawing.Size(104, 16);
            this.faxNumberLabel.TabIndex = 3;
            this.faxNumberLabel.Text = "Fax Number";
            this.faxNumberLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // countryLabel
            // 
            this.countryLabel.Location = new System.Drawing.Point(104, 120);
            this.countryLabel.Name = "countryLabel";
            this.countryLabel.Size = new System.Drawing.Size(104, 16);
            this.countryLabel.TabIndex = 2;
            this.countryLabel.Text = "Destination Country";
            this.countryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // coverLetterDetailsGroupBox
            // 
            this.coverLetterDetailsGroupBox.BackColor = System.Drawing.SystemColors.Control;
            this.coverLetterDetailsGroupBox.Controls.Add(this.faxIcon);
            this.coverLetterDetailsGroupBox.Controls.Add(this.commentsBox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.disableCoverPageCheckbox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.subjectBox);
            this.coverLetterDetailsGroupBox.Controls.Add(this.subjectLabel);
            this.coverLetterDetailsGroupBox.Location = new System.Drawing.Point(12, 296);
            this.coverLetterDetailsGroupBox.Name = "coverLetterDetailsGroupBox";
            this.coverLetterDetailsGroupBox.Size = new System.Drawing.Size(416, 195);
            this.coverLetterDetailsGroupBox.TabIndex = 3;
            this.coverLetterDetailsGroupBox.TabStop = false;
            this.coverLetterDetailsGroupBox.Text = "Fax Details";
            // 
            // faxIcon
            // 
            this.faxIcon.Image = ((System.Drawing.Image)(resources.GetObject("faxIcon.Image")));
            this.faxIcon.Location = new System.Drawing.Point(16, 32);
            this.faxIcon.Name = "faxIcon";
            this.faxIcon.Size = new System.Drawing.Size(64, 64);
            this.faxIcon.TabIndex = 9;
            this.faxIcon.TabStop = false;
            // 
            // commentsBox
            // 
            this.commentsBox.Location = new System.Drawing.Point(104, 96);
            this.commentsBox.Multiline = true;
            this.commentsBox.Name = "commentsBox";
            this.commentsBox.Size = new System.Drawing.Size(288, 80);
            this.commentsBox.TabIndex = 7;
            this.commentsBox.Text = "";
            this.commentsBox.Enter += new System.EventHandler(this.commentsBox_Enter);
            // 
            // disableCoverPageCheckbox
            // 
            this.disableCoverPageCheckbox.Location = new System.Drawing.Point(104, 72);
            this.disableCoverPageCheckbox.Name = "disableCoverPageCheckbox";
            this.disableCoverPageCheckbox.Size = new System.Drawing.Size(152, 16);
            this.disableCoverPageCheckbox.TabIndex = 6;
            this.disableCoverPageCheckbox.Text = "Disable cover page";
            this.disableCoverPageCheckbox.CheckedChanged += new System.EventHandler(this.includeCoverLetterCheckBox_CheckedChanged);
            // 
            // subjectBox
            // 
            this.subjectBox.Location = new System.Drawing.Point(104, 40);
            this.subjectBox.Name = "subjectBox";
            this.subjectBox.Size = new System.Drawing.Size(288, 20);
            this.subjectBox.TabIndex = 5;
            this.subjectBox.Text = "";
            this.subjectBox.TextChanged += new System.EventHandler(this.subjectBox_TextChanged);
            // 
            // subjectLabel
            // 
            this.subjectLabel.Location = new System.Drawing.Point(104, 24);
            this.subjectLabel.Name = "subjectLabel";
            this.subjectLabel.Size = new System.Drawing.Size(88, 16);
            this.subjectLabel.TabIndex = 0;
            this.subjectLabel.Text = "Subject";
            // 
            // nextButton
            // 
            this.nextButton.Enabled = false;
            this.nextButton.Location = new System.Drawing.Point(352, 504);
            this.nextButton.Name = "nextButton";
            this.nextButton.TabIndex = 10;
            this.nextButton.Text = "Next >>";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(272, 504);
            this.backButton.Name = "backButton";
            this.backButton.TabIndex = 9;
            this.backButton.Text = "<< Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(16, 504);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-16, -8);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(504, 56);
            this.titlePanel.TabIndex = 7;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(23, 18);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(440, 32);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Use this page to enter the fax delivery information and additional fax information" +
                ". You can add a cover letter and provide cover letter details such as a subject " +
                "and comments.";
            // 
            // FaxInfoForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(442, 536);
            this.Controls.Add(this.titlePanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.coverLetterDetailsGroupBox);
            this.Controls.Add(this.deliveryGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FaxInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Fax Details";
            this.deliveryGroupBox.ResumeLayout(false);
            this.coverLetterDetailsGroupBox.ResumeLayout(false);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		private void load() {
			FaxData faxData = FaxData.instance();

			// Waits on the UI thread until the country download ends.
			SupportedCountry[] supportedCountriesList = faxData.SupportedCountries;
			foreach (SupportedCountry supportedCountry in supportedCountriesList) {
				// Each item is the country name followed by its dialling code, so a country code
				// of 44 gives an item ending in "(+44)".
				countryComboBox.Items.Add(supportedCountry.Country + " (+" + supportedCountry.CountryCode + ")");
			}
			// Items follow SupportedCountries order, so the stored index must be below the item
			// count. For example, 5 with three countries throws ArgumentOutOfRangeException.
			this.countryComboBox.SelectedIndex = faxData.CountryIndex;
			
			this.nameBox.Text = faxData.RecipientName;
			this.subjectBox.Text = faxData.Subject;
			this.emailBox.Text = faxData.RecipientEmail;
			this.numberBox.Text = faxData.FaxNumber;

			this.disableCoverPageCheckbox.Checked = faxData.DisableCoverLetter;
			// Set directly because CheckedChanged fires only when the value changes, and it does
			// not change when the stored flag is false.
			this.commentsBox.Enabled = !disableCoverPageCheckbox.Checked;
			// With FaxData's default this is the single placeholder line, which commentsBox_Enter
			// removes the first time the box gets focus.
			this.commentsBox.Lines = faxData.CoverLetterComments;
		}

		private void includeCoverLetterCheckBox_CheckedChanged(object sender, System.EventArgs e){
			this.commentsBox.Enabled = !disableCoverPageCheckbox.Checked;
		}

		private void commentsBox_Enter(object sender, System.EventArgs e) {
			// The length check keeps Lines[0] in range when the box is empty; edited text is left
			// alone.
			if (commentsBox.Lines.Length == 1 && commentsBox.Lines[0].Equals(FaxData.DEFAULT_COVER_LETTER_COMMENTS)) {
				// After clearing, the placeholder does not come back, so leaving the box empty
				// saves an empty array.
				commentsBox.Clear();
			}
		}
		private void cancelButton_Click(object sender, System.EventArgs e){
			//user wants to cancel so close the form
			this.Close();
		}

		private void backButton_Click(object sender, System.EventArgs e){
			//user wants to go back to the previous screen
			saveFaxData();
			// The form is only hidden here so that it can own the modal page; Close runs after
			// that page's ShowDialog returns.
			this.Hide();
			// A fresh page is built on every move, after saveFaxData has written this page's
			// entries to the shared instance.
			SelectFilesToFaxPage selectFileScreen = new SelectFilesToFaxPage();
			selectFileScreen.ShowDialog(this);
			selectFileScreen.Dispose();
			this.Close();
		}

		private void nameBox_TextChanged(object sender, System.EventArgs e){
			updateNextButton();
		}
		
		/// <summary>
		/// Every text and country handler calls this, so the button state always reflects the
		/// current trimmed text; for example, a subject of three spaces keeps Next disabled.
		/// </summary>
		private void updateNextButton() {
			// E-mail and country are not required, and whitespace-only entries count as empty.
			nextButton.Enabled = nameBox.Text.Trim().Length > 0 
				&& numberBox.Text.Trim().Length > 0
				&& subjectBox.Text.Trim().Length > 0;
		}

		private void countryComboBox_SelectedIndexChanged(object sender, System.EventArgs e){
			updateNextButton();
		}

		private void subjectBox_TextChanged(object sender, System.EventArgs e){
			updateNextButton();
		}

		private void numberBox_TextChanged(object sender, System.EventArgs e) {
			updateNextButton();
		}

		private void nextButton_Click(object sender, System.EventArgs e) {
			//user wants to continue so go to the next screen
			saveFaxData();
			this.Hide();
			// Like Back, the next page is shown modally and disposed here once it closes.
			FaxUploadAndSendForm sendFaxScreen = new FaxUploadAndSendForm();
			sendFaxScreen.ShowDialog(this);
			sendFaxScreen.Dispose();
			this.Close();
		}

		private void saveFaxData() {
			FaxData faxData = FaxData.instance();
			
			// Values are stored trimmed, matching the trimmed check in updateNextButton, so " Bob
			// " is saved as "Bob" and shown that way when the page is reopened.
			faxData.RecipientName = nameBox.Text.Trim();
			faxData.RecipientEmail = emailBox.Text.Trim();
			faxData.CountryIndex = countryComboBox.SelectedIndex;
			faxData.FaxNumber = numberBox.Text.Trim();

			faxData.Subject = subjectBox.Text.Trim();
			faxData.DisableCoverLetter = disableCoverPageCheckbox.Checked;
			// If the box was never entered, the placeholder line is stored as comments. An empty
			// box gives an empty array.
			faxData.CoverLetterComments = commentsBox.Lines;
		}
	}
}
