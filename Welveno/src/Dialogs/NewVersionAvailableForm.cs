/*
 * Shows a fixed-size dialog telling the user that a newer release can be downloaded. The
 * constructor builds the controls first and only then fills the download link and heading from its
 * arguments, because those labels do not exist before InitializeComponent. Clicking either link
 * passes an address to MainApplicationUI.openAddress, and the Close button closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welveno.Dialogs {
	public class NewVersionAvailableForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.LinkLabel linkLabel;
		private System.Windows.Forms.Label headingLabel;
		private System.Windows.Forms.Label supportLabel;
		private System.Windows.Forms.LinkLabel supportLinkLabel;
		private string downloadUrl;

		private System.Windows.Forms.Button closeButton;
		private string version;

		private System.ComponentModel.Container components = null;

		public NewVersionAvailableForm(string url, double ver) {
			InitializeComponent();
			downloadUrl = url;
			// The double is turned into text by plain concatenation, so 1.5 shows as "1.5" but 2.0
			// shows as "2".
			version = "Welveno " + ver;
			linkLabel.Text = downloadUrl;
			headingLabel.Text = "Download " + version + " from the link below:";
		}

		protected override void Dispose( bool disposing ) {
			if( disposing )	{
				if(components != null)	{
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NewVersionAvailableForm));
			this.titleLabel = new System.Windows.Forms.Label();
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.headingLabel = new System.Windows.Forms.Label();
			this.supportLabel = new System.Windows.Forms.Label();
			this.supportLinkLabel = new System.Windows.Forms.LinkLabel();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Location = new System.Drawing.Point(16, 16);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(248, 16);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "A new version of Welveno is available.";
			// 
			// linkLabel
			// 
			this.linkLabel.Location = new System.Drawing.Point(16, 80);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(424, 48);
			this.linkLabel.TabIndex = 1;
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			// 
			// headingLabel
			// 
			this.headingLabel.Location = new System.Drawing.Point(16, 56);
			this.headingLabel.Name = "headingLabel";
			this.headingLabel.Size = new System.Drawing.Size(424, 16);
			this.headingLabel.TabIndex = 2;
			// 
			// supportLabel
			// 
			this.supportLabel.Location = new System.Drawing.Point(16, 152);
			this.supportLabel.Name = "supportLabel";
			this.supportLabel.Size = new System.Drawing.Size(424, 48);
			this.supportLabel.TabIndex = 3;
			this.supportLabel.Text = "For download support or for issues downloading or installing Welveno please visi" +
				"t or support site at";
			// 
			// supportLinkLabel
			// 
			this.supportLinkLabel.Location = new System.Drawing.Point(104, 165);
			this.supportLinkLabel.Name = "supportLinkLabel";
			this.supportLinkLabel.Size = new System.Drawing.Size(272, 16);
			this.supportLinkLabel.TabIndex = 4;
			this.supportLinkLabel.TabStop = true;
			this.supportLinkLabel.Text = "Welveno Support - http://www.faxproduct.example/support";
			this.supportLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.supportLinkLabel_LinkClicked);
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(368, 216);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 5;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// NewVersionAvailableForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(458, 248);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.supportLinkLabel);
			this.Controls.Add(this.supportLabel);
			this.Controls.Add(this.headingLabel);
			this.Controls.Add(this.linkLabel);
			this.Controls.Add(this.titleLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "NewVersionAvailableForm";
			this.Text = "New Version Available";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens the address stored by the constructor, not whatever text the label shows.
		/// </summary>
		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			MainApplicationUI.openAddress(downloadUrl);
		}

		private void supportLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			MainApplicationUI.openAddress("http://www.faxproduct.example/support");
		}

		private void closeButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
