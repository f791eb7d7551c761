/*
 * Shows the text given to the constructor in a fixed-size, read-only box that scrolls vertically,
 * centred on its parent, with a Close button that closes the form. The text is set right after
 * InitializeComponent has built the controls, so it replaces the empty Text the designer code
 * gives the box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welveno.Dialogs.CreateNewAccount {
	/// <summary>
	/// Shows the service's terms and conditions, read-only, until the user closes it.
	/// </summary>
	public class TermsAndConditionsForm : System.Windows.Forms.Form {
		private System.Windows.Forms.TextBox termsTextbox;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public TermsAndConditionsForm(string termsAndConditions) {
			InitializeComponent();
			termsTextbox.Text = termsAndConditions;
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
			this.termsTextbox = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// termsTextbox
			// 
			this.termsTextbox.Location = new System.Drawing.Point(8, 8);
			this.termsTextbox.Multiline = true;
			this.termsTextbox.Name = "termsTextbox";
			this.termsTextbox.ReadOnly = true;
			this.termsTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.termsTextbox.Size = new System.Drawing.Size(456, 344);
			this.termsTextbox.TabIndex = 0;
			this.termsTextbox.Text = "";
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(389, 360);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// TermsAndConditionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 392);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.termsTextbox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "TermsAndConditionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Terms & Conditions";
			this.ResumeLayout(false);

		}
		#endregion

		private void closeButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
