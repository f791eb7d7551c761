namespace Welveno.Dialogs.SendFax
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Welveno.Datatypes;
	using Welveno.Dialogs;
	using Welveno.Preferences;
	using Welveno.XMLRPC;

	/// <summary> 
	/// This class models a view of our application, with the singular task of
	/// providing feedback to the user on the progress of delivering to fax to
	/// our servers.
	/// </summary>
	public class SendFaxForm : System.Windows.Forms.Form
	{
		private event FaxDeliveredEventHandler faxDeliveredEvent; 
		
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Button sendButton;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox uploadImage;
		private FileUploader fileUploader;		
		private FileConvertor fileConvertor;
		private System.Windows.Forms.CheckBox previewCheckBox;
		private System.Windows.Forms.TextBox summaryBox;
		
		/// <summary>
		/// Creates a new SendFaxForm object.
		/// </summary> 
		public SendFaxForm()
		{
			InitializeComponent();

			// The uploader and convertor share one position because only the control for the
			// current stage is added to the form.
			this.fileUploader = new FileUploader();
			this.fileUploader.FileUploadComplete += new FileUploaderEventHandler(this.fileUploader_FileUploadComplete);
			this.fileUploader.Location = new System.Drawing.Point(45, 128); 

			fileConvertor = new FileConvertor();
			fileConvertor.FileConvertionComplete += new FileConvertorEventHandler(fileConvertor_FileConvertionComplete);
			fileConvertor.Location = new System.Drawing.Point(45, 128);

			this.faxDeliveredEvent += new FaxDeliveredEventHandler(SendFaxForm_faxDeliveredEvent);

		}





		/// <summary>
		/// This method handles the processing logic after a file upload has completed.
		/// </summary>
		/// <param name="source">not used</param>
		/// <param name="success">did the upload succeed?</param>
		/// <param name="message">an error message relating to the file upload</param> 
		private void fileUploader_FileUploadComplete(object source, bool success, string message)
		{
			// Removed before branching, so the progress control is gone whichever way the upload
			// ended.
			this.Controls.Remove(this.fileUploader);

			if (success)
			{
				FaxData instance = FaxData.instance();
				instance.CurrentProgress = FaxProgressEnum.READY_TO_CONVERT;
				

				this.Controls.Add(this.fileConvertor);
				this.fileConvertor.BringToFront();
				this.ResumeLayout(false);

				// Remote names come from the uploader, which has just finished.
				fileConvertor.convertFiles(this.fileUploader.getRemoteFileNames());

			}
			else
			{
				FaxData instance = FaxData.instance();
				// A failed upload goes back to the first stage, so the next click uploads again.
				instance.CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;

				MessageBox.Show(this, message, "File Upload Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.enableButtons();
			}
		}

		/// <summary>
		/// This method handles processing logic for when a file convertion operation completes.
		/// </summary>
		/// <param name="source">not used</param>
		/// <param name="success">did the operation succeed?</param>
		/// <param name="message">message containing reason for convertion failure (if any)</param>
		private void fileConvertor_FileConvertionComplete(object source, bool success, string message)
		{
			this.Controls.Remove(this.fileConvertor);
			
			if (success)
			{
				FaxData instance = FaxData.instance();
				instance.CurrentProgress = FaxProgressEnum.READY_TO_SEND;

				// The button text doubles as the mode. "Preview Fax" means the preview box is
				// ticked and the preview has not been shown yet. After the preview the text
				// becomes "Send Fax", so the next click, now at READY_TO_SEND, delivers.
				if (this.sendButton.Text.Equals("Preview Fax"))
				{
					this.openPreview(instance.PreparedFaxInfo.HTTPPreparedFile);
					this.enableButtons();
					// Turned off after enableButtons, so the button keeps its "Send Fax" mode.
					this.previewCheckBox.Enabled = false;
					this.sendButton.Text = "Send Fax";
				}
				else
				{
					this.deliverFax();
				}
			}
			else
			{
				FaxData instance = FaxData.instance();
				// A failed conversion keeps the uploaded files, so the next click only converts
				// again.
				instance.CurrentProgress = FaxProgressEnum.READY_TO_CONVERT;

				MessageBox.Show(this, message, "File Conversion Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
				this.enableButtons();
			}
		}


		/// <summary>
		/// Initiates the process of sending a complete fax to a remote server.
		/// </summary>
		private void uploadfiles()
		{
			

			// Dispatches on the stored stage so a retry resumes where the last attempt stopped:
			// upload, then convert, then preview or delivery.
			if (FaxData.instance().CurrentProgress == FaxProgressEnum.READY_TO_UPLOAD)
			{
				this.Controls.Add(this.fileUploader);
				this.fileUploader.BringToFront();
				this.ResumeLayout(false);
				

				fileUploader.uploadFiles();
			}
			else if (FaxData.instance().CurrentProgress == FaxProgressEnum.READY_TO_CONVERT)
			{
				fileConvertor.convertFiles(fileUploader.getRemoteFileNames());
				return;
			}
			else
			{
				if (this.sendButton.Text.Equals("Preview Fax"))
				{
					this.openPreview(FaxData.instance().PreparedFaxInfo.HTTPPreparedFile);
					this.enableButtons();
					this.previewCheckBox.Enabled = false;
					this.sendButton.Text = "Send Fax";
				}
				else
				{
					this.deliverFax();
				}

			}			
		}
		/// <summary>
		/// Disables the back and send buttons
		/// </summary>
		private void disableButtons()
		{
			this.sendButton.Enabled = false;
			this.backButton.Enabled = false;
			this.previewCheckBox.Enabled = false;

		}
		/// <summary>
		/// Enables the back and send buttons
		/// </summary>
		private void enableButtons()
		{
			this.sendButton.Enabled = true;
			this.backButton.Enabled = true;
			this.previewCheckBox.Enabled = true;

		}

		/// <summary>
		/// Opens the prepared fax preview in the default browser when it is a web address.
		/// </summary>
		/// <param name="location">the web address of the prepared fax</param>
		private void openPreview(string location)
		{
			Uri uri;
			// Only absolute http or https addresses are opened. A null, relative or other-scheme
			// location is ignored without a message.
			if (Uri.TryCreate(location, UriKind.Absolute, out uri) &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				System.Diagnostics.Process.Start(uri.AbsoluteUri);
			}
		}

		/// <summary>
		/// Sends the call through XMLRPC to deliver the fax to it's destination. An error during
		/// the delivery is shown, and the buttons come back so the next click tries again.
		/// </summary>
		private void deliverFax()
		{
			EvbeBexClient client = new Welveno.XMLRPC.EvbeBexClient();
			FaxData instance = FaxData.instance();

			CookComputing.XmlRpc.XmlRpcStruct request = new CookComputing.XmlRpc.XmlRpcStruct();
			request.Add("Username", UserPreferences.instance().Username);
			request.Add("Password", UserPreferences.instance().Password);
			request.Add("PreviewFile", instance.PreparedFaxInfo.PreparedFile);
			request.Add("CountryId", instance.SupportedCountries[instance.CountryIndex].CountryId);
			request.Add("FaxNumber", instance.FaxNumber);
			request.Add("ReceiverName", instance.RecipientName);

			request.Add("Subject", instance.Subject);
			// The alternate address is sent only when the preference asks for it.
			request.Add("SenderEmail", UserPreferences.instance().UseAltEmailAdddress ? 
				UserPreferences.instance().AltEmailAddress : UserPreferences.instance().EmailAddress);
			request.Add("ReceiverEmail", instance.RecipientEmail); 
			// Comment lines are joined with single spaces, so {"Hi", "there"} is sent as "Hi
			// there".
			request.Add("CoverPageComments", String.Join(" ", instance.CoverLetterComments));
			request.Add("DisableAutoCoverPage", instance.DisableCoverLetter);
			

			// Only a Status of 0 is treated as failure; any other value counts as delivered. The
			// stage stays READY_TO_SEND, so the next click delivers again.
			try
			{
				CookComputing.XmlRpc.XmlRpcStruct result = client.sendFaxUsingSolveNixCredit(request);
				if (Convert.ToInt32(result["Status"]) == 0)
				{
					throw new Exception("An error occurred while attempting to send fax - " + result["Error"]);
				}
			}
			catch (Exception exception)
			{
				MessageBox.Show(this, exception.Message, "Fax Delivery Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.enableButtons();
				return;
			}

			// Raised synchronously, so the summary is in place before deliverFax returns.
			if (this.faxDeliveredEvent != null)
			{
				this.faxDeliveredEvent(this, true);
			}
		}
		/// <summary>
		/// An event handling method triggered when the fax has been successfully delivered
		/// to it's destination. Inserts a message to the user indicating success.
		/// </summary>
		/// <param name="success">was the fax submitted to the fax station successfully</param>
		private void SendFaxForm_faxDeliveredEvent(object source, bool success)
		{
			if (success)
			{
				FaxData instance = FaxData.instance();

				// The country code gets a leading plus, so code 44 and number 2071234567 read "+44
				// 2071234567".
				this.summaryBox.Lines = new string[] {
														 "Congratulations - your fax has been queued for delivery",
														 " ",
														 "Fax Details:",
														 " ",
														 ("    Recipient Name - " + instance.RecipientName),
														 ("    Recipient Email - " + instance.RecipientEmail),
														 ("    Subject - " + instance.Subject),
														 "    Fax Number - +" + 
														 instance.SupportedCountries[instance.CountryIndex].CountryCode + " " + 
														 instance.FaxNumber, 
														 " "
													 };

				this.Controls.Add(this.summaryBox);
				this.ResumeLayout();

				// Preview, Cancel and Back are turned off so only Finish remains.
				this.previewCheckBox.Visible = false;
				this.cancelButton.Enabled = false;
				this.backButton.Enabled = false;

				// Switches sendButton_Click into its reset-and-close branch.
				this.sendButton.Text = "Finish";
				this.sendButton.Enabled = true;
				
			}
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SendFaxForm));
			this.titlePanel = new System.Windows.Forms.Panel();
			this.uploadImage = new System.Windows.Forms.PictureBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.backButton = new System.Windows.Forms.Button();
			this.sendButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.previewCheckBox = new System.Windows.Forms.CheckBox();
			this.summaryBox = new System.Windows.Forms.TextBox();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.Add(this.uploadImage);
			this.titlePanel.Controls.Add(this.titleLabel);
			this.titlePanel.Location = new System.Drawing.Point(-24, -24);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(520, 88);
			this.titlePanel.TabIndex = 0;
			// 
			// uploadImage
			// 
			this.uploadImage.Image = ((System.Drawing.Image)(resources.GetObject("uploadImage.Image")));
			this.uploadImage.Location = new System.Drawing.Point(392, 24);
			this.uploadImage.Name = "uploadImage";
			this.uploadImage.Size = new System.Drawing.Size(64, 56);
			this.uploadImage.TabIndex = 6;
			this.uploadImage.TabStop = false;
			// 
			// titleLabel
			// 
			this.titleLabel.Location = new System.Drawing.Point(32, 32);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(368, 48);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = @"All the information required to send a fax has been gathered. Click the 'Send Fax' button to send your fax. You can go back and change information by clicking the back button.";
			// 
			// backButton
			// 
			this.backButton.Location = new System.Drawing.Point(264, 248);
			this.backButton.Name = "backButton";
			this.backButton.TabIndex = 3;
			this.backButton.Text = "<< Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// sendButton
			// 
			this.sendButton.Location = new System.Drawing.Point(344, 248);
			this.sendButton.Name = "sendButton";
			this.sendButton.TabIndex = 4;
			this.sendButton.Text = "Send Fax";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(8, 248);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// previewCheckBox
			// 
			this.previewCheckBox.Location = new System.Drawing.Point(24, 80);
			this.previewCheckBox.Name = "previewCheckBox";
			this.previewCheckBox.Size = new System.Drawing.Size(224, 24);
			this.previewCheckBox.TabIndex = 7;
			this.previewCheckBox.Text = "I want to preview my fax before I send it";
			this.previewCheckBox.CheckedChanged += new System.EventHandler(this.previewCheckBox_CheckedChanged);
			// 
			// summaryBox
			// 
			this.summaryBox.BackColor = System.Drawing.SystemColors.Control;
			this.summaryBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.summaryBox.Location = new System.Drawing.Point(65, 104);
			this.summaryBox.Multiline = true;
			this.summaryBox.Name = "summaryBox";
			this.summaryBox.ReadOnly = true;
			this.summaryBox.Size = new System.Drawing.Size(304, 128);
			this.summaryBox.TabIndex = 8;
			this.summaryBox.Text = "";
			this.summaryBox.WordWrap = false;
			// 
			// SendFaxForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(434, 280);
			this.Controls.Add(this.summaryBox);
			this.Controls.Add(this.previewCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.sendButton);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.titlePanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SendFaxForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Uploading and Sending Fax";
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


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

		/// <summary>
		/// Event handler for when the 'cancel' button is clicked
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="e">not used</param>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();		
		}

		/// <summary>
		/// Event handler for when the 'back' button is clicked.
		/// This method returns the user back to the FaxInfoForm.
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="e">not used</param>
		private void backButton_Click(object sender, System.EventArgs e)
		{
			FaxInfoForm infoForm = new FaxInfoForm();
			this.Hide();
			// ShowDialog blocks until the info form closes; this form then closes rather than
			// reappearing.
			infoForm.ShowDialog(this);			
			this.Close();
		}

		/// <summary>
		/// Event handler for when the 'send' button is clicked.
		/// This method begins the fax sending process
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="e">not used</param>
		private void sendButton_Click(object sender, System.EventArgs e)
		{
			// Shared fax data is reset only here, after a delivered fax; Cancel closes without
			// resetting it.
			if (this.sendButton.Text.Trim().Equals("Finish"))
			{
				FaxData.instance().reset();
				this.Close();
			}
			else
			{
				// Every failure path re-enables them through enableButtons.
				this.disableButtons();
				this.uploadfiles();
			}
		}

		/// <summary>
		/// Event handler for when the preview CheckBox changes state, this method
		/// changes the text of the 'send' button depending on the CheckBox state.
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="e">not used</param>
		private void previewCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.previewCheckBox.Checked)
				this.sendButton.Text = "Preview Fax";
			else
				this.sendButton.Text = "Send Fax";
		}
	}


	/// <summary>
	/// The different stages of the fax sending process.
	/// 1) Uploading Files
	/// 2) Converting Files
	/// 3) Fax is ready to be sent
	/// </summary>
	public enum FaxProgressEnum
	{
		/// <summary>
		/// Values follow the order of the stages.
		/// </summary>
		READY_TO_UPLOAD	= 0,
		READY_TO_CONVERT = 1,
		READY_TO_SEND	= 2
	};

	public delegate void FaxDeliveredEventHandler(object source, bool success);
}
