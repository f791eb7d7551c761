/*
 * Lists the extensions that FaxData.instance().getSupportedExtensions() gives, under a fixed
 * heading, with a Close button that closes the form. The list box is filled in the constructor
 * only after InitializeComponent has created it. Each extension is shown as a wildcard pattern, so
 * pdf appears as *.pdf. The list is read once, so later changes in FaxData are not shown while the
 * form stays open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welveno.Dialogs.SendFax {
	/// <summary>
	/// Lists the file extensions that the fax service accepts, as FaxData holds them.
	/// </summary>
	public class SupportedFilesForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label introLabel;
		private System.Windows.Forms.ListBox extensionsListBox;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public SupportedFilesForm() {
			InitializeComponent();
			foreach(string extension in FaxData.instance().getSupportedExtensions()) {
				extensionsListBox.Items.Add("*." + extension);
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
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
			this.introLabel = new System.Windows.Forms.Label();
			this.extensionsListBox = new System.Windows.Forms.ListBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(8, 8);
			this.introLabel.Name = "introLabel";
			this.introLabel.Size = new System.Drawing.Size(264, 16);
			this.introLabel.TabIndex = 0;
			this.introLabel.Text = "Files of these types can be faxed:";
			// 
			// extensionsListBox
			// 
			this.extensionsListBox.Location = new System.Drawing.Point(8, 32);
			this.extensionsListBox.Name = "extensionsListBox";
			this.extensionsListBox.Size = new System.Drawing.Size(264, 160);
			this.extensionsListBox.TabIndex = 1;
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(197, 200);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// SupportedFilesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 232);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.extensionsListBox);
			this.Controls.Add(this.introLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "SupportedFilesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Supported File Types";
			this.ResumeLayout(false);

		}
		#endregion

		private void closeButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
