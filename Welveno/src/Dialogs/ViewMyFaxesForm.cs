/*
 * Shows the user's sent faxes in a tree grouped by status, with details for the selected fax and
 * actions to preview, refund or resend it. The constructor creates the window handle and calls
 * load. load clears the view on the UI thread and starts a thread running LoadTreeNodes, which
 * fetches status codes and sent faxes over XML-RPC. Each built node is passed to addNode on the UI
 * thread through the shared fields nodeToAdd and nodeToBeAddedTo, and loadFinished is called at
 * the end. Refund and resend call the service and then reload the whole tree.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Dialogs.SendFax;
using Welveno.XMLRPC;
using Welveno.Datatypes;
using Welveno.Preferences;

namespace Welveno.Dialogs {
	public class ViewMyFaxesForm : System.Windows.Forms.Form {
		/// <summary>
		/// Takes no arguments because addNode reads its input from nodeToAdd and nodeToBeAddedTo.
		/// </summary>
		private delegate void AddNodeDelegate();

		private System.Windows.Forms.TreeView faxTreeView;
		private System.Windows.Forms.Label treeViewTitleLabel;
		private System.Windows.Forms.Label jobIdLabel;
		private System.Windows.Forms.Label detailsTitleLabel;
		private System.Windows.Forms.Label countryLabel;
		private System.Windows.Forms.Label faxNoLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.Label jobIdValue;
		private System.Windows.Forms.Label countryValue;
		private System.Windows.Forms.Label faxNoValue;
		private System.Windows.Forms.Label nameValue;
		private System.Windows.Forms.Label subjectValue;
		private System.Windows.Forms.Label dateLabel;
		private System.Windows.Forms.Label dateValue;

		// Used to add nodes to the treeview from another thread
		private System.Windows.Forms.TreeNode nodeToAdd;

		private System.Windows.Forms.Button refreshAllButton;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Label refundLabel;
		private System.Windows.Forms.Button refundButton;
		private System.Windows.Forms.Button resendButton;
		private System.Windows.Forms.Label resendLabel;
		private System.Windows.Forms.GroupBox retryResendGroup;

		// XML-RPC service proxy
		private EvbeBexClient client;
		private System.Windows.Forms.Button previewFaxButton;
		/// <summary>
		/// Null means nodeToAdd is a status node for the tree root; otherwise it is the status node
		/// that the fax node goes under.
		/// </summary>
		private System.Windows.Forms.TreeNode nodeToBeAddedTo;
		private System.Windows.Forms.LinkLabel refundLinkLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	
		public ViewMyFaxesForm() {
			//
			// Required for Windows Form Designer support
			//

			InitializeComponent();

			// Used by checkIfPreviewAvailable, previewFaxButton_Click and refundButton_Click; the
			// other methods create their own client.
			client = new EvbeBexClient();

			// The loading thread adds its nodes through Invoke, which needs the window handle.
			CreateHandle();
			load();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ViewMyFaxesForm));
			this.faxTreeView = new System.Windows.Forms.TreeView();
			this.treeViewTitleLabel = new System.Windows.Forms.Label();
			this.jobIdLabel = new System.Windows.Forms.Label();
			this.countryLabel = new System.Windows.Forms.Label();
			this.detailsTitleLabel = new System.Windows.Forms.Label();
			this.faxNoLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.subjectLabel = new System.Windows.Forms.Label();
			this.jobIdValue = new System.Windows.Forms.Label();
			this.countryValue = new System.Windows.Forms.Label();
			this.faxNoValue = new System.Windows.Forms.Label();
			this.nameValue = new System.Windows.Forms.Label();
			this.subjectValue = new System.Windows.Forms.Label();
			this.dateLabel = new System.Windows.Forms.Label();
			this.dateValue = new System.Windows.Forms.Label();
			this.refreshAllButton = new System.Windows.Forms.Button();
			this.refundLabel = new System.Windows.Forms.Label();
			this.refundLinkLabel = new System.Windows.Forms.LinkLabel();
			this.refundButton = new System.Windows.Forms.Button();
			this.resendButton = new System.Windows.Forms.Button();
			this.resendLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.retryResendGroup = new System.Windows.Forms.GroupBox();
			this.previewFaxButton = new System.Windows.Forms.Button();
			this.retryResendGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// faxTreeView
			// 
			this.faxTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.faxTreeView.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.faxTreeView.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.faxTreeView.ImageIndex = -1;
			this.faxTreeView.Location = new System.Drawing.Point(-1, 23);
			this.faxTreeView.Name = "faxTreeView";
			this.faxTreeView.SelectedImageIndex = -1;
			this.faxTreeView.Size = new System.Drawing.Size(216, 410);
			this.faxTreeView.Sorted = true;
			this.faxTreeView.TabIndex = 0;
			this.faxTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.faxTreeView_AfterSelect);
			// 
			// treeViewTitleLabel
			// 
			this.treeViewTitleLabel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.treeViewTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.treeViewTitleLabel.Location = new System.Drawing.Point(0, 0);
			this.treeViewTitleLabel.Name = "treeViewTitleLabel";
			this.treeViewTitleLabel.Size = new System.Drawing.Size(215, 24);
			this.treeViewTitleLabel.TabIndex = 1;
			this.treeViewTitleLabel.Text = " My Faxes";
			this.treeViewTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// jobIdLabel
			// 
			this.jobIdLabel.Location = new System.Drawing.Point(224, 56);
			this.jobIdLabel.Name = "jobIdLabel";
			this.jobIdLabel.Size = new System.Drawing.Size(100, 16);
			this.jobIdLabel.TabIndex = 2;
			this.jobIdLabel.Text = "Order No.";
			// 
			// countryLabel
			// 
			this.countryLabel.Location = new System.Drawing.Point(224, 80);
			this.countryLabel.Name = "countryLabel";
			this.countryLabel.Size = new System.Drawing.Size(112, 16);
			this.countryLabel.TabIndex = 3;
			this.countryLabel.Text = "Destination Country";
			// 
			// detailsTitleLabel
			// 
			this.detailsTitleLabel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.detailsTitleLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.detailsTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.detailsTitleLabel.Location = new System.Drawing.Point(213, -2);
			this.detailsTitleLabel.Name = "detailsTitleLabel";
			this.detailsTitleLabel.Size = new System.Drawing.Size(496, 26);
			this.detailsTitleLabel.TabIndex = 4;
			this.detailsTitleLabel.Text = "  Fax Details";
			this.detailsTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// faxNoLabel
			// 
			this.faxNoLabel.Location = new System.Drawing.Point(224, 104);
			this.faxNoLabel.Name = "faxNoLabel";
			this.faxNoLabel.Size = new System.Drawing.Size(112, 16);
			this.faxNoLabel.TabIndex = 6;
			this.faxNoLabel.Text = "Destination Fax No.";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(224, 128);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(112, 16);
			this.nameLabel.TabIndex = 7;
			this.nameLabel.Text = "Recipient Name";
			// 
			// subjectLabel
			// 
			this.subjectLabel.Location = new System.Drawing.Point(224, 152);
			this.subjectLabel.Name = "subjectLabel";
			this.subjectLabel.Size = new System.Drawing.Size(112, 16);
			this.subjectLabel.TabIndex = 8;
			this.subjectLabel.Text = "Fax Subject";
			// 
			// jobIdValue
			// 
			this.jobIdValue.Location = new System.Drawing.Point(336, 56);
			this.jobIdValue.Name = "jobIdValue";
			this.jobIdValue.Size = new System.Drawing.Size(272, 16);
			this.jobIdValue.TabIndex = 9;
			// 
			// countryValue
			// 
			this.countryValue.Location = new System.Drawing.Point(336, 80);
			this.countryValue.Name = "countryValue";
			this.countryValue.Size = new System.Drawing.Size(272, 16);
			this.countryValue.TabIndex = 10;
			// 
			// faxNoValue
			// 
			this.faxNoValue.Location = new System.Drawing.Point(336, 104);
			this.faxNoValue.Name = "faxNoValue";
			this.faxNoValue.Size = new System.Drawing.Size(272, 16);
			this.faxNoValue.TabIndex = 11;
			// 
			// nameValue
			// 
			this.nameValue.Location = new System.Drawing.Point(336, 128);
			this.nameValue.Name = "nameValue";
			this.nameValue.Size = new System.Drawing.Size(272, 16);
			this.nameValue.TabIndex = 12;
			// 
			// subjectValue
			// 
			this.subjectValue.Location = new System.Drawing.Point(336, 152);
			this.subjectValue.Name = "subjectValue";
			this.subjectValue.Size = new System.Drawing.Size(272, 40);
			this.subjectValue.TabIndex = 13;
			// 
			// dateLabel
			// 
			this.dateLabel.Location = new System.Drawing.Point(224, 32);
			this.dateLabel.Name = "dateLabel";
			this.dateLabel.Size = new System.Drawing.Size(100, 16);
			this.dateLabel.TabIndex = 14;
			this.dateLabel.Text = "Date Created";
			// 
			// dateValue
			// 
			this.dateValue.Location = new System.Drawing.Point(336, 32);
			this.dateValue.Name = "dateValue";
			this.dateValue.Size = new System.Drawing.Size(272, 16);
			this.dateValue.TabIndex = 15;
			// 
			// refreshAllButton
			// 
			this.refreshAllButton.Location = new System.Drawing.Point(424, 400);
			this.refreshAllButton.Name = "refreshAllButton";
			this.refreshAllButton.Size = new System.Drawing.Size(88, 24);
			this.refreshAllButton.TabIndex = 16;
			this.refreshAllButton.Text = "Refresh List";
			this.refreshAllButton.Click += new System.EventHandler(this.refreshAllButton_Click);
			// 
			// refundLabel
			// 
			this.refundLabel.Location = new System.Drawing.Point(32, 48);
			this.refundLabel.Name = "refundLabel";
			this.refundLabel.Size = new System.Drawing.Size(192, 16);
			this.refundLabel.TabIndex = 17;
			this.refundLabel.Text = "* This fax is eligible for a refund";
			// 
			// refundLinkLabel
			// 
			this.refundLinkLabel.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.refundLinkLabel.Location = new System.Drawing.Point(120, 0);
			this.refundLinkLabel.Name = "refundLinkLabel";
			this.refundLinkLabel.Size = new System.Drawing.Size(136, 16);
			this.refundLinkLabel.TabIndex = 18;
			this.refundLinkLabel.TabStop = true;
			this.refundLinkLabel.Text = "Click here for eligibilty info";
			this.refundLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.refundLinkLabel_LinkClicked);
			// 
			// refundButton
			// 
			this.refundButton.Location = new System.Drawing.Point(216, 45);
			this.refundButton.Name = "refundButton";
			this.refundButton.TabIndex = 19;
			this.refundButton.Text = "Refund Me";
			this.refundButton.Click += new System.EventHandler(this.refundButton_Click);
			// 
			// resendButton
			// 
			this.resendButton.Location = new System.Drawing.Point(216, 85);
			this.resendButton.Name = "resendButton";
			this.resendButton.TabIndex = 22;
			this.resendButton.Text = "Resend";
			this.resendButton.Click += new System.EventHandler(this.resendButton_Click);
			// 
			// resendLabel
			// 
			this.resendLabel.Location = new System.Drawing.Point(32, 88);
			this.resendLabel.Name = "resendLabel";
			this.resendLabel.Size = new System.Drawing.Size(192, 16);
			this.resendLabel.TabIndex = 20;
			this.resendLabel.Text = "* This fax is eligible to be resent";
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(528, 400);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 23;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// retryResendGroup
			// 
			this.retryResendGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.resendButton,
																						   this.refundButton,
																						   this.refundLabel,
																						   this.refundLinkLabel,
																						   this.resendLabel});
			this.retryResendGroup.Location = new System.Drawing.Point(256, 208);
			this.retryResendGroup.Name = "retryResendGroup";
			this.retryResendGroup.Size = new System.Drawing.Size(328, 136);
			this.retryResendGroup.TabIndex = 24;
			this.retryResendGroup.TabStop = false;
			this.retryResendGroup.Text = "Refunds and Resends";
			// 
			// previewFaxButton
			// 
			this.previewFaxButton.Location = new System.Drawing.Point(224, 400);
			this.previewFaxButton.Name = "previewFaxButton";
			this.previewFaxButton.Size = new System.Drawing.Size(88, 24);
			this.previewFaxButton.TabIndex = 25;
			this.previewFaxButton.Text = "Preview Fax";
			this.previewFaxButton.Click += new System.EventHandler(this.previewFaxButton_Click);
			// 
			// ViewMyFaxesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(618, 431);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.faxTreeView,
																		  this.treeViewTitleLabel,
																		  this.previewFaxButton,
																		  this.retryResendGroup,
																		  this.closeButton,
																		  this.refreshAllButton,
																		  this.dateValue,
																		  this.subjectValue,
																		  this.nameValue,
																		  this.faxNoValue,
																		  this.countryValue,
																		  this.jobIdValue,
																		  this.dateLabel,
																		  this.subjectLabel,
																		  this.nameLabel,
																		  this.faxNoLabel,
																		  this.detailsTitleLabel,
																		  this.countryLabel,
																		  this.jobIdLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ViewMyFaxesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "View My Faxes";
			this.retryResendGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Fetches the selected job again by its id and fills the detail labels from the reply,
		/// leaving jobIdValue as it is. The node's Tag keeps the MyFaxInfo built when the list was
		/// loaded.
		/// </summary>
		private void refreshSelectedNode() {
			MyFaxInfo myFaxInfo = (MyFaxInfo)faxTreeView.SelectedNode.Tag;
			int id = myFaxInfo.JobId;
			EvbeBexClient xmlrpcClient = new EvbeBexClient();
			UserPreferences pref = UserPreferences.instance();
			myFaxInfo = new MyFaxInfo(xmlrpcClient.getEvbeBexJob(pref.Username,pref.Password,id));
			dateValue.Text = myFaxInfo.Date;
			faxNoValue.Text = myFaxInfo.FaxNumber;
			nameValue.Text = myFaxInfo.ReceiverName;
			subjectValue.Text = myFaxInfo.Subject;
			countryValue.Text = getCountryNameFromId(myFaxInfo.CountryId);

			checkIfPreviewAvailable();
			retryResendGroup.Visible = myFaxInfo.RefundAllowed || myFaxInfo.RequeueAllowed;
		}

		/// <summary>
		/// Runs on the loading thread, so any exception thrown by a service call reaches the catch
		/// in load.
		/// </summary>
		private void LoadTreeNodes() {
			EvbeBexClient xmlrpcClient = new EvbeBexClient();
			UserPreferences pref = UserPreferences.instance();
			
			//Get All FaxStatusCodes Nodes first then add MyFaxes to the appropriate Status Node
			XmlRpcStruct[] statusCodes = xmlrpcClient.getFaxStatusCodes();
			// Keyed by Description, so status codes that share a description get one root node,
			// tagged with the first FaxStatus seen.
			Hashtable descriptions = new Hashtable();
			foreach (XmlRpcStruct s in statusCodes) {
				FaxStatus f = new FaxStatus(s);
				
				if (!descriptions.ContainsKey(f.Description)) {
					descriptions.Add(f.Description,f);
					TreeNode node = new TreeNode(f.Description);
					node.Tag = f;

					// Need to invoke the thread from a different delegate!
					nodeToAdd = node;
					// Control.Invoke waits until addNode has returned, so the next loop pass
					// cannot overwrite these fields before addNode reads them.
					nodeToBeAddedTo = null;

					AddNodeDelegate del = new AddNodeDelegate(addNode);
					faxTreeView.Invoke(del);
				}
			}			

			XmlRpcStruct[] result = xmlrpcClient.getMySentFaxes(pref.Username,pref.Password);
			//If result length =1, status=1 and doesn't contain Date no faxes exist
			if (!(result.Length == 1 && Convert.ToInt32(result[0]["Status"]) == 1 && !result[0].ContainsKey("Date")))
			{
				// Copies the root nodes after all status nodes exist. Faxes are matched to them
				// through the FaxStatus in Tag and not through Text, because addNode appends a
				// count to Text.
				TreeNode[] allnodes = new TreeNode[faxTreeView.Nodes.Count];
				for (int i=0;i<allnodes.Length;i++)
					allnodes[i]=faxTreeView.Nodes[i];

				foreach (XmlRpcStruct s in result)
				{
					MyFaxInfo info = new MyFaxInfo(s);
					// Root descriptions are unique, so at most one status node matches. A fax
					// whose description matches none is not shown.
					for (int j=0;j<allnodes.Length;j++)
						if (((FaxStatus)allnodes[j].Tag).Description.Equals(info.Description))
						{
							TreeNode node = new TreeNode(info.Subject);
							node.Tag = info;

							// Need to invoke the thread from a different delegate!
							nodeToAdd = node;
							nodeToBeAddedTo = allnodes[j];

							AddNodeDelegate del = new AddNodeDelegate(addNode);
							faxTreeView.Invoke(del);
						}
				}
			}

			// Reached only when no call threw; the error path calls loadFinished itself.
			faxTreeView.Invoke(new MethodInvoker(loadFinished));
		}

		private void loadFinished() {
			treeViewTitleLabel.Text = " My Faxes";
			refreshAllButton.Enabled=true;
		}

		/// <summary>
		/// Runs on the UI thread through Invoke.
		/// </summary>
		private void addNode() {
			if (nodeToBeAddedTo == null) {
				faxTreeView.Nodes.Add(nodeToAdd);
			} else {
				// The status node's text shows the number of faxes below it,
				// so update the count before the child node is added.
				string nodeDescription = nodeToBeAddedTo.Text.Split('(')[0];
				// Example: "Sent (2)" splits at '(' to "Sent ", trims to "Sent", and becomes "Sent
				// (3)" because 2 children already exist. A description that contains '(' is cut at
				// its first one.
				nodeToBeAddedTo.Text = nodeDescription.Trim() + " (" + (nodeToBeAddedTo.Nodes.Count + 1) + ")";
				nodeToBeAddedTo.Nodes.Add(nodeToAdd);
			}
		}

		private void load() {
			// The controls are changed on the UI thread only: the graphics library crashed when the
			// loading thread measured their text while the form was painted.
			treeViewTitleLabel.Text = " My Faxes (Refreshing ....)";
			refreshAllButton.Enabled=false;
			// The old nodes and details go before the thread starts. Refresh stays disabled until
			// loadFinished runs after the last node or after an error.
			faxTreeView.Nodes.Clear();
			clearDetailedView();

			Thread oThread = new Thread(delegate()
			{
				try
				{
					LoadTreeNodes();
				}
				catch (Exception e)
				{
					// A call that throws, as when the service can't be reached, is shown and Refresh
					// comes back, instead of the exception ending the program.
					MainApplicationUI.onControlThread(this, delegate()
					{
						MessageBox.Show(this, e.Message, "Fax Info Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Restores the title and Refresh even if the tree was only partly filled.
						loadFinished();
					});
				}
			});
			oThread.Name = "Load Fax Info Thread";
			oThread.Start();
		}

		private void faxTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs args) {
			// Only fax nodes have a parent and a MyFaxInfo tag. Status nodes carry a FaxStatus and
			// clear the details, so no fax's buttons stay on for them.
			if (faxTreeView.SelectedNode.Parent == null)
			{
				clearDetailedView();
			}
			else
			{
				MyFaxInfo info = (MyFaxInfo)faxTreeView.SelectedNode.Tag;

				// These values come from the MyFaxInfo cached when the list loaded; only the
				// preview state is queried again.
				jobIdValue.Text = Convert.ToString(info.JobId);
				dateValue.Text = info.Date;
				faxNoValue.Text = info.FaxNumber;
				nameValue.Text = info.ReceiverName;
				subjectValue.Text = info.Subject;
				countryValue.Text = getCountryNameFromId(info.CountryId);
				checkIfPreviewAvailable();
				refundButton.Enabled=info.RefundAllowed;
				resendButton.Enabled=info.RequeueAllowed;
				retryResendGroup.Visible = (info.RefundAllowed || info.RequeueAllowed);
			}
		}

		/// <summary>
		/// Makes a blocking service call on the UI thread. Status 1 means success, and the preview
		/// is enabled only when the job has a non-empty HTTPFile. On any other status the service's
		/// Error text is shown and previewFaxButton keeps its state.
		/// </summary>
		private void checkIfPreviewAvailable() {
			MyFaxInfo info = (MyFaxInfo) faxTreeView.SelectedNode.Tag;
			UserPreferences pref = UserPreferences.instance();
			XmlRpcStruct reply = client.getEvbeBexJob(pref.Username,pref.Password,info.JobId);
			if (Convert.ToInt32(reply["Status"])==1)
			{
				EvbeBexJob job = new EvbeBexJob(reply);
				previewFaxButton.Enabled = (job.HTTPFile.Length > 0);
			}
			else MessageBox.Show(this, (string)reply["Error"],"Fax Info Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		/// <summary>
		/// Searches FaxData's supported countries in order and returns the first match; an unknown
		/// id gives an empty string.
		/// </summary>
		private string getCountryNameFromId(int id) {
			FaxData faxData = FaxData.instance();
			string countryName = "";

			SupportedCountry[] countries = faxData.SupportedCountries;
			foreach (SupportedCountry country in countries) {
				if (country.CountryId == id) {
					countryName = country.Country;
					break;
				}
			}
			return countryName;
		}

		private void refreshAllButton_Click(object sender, System.EventArgs e) {		
			load();
		}

		private void closeButton_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void resendButton_Click(object sender, System.EventArgs e) {
			// The group holding this button is visible only after a fax node was selected, so the
			// Tag here is a MyFaxInfo.
			MyFaxInfo faxInfo = (MyFaxInfo)faxTreeView.SelectedNode.Tag;

			ResendFaxForm resendDialog = new ResendFaxForm(faxInfo.FaxNumber);
			DialogResult ret = resendDialog.ShowDialog(this);
			if (ret.Equals(DialogResult.OK)) {
				if (resendDialog.UseNewNumber) {
					resendFax(faxInfo,resendDialog.FaxNumber);
				} else {
					resendFax(faxInfo,null);
				}
			}
			// Reloads even when the dialog was cancelled.
			load();
		}

		/// <summary>
		/// A null number requeues to the original destination. Confirmation goes to the alternative
		/// address when UseAltEmailAdddress is set, else to the main address.
		/// </summary>
		private void resendFax(MyFaxInfo faxInfo, string number) {
			EvbeBexClient client = new EvbeBexClient();
			UserPreferences pref = UserPreferences.instance();
			if (number != null) {
				client.requeueFax(faxInfo.JobId, pref.Username, pref.Password, (pref.UseAltEmailAdddress ? pref.AltEmailAddress : pref.EmailAddress), number);
			} else {
				client.requeueFax(faxInfo.JobId, pref.Username, pref.Password, (pref.UseAltEmailAdddress ? pref.AltEmailAddress : pref.EmailAddress));
			}
		}

		private void clearDetailedView() {
			jobIdValue.Text = "";
			dateValue.Text = "";
			faxNoValue.Text = "";
			nameValue.Text = "";
			subjectValue.Text = "";
			countryValue.Text = "";
			retryResendGroup.Visible = false;
			previewFaxButton.Enabled = false;
		}

		private void previewFaxButton_Click(object sender, System.EventArgs e) {
			MyFaxInfo info = (MyFaxInfo) faxTreeView.SelectedNode.Tag;
			UserPreferences pref = UserPreferences.instance();
			// Fetches the job again so that the current HTTPFile is used.
			EvbeBexJob job = new EvbeBexJob(client.getEvbeBexJob(pref.Username,pref.Password,info.JobId));
			Uri previewUri;
			// Only absolute http or https addresses are opened; anything else, including an empty
			// HTTPFile, shows the error message.
			if (Uri.TryCreate(job.HTTPFile, UriKind.Absolute, out previewUri)
				&& (previewUri.Scheme == Uri.UriSchemeHttp || previewUri.Scheme == Uri.UriSchemeHttps)) {
				MainApplicationUI.openAddress(previewUri.AbsoluteUri);
			}
			else {
				MessageBox.Show(this, "The fax preview could not be opened.", "Fax Preview Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void refundButton_Click(object sender, System.EventArgs e) {
			MyFaxInfo info = (MyFaxInfo) faxTreeView.SelectedNode.Tag;
			UserPreferences pref = UserPreferences.instance();
            // The refund amount is not taken from the refund reply; it is worked out from the
            // balance before and after.
            SolveNixCreditBalance oldBalance = new SolveNixCreditBalance(client.getSolveNixCreditBalance(pref.Username, pref.Password));
			XmlRpcStruct status = client.refundFax(info.JobId,pref.Username,pref.Password, (pref.UseAltEmailAdddress ? pref.AltEmailAddress : pref.EmailAddress));
			if (Convert.ToInt32(status["Status"])==1) {
                SolveNixCreditBalance newBalance = new SolveNixCreditBalance(client.getSolveNixCreditBalance(pref.Username, pref.Password));
                // Example: old balance 10.00 and new balance 12.50 give 2.50, shown as "$2.50";
                // 1234.5 would show as "$1,234.50".
                float diff = newBalance.USDBalance - oldBalance.USDBalance;

                MessageBox.Show(this, "You have been refunded the amount of " + diff.ToString("$#,###,##0.00"), "Refund Complete",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			else {
				string message = (string)status["Error"];
				MessageBox.Show(this,message, "Refund Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// Reloads after success or failure so the fax's status and refund eligibility are read
			// again.
			load();
		}

		private void refundLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
		    // Opens a fixed page about which failed faxes qualify for a refund.
		    MainApplicationUI.openAddress("http://www.fax-service.example/PricingFailedFaxes");
		}
	}
}
