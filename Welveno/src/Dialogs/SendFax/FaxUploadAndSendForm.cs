/*
 * Last step of a fax-sending wizard: it shows the gathered recipient details, then a worker thread
 * uploads the chosen files, has the service convert them, prices the result, and either opens a
 * preview or delivers the fax against the user's credit balance. State is shared through the
 * FaxData and UserPreferences singletons. The remote names from uploadFiles feed prepareFax, whose
 * stored PreparedFaxInfo is then used by getCalculatedCost and deliverFax. The send button's text,
 * together with whether the preview checkbox is enabled, selects which step a click runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Welveno.XMLRPC;
using Welveno.Preferences;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Datatypes;

namespace Welveno.Dialogs.SendFax
{
	public class FaxUploadAndSendForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.CheckBox previewFaxCheckbox;
		private System.Windows.Forms.TextBox statusSummaryBox;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label statusTitleLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox uploadImage;
		private System.Windows.Forms.PictureBox sendImage;

		private System.ComponentModel.Container components = null;

		public FaxUploadAndSendForm()
		{
			InitializeComponent();

			// Runs in the constructor, so FaxData must already hold the recipient, number and
			// country choice before the form is created.
			showFaxSummary();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FaxUploadAndSendForm));
            this.titlePanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.previewFaxCheckbox = new System.Windows.Forms.CheckBox();
            this.statusSummaryBox = new System.Windows.Forms.TextBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.backButton = new System.Windows.Forms.Button();
            this.sendButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.uploadImage = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.statusTitleLabel = new System.Windows.Forms.Label();
            this.sendImage = new System.Windows.Forms.PictureBox();
            this.titlePanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-24, -24);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(520, 72);
            this.titlePanel.TabIndex = 0;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(32, 32);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(392, 32);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "All the information required to send a fax has been gathered. Click the \'Send Fax" +
                "\' button to send your fax. Alter information by clicking the back button.";
            // 
            // previewFaxCheckbox
            // 
            this.previewFaxCheckbox.Location = new System.Drawing.Point(16, 64);
            this.previewFaxCheckbox.Name = "previewFaxCheckbox";
            this.previewFaxCheckbox.Size = new System.Drawing.Size(232, 24);
            this.previewFaxCheckbox.TabIndex = 1;
            this.previewFaxCheckbox.Text = "I want to preview the fax before it is sent";
            this.previewFaxCheckbox.CheckedChanged += new System.EventHandler(this.previewFaxCheckbox_CheckedChanged);
            // 
            // statusSummaryBox
            // 
            this.statusSummaryBox.BackColor = System.Drawing.SystemColors.Control;
            this.statusSummaryBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.statusSummaryBox.Location = new System.Drawing.Point(106, 50);
            this.statusSummaryBox.Multiline = true;
            this.statusSummaryBox.Name = "statusSummaryBox";
            this.statusSummaryBox.ReadOnly = true;
            this.statusSummaryBox.Size = new System.Drawing.Size(264, 80);
            this.statusSummaryBox.TabIndex = 2;
            this.statusSummaryBox.Text = "";
            // 
            // statusLabel
            // 
            this.statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.statusLabel.Location = new System.Drawing.Point(152, 24);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(216, 16);
            this.statusLabel.TabIndex = 3;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(240, 264);
            this.backButton.Name = "backButton";
            this.backButton.TabIndex = 3;
            this.backButton.Text = "<< Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(320, 264);
            this.sendButton.Name = "sendButton";
            this.sendButton.TabIndex = 4;
            this.sendButton.Text = "Send Fax";
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(8, 264);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.uploadImage);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.statusTitleLabel);
            this.groupBox1.Controls.Add(this.statusSummaryBox);
            this.groupBox1.Controls.Add(this.statusLabel);
            this.groupBox1.Controls.Add(this.sendImage);
            this.groupBox1.Location = new System.Drawing.Point(16, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(376, 152);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Fax Progress";
            // 
            // uploadImage
            // 
            this.uploadImage.Image = ((System.Drawing.Image)(resources.GetObject("uploadImage.Image")));
            this.uploadImage.Location = new System.Drawing.Point(16, 24);
            this.uploadImage.Name = "uploadImage";
            this.uploadImage.Size = new System.Drawing.Size(64, 64);
            this.uploadImage.TabIndex = 6;
            this.uploadImage.TabStop = false;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Location = new System.Drawing.Point(104, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(248, 1);
            this.label1.TabIndex = 5;
            // 
            // statusTitleLabel
            // 
            this.statusTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.statusTitleLabel.Location = new System.Drawing.Point(104, 24);
            this.statusTitleLabel.Name = "statusTitleLabel";
            this.statusTitleLabel.Size = new System.Drawing.Size(48, 16);
            this.statusTitleLabel.TabIndex = 4;
            this.statusTitleLabel.Text = "Status";
            this.statusTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sendImage
            // 
            this.sendImage.Image = ((System.Drawing.Image)(resources.GetObject("sendImage.Image")));
            this.sendImage.Location = new System.Drawing.Point(16, 24);
            this.sendImage.Name = "sendImage";
            this.sendImage.Size = new System.Drawing.Size(64, 64);
            this.sendImage.TabIndex = 7;
            this.sendImage.TabStop = false;
            // 
            // FaxUploadAndSendForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(402, 293);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.previewFaxCheckbox);
            this.Controls.Add(this.titlePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FaxUploadAndSendForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Uploading and Sending Fax";
            this.titlePanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void showFaxSummary()
		{
			FaxData faxData = FaxData.instance();

			String recipientName = "Recipient Name : " + faxData.RecipientName;
			String recipientEmail = "Recipient Email : " + faxData.RecipientEmail;
			String subject = "Subject : " + faxData.Subject;
			// CountryIndex must be a valid index into SupportedCountries, or this lookup throws.
			String country = "Country : " + faxData.SupportedCountries[ faxData.CountryIndex ].Country;
			String faxNumber = "Fax No. : " + faxData.FaxNumber;

			statusLabel.Text = "Ready";
			statusSummaryBox.Clear();
			// The summary stays until showCost replaces it with the page count and price.
			statusSummaryBox.Lines = new String[] {recipientName, recipientEmail, subject, country, faxNumber};
		}

		/// <summary>
		/// Runs on a worker thread started by the send button, which hands each change to the
		/// controls to the form's thread. Order matters: prepareFax needs the remote names that
		/// uploadFiles returns, and showCost needs the PreparedFaxInfo that prepareFax stores.
		/// </summary>
		private void uploadAndSendFax()
		{
			// Control changes are handed to the form's thread because this method runs on a worker
			// thread.
			MainApplicationUI.onControlThread(this, delegate()
			{
				sendButton.Enabled = false;
				previewFaxCheckbox.Enabled = false;
				// Cancel and Back wait until this thread has done with the form.
				cancelButton.Enabled = false;
				backButton.Enabled = false;
				uploadImage.Visible = true;
				sendImage.Visible = false;
			});
			
			// Blocks this worker until every file is sent or the uploader reports an error.
			String[] remoteFiles = uploadFiles(FaxData.instance().FileList);
			
			// A failed upload or conversion has shown its error: nothing is priced or sent, and the
			// controls come back so the user can try again.
			if(remoteFiles == null || !prepareFax(remoteFiles))
			{
				MainApplicationUI.onControlThread(this, new MethodInvoker(enableSending));
				return;
			}
			// Stores CalculatedCost, which deliverFax later compares with the balance.
			showCost();
			
			// After a preview, the button reads "Send" while the checkbox stays disabled, so the
			// next click takes the delivery-only branch in sendButton_Click.
			if(previewFaxCheckbox.Checked)
			{
				MainApplicationUI.openAddress(FaxData.instance().PreparedFaxInfo.HTTPPreparedFile);
				MainApplicationUI.onControlThread(this, delegate()
				{
					sendButton.Text="Send";
					sendButton.Enabled = true;
					cancelButton.Enabled = true;
					backButton.Enabled = true;
				});
			}
			else
			{
				deliverFax();
			}
		}

		/// <summary>
		/// Brings the summary and the controls back after a failed step, so the user can try
		/// again, go back or cancel.
		/// </summary>
		private void enableSending()
		{
			// Puts the recipient summary back in place of any cost lines.
			showFaxSummary();
			previewFaxCheckbox.Enabled = true;
			sendButton.Enabled = true;
			cancelButton.Enabled = true;
			backButton.Enabled = true;
		}

		/// <summary>
		/// Runs the send thread's work; a call to the service that throws, as when it can't be
		/// reached, is shown and the controls come back, instead of the exception ending the
		/// program.
		/// </summary>
		private void runOnSendThread(MethodInvoker work)
		{
			try
			{
				// Any exception thrown anywhere in the chain, including inside the helper methods,
				// ends up in the catch block below.
				work();
			}
			catch (Exception e)
			{
				MainApplicationUI.onControlThread(this, delegate()
				{
					MessageBox.Show(this, e.Message, "Error Sending Fax", MessageBoxButtons.OK, MessageBoxIcon.Error);
					enableSending();
				});
			}
		}

		private void deliverFax()
		{
			// Stays false unless the service returns a non-zero Status.
			bool success = false;
			
			MainApplicationUI.onControlThread(this, delegate()
			{
				statusLabel.Text = "Delivering Fax...";
				sendButton.Enabled = false;
				cancelButton.Enabled = false;
				backButton.Enabled = false;
				uploadImage.Visible = false;
				sendImage.Visible = true;
			});

			EvbeBexClient faxClient = new EvbeBexClient();
			UserPreferences userPrefs = UserPreferences.instance();
			FaxData faxData = FaxData.instance();
			
			// Read before anything is charged. Both amounts are formatted with "$#,###,##0.00", so
			// 1234.5 shows as "$1,234.50" and 0.5 as "$0.50".
			float balance = new SolveNixCreditBalance(faxClient.getSolveNixCreditBalance(userPrefs.Username,
				userPrefs.Password)).USDBalance;
			float faxCost = faxData.CalculatedCost.USDPrice;
			
			if(balance < faxCost)
			{
				MainApplicationUI.onControlThread(this, delegate()
				{
					DialogResult result =  MessageBox.Show(this, "You have insufficient SolveNix Credit to send this fax\r\nYour SolveNix Credit balance is "+
						balance.ToString("$#,###,##0.00")+". The cost of this fax is "+faxCost.ToString("$#,###,##0.00")+
						"\r\n\r\nWould you like to purchase more credit now?","Insufficient SolveNix Credit",MessageBoxButtons.YesNo,MessageBoxIcon.Exclamation);
					
					// Only a Yes answer opens the credit purchase form, which is disposed once it
					// closes.
					if(result.Equals(DialogResult.Yes))
					{
						AddSolveNixCreditForm creditForm = new AddSolveNixCreditForm();
						creditForm.ShowDialog();
						creditForm.Dispose();
					}
				});
			}
			
			// The balance is read a second time even when the first check passed, and only this
			// second value decides whether the fax is sent.
			balance = new SolveNixCreditBalance(faxClient.getSolveNixCreditBalance(userPrefs.Username,
				userPrefs.Password)).USDBalance;
			if(balance < faxCost)
			{
				String msg = "You have insufficient credit to send this fax. Please add credit\r\nto your SolveNix Credit account";
				MainApplicationUI.onControlThread(this, delegate() { MessageBox.Show(this, msg, "Insufficient Credit", MessageBoxButtons.OK, MessageBoxIcon.Error); });
				success = false;
			}
			else
			{
				CookComputing.XmlRpc.XmlRpcStruct parameters = new CookComputing.XmlRpc.XmlRpcStruct();
				parameters.Add("Username", userPrefs.Username);
				parameters.Add("Password", userPrefs.Password);
				parameters.Add("PreviewFile", faxData.PreparedFaxInfo.PreparedFile);
				parameters.Add("CountryId", faxData.SupportedCountries[faxData.CountryIndex].CountryId);
				parameters.Add("FaxNumber", faxData.FaxNumber);
				parameters.Add("ReceiverName", faxData.RecipientName);
				parameters.Add("Subject", faxData.Subject);
				// Sends the alternate address instead of the main one when UseAltEmailAdddress is
				// set.
				parameters.Add("SenderEmail", userPrefs.UseAltEmailAdddress ? userPrefs.AltEmailAddress : userPrefs.EmailAddress);
				parameters.Add("ReceiverEmail", faxData.RecipientEmail);
				// The comment lines are joined with single spaces, so {"Hi", "there"} becomes "Hi
				// there" and the line breaks are lost.
				parameters.Add("CoverPageComments", String.Join(" ", faxData.CoverLetterComments));
                parameters.Add("DisableAutoCoverPage", faxData.DisableCoverLetter);

				CookComputing.XmlRpc.XmlRpcStruct res = faxClient.sendFaxUsingSolveNixCredit(parameters);
				
				// Here Status 0 means failure, with the message in "Error"; any other value counts
				// as sent. prepareFax, by contrast, accepts only exactly 1.
				if(Convert.ToInt32(res["Status"]) == 0)
				{
					String title = "Error Sending Fax";
					
					MainApplicationUI.onControlThread(this, delegate() { MessageBox.Show(this, (String)res["Error"], title, MessageBoxButtons.OK, MessageBoxIcon.Error); });
					success = false;
				}
				else
				{
					MainApplicationUI.onControlThread(this, delegate()
					{
						// Only the button is re-enabled, as "Close", so a delivered fax can't be
						// sent again from this form.
						sendButton.Text = "Close";
						sendButton.Enabled = true;
					});
					success = true;
				}
			}
			
			// enableSending also re-enables the checkbox, so after a failure the next click runs
			// the whole chain again from the upload.
			if(!success)
			{
				MainApplicationUI.onControlThread(this, delegate()
				{
					enableSending();
					sendButton.Text = "Send";
					uploadImage.Visible = true;
					sendImage.Visible = false;
				});
			}
		}

		private void showCost()
		{
			// The cost is fetched on the worker thread before the controls are updated.
			getCalculatedCost();
			MainApplicationUI.onControlThread(this, delegate()
			{
				statusLabel.Text = "Previewing Fax ...";
				statusSummaryBox.Clear();
				CalculatedFaxCost cost = FaxData.instance().CalculatedCost;
				String pages = "No. of Pages : " + cost.PagesUploaded;
				// The float price is widened to double before formatting, so 2.5 shows as "$2.50".
				String priceString = "Cost : "+Convert.ToDouble( cost.USDPrice).ToString("$#,###,##0.00");
				statusSummaryBox.Lines = new String[] {pages, priceString};
			});
		}

		private void getCalculatedCost()
		{

			UserPreferences userPrefs = UserPreferences.instance();
			FaxData faxData = FaxData.instance();
			EvbeBexClient clientProxy = new EvbeBexClient();
			
			String username = userPrefs.Username;
			String password = userPrefs.Password;
			Int32 countryId = faxData.SupportedCountries[faxData.CountryIndex].CountryId;
			String faxNumber = faxData.FaxNumber;
			String previewFile = faxData.PreparedFaxInfo.PreparedFile;

			// Requires PreparedFaxInfo, which a successful prepareFax sets. The service prices the
			// prepared file for the chosen country and number.
			faxData.CalculatedCost = new CalculatedFaxCost(clientProxy.calculateFaxCost(username,password,countryId,faxNumber,previewFile));
		}

		/// <summary>
		/// Gives false, once the service's error is shown, when the files could not be prepared.
		/// </summary>
		private bool prepareFax(String[] remoteFiles)
		{
			MainApplicationUI.onControlThread(this, delegate() { statusLabel.Text = "Converting document to fax format ..."; });
			String msg;

			EvbeBexClient proxy = new EvbeBexClient();
			CookComputing.XmlRpc.XmlRpcStruct returned = proxy.prepareFax(remoteFiles);

			// Only Status 1 counts as success; the info built from the reply is what preview,
			// pricing and delivery read later.
			if(Convert.ToInt32(returned["Status"]) == 1)
			{
				PreparedFaxInfo info = new PreparedFaxInfo(returned);
				FaxData.instance().PreparedFaxInfo = info;
				return true;
			}
			else
			{
				msg = (String) returned["Error"];
				MainApplicationUI.onControlThread(this, delegate() { MessageBox.Show(this, msg, "Error Preparing Fax", MessageBoxButtons.OK, MessageBoxIcon.Error); });
				return false;
			}

		}
		
		/// <summary>
		/// Gives the remote names, or null, once the error is shown, when the upload failed.
		/// </summary>
		private String[] uploadFiles(String[] srcFiles)
		{
			MainApplicationUI.onControlThread(this, delegate() { statusLabel.Text = "Uploading documents ..."; });
			UserPreferences userPrefs = UserPreferences.instance();
			String clientName = userPrefs.ClientName;
			String clientPass = userPrefs.ClientPassword;
			String host = userPrefs.HostName;
			
			host = host.Replace("https://","");
			host = host.Replace("http://","");

			String[] destFiles = new String[srcFiles.Length];
			for(int i = 0; i < srcFiles.Length; i++)
			{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(srcFiles[i]);
				// The remote name is the current file time, the file's index and the local file
				// name. For index 1 and "My Doc.pdf", the result is "<time>_1_My_Doc.pdf" once
				// spaces and tildes become underscores. The index keeps the names distinct even
				// when two files share a name and a time.
				destFiles[i] = DateTime.Now.ToFileTime()+"_"+Convert.ToString(i)+"_"+fileInfo.Name;
				destFiles[i] = destFiles[i].Replace(" ","_");
				destFiles[i] = destFiles[i].Replace("~","_");
			}

			FileUploader uploader = new FileUploader(clientName,clientPass,host,srcFiles,destFiles);
			String error = null;
			// Only a failure leaves a message. uploadFiles raises this event before it returns, so
			// error is already set when it is checked below.
			uploader.FileUploadComplete += delegate(object source, bool success, string message)
			{
				error = success ? null : message;
			};
			uploader.uploadFiles();
			
			if(error != null)
			{
				MainApplicationUI.onControlThread(this, delegate() { MessageBox.Show(this, error, "File Upload Failed", MessageBoxButtons.OK, MessageBoxIcon.Error); });
				return null;
			}
			return destFiles;
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Any worker thread that is still running is not stopped here.
			this.Close();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			// The wizard goes back by hiding this form, showing the details form modally with this
			// form as its owner, and closing this form once that returns.
			FaxInfoForm faxInfoForm = new FaxInfoForm();
			this.Hide();
			faxInfoForm.ShowDialog(this);
			faxInfoForm.Dispose();
			this.Close();
		}

		private void sendButton_Click(object sender, System.EventArgs e)
		{
			// A "Send" text with the checkbox disabled only happens after a finished preview, so
			// this branch delivers the already prepared fax without uploading it again.
			if(sendButton.Text.Trim().Equals("Send") && !previewFaxCheckbox.Enabled)
			{
				// Disabled here, before the thread starts, so a second click can't start another.
				sendButton.Enabled = false;
				// Runs deliverFax alone, wrapped so that its exceptions are shown instead of
				// ending the program.
				System.Threading.Thread thread = new System.Threading.Thread(delegate() { runOnSendThread(new MethodInvoker(this.deliverFax)); });
				thread.Name = "Fax Delivery Thread";
				thread.Start();
			}
			else if(sendButton.Text.Trim().Equals("Close"))
			{
				this.Close();
			}
			else
			{
				sendButton.Enabled = false;
				// Handles both "Preview" and the first "Send": the full upload, prepare and cost
				// chain, which then previews or delivers depending on the checkbox.
				System.Threading.Thread thread = new System.Threading.Thread(delegate() { runOnSendThread(new MethodInvoker(this.uploadAndSendFax)); });
				thread.Name = "Fax Sending Thread";
				thread.Start();
			}
		}

		private void previewFaxCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Changes only the label. Both texts start the same chain in sendButton_Click, which
			// reads Checked to decide between preview and delivery.
			sendButton.Text = previewFaxCheckbox.Checked ? "Preview" : "Send";
		}
	}
}
