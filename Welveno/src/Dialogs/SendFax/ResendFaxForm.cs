/*
 * Asks whether to resend a fax to the number it was first sent to or to a new one, and hands the
 * answer back through DialogResult and the FaxNumber and UseNewNumber properties. The constructor
 * seeds FaxNumber with the old number and shows that number beside the same-number option. The
 * radio buttons and the number box keep Send enabled only when the chosen option can be acted on.
 * After construction, Send is the only handler that writes the two properties and the only one
 * that sets DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Welveno.Dialogs.SendFax {
	/// <summary>
	/// Summary description for ResendFaxForm.
	/// </summary>
	public class ResendFaxForm : System.Windows.Forms.Form {
		#region Member Variables
		private System.Windows.Forms.Label numberLabel;
		private System.Windows.Forms.TextBox faxNumberBox;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.RadioButton sameNumberRadioButton;
		private System.Windows.Forms.RadioButton differentNumberRadioButton;
		private System.Windows.Forms.Label titleLabel;
		/// <summary>
		/// Set from the different-number option at the moment Send is clicked, and false until
		/// then.
		/// </summary>
		private bool useNewNumber;
		/// <summary>
		/// Holds the old number from the constructor until Send replaces it with the trimmed box
		/// text.
		/// </summary>
		private string faxNumber;
		private System.ComponentModel.Container components = null;
		#endregion
		#region Constructor
		public ResendFaxForm(string oldNumber) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because it appends to the radio button text that is
			// set there.
			load(oldNumber);
		}
		#endregion
		#region Setters
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public string FaxNumber {
			get {
				return faxNumber;
			}
			set {
				faxNumber = value;
			}
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		public bool UseNewNumber {
			get {
				return useNewNumber;
			}
			set {
				useNewNumber = value;
			}
		}
		#endregion
		#region Cleanup Methods
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		protected override void Dispose(bool disposing) {
			// Clean up any resources being used.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Loading Methods
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void load(string oldNumber) {
			// Starts the result at No, so the result is not OK until Send sets it.
			DialogResult = DialogResult.No;
			faxNumber = oldNumber;
			this.sameNumberRadioButton.Text += ("  " + oldNumber);
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ResendFaxForm));
			this.numberLabel = new System.Windows.Forms.Label();
			this.faxNumberBox = new System.Windows.Forms.TextBox();
			this.messageLabel = new System.Windows.Forms.Label();
			this.sendButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.titleLabel = new System.Windows.Forms.Label();
			this.sameNumberRadioButton = new System.Windows.Forms.RadioButton();
			this.differentNumberRadioButton = new System.Windows.Forms.RadioButton();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// numberLabel
			// 
			this.numberLabel.Location = new System.Drawing.Point(64, 106);
			this.numberLabel.Name = "numberLabel";
			this.numberLabel.Size = new System.Drawing.Size(80, 16);
			this.numberLabel.TabIndex = 0;
			this.numberLabel.Text = "New Fax No.";
			// 
			// faxNumberBox
			// 
			this.faxNumberBox.Enabled = false;
			this.faxNumberBox.Location = new System.Drawing.Point(136, 104);
			this.faxNumberBox.Name = "faxNumberBox";
			this.faxNumberBox.Size = new System.Drawing.Size(184, 20);
			this.faxNumberBox.TabIndex = 1;
			this.faxNumberBox.Text = "";
			this.faxNumberBox.TextChanged += new System.EventHandler(this.faxNumberBox_TextChanged);
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(64, 128);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(240, 16);
			this.messageLabel.TabIndex = 2;
			this.messageLabel.Text = "(Fax number only - Do not enter country code)";
			// 
			// sendButton
			// 
			this.sendButton.Location = new System.Drawing.Point(248, 168);
			this.sendButton.Name = "sendButton";
			this.sendButton.TabIndex = 3;
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(168, 168);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.Add(this.titleLabel);
			this.titlePanel.Location = new System.Drawing.Point(-8, -16);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(456, 48);
			this.titlePanel.TabIndex = 5;
			// 
			// titleLabel
			// 
			this.titleLabel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titleLabel.Location = new System.Drawing.Point(16, 14);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(328, 32);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "You can resend your fax with the same number or you can send the fax to a differen" +
				"t number.";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// sameNumberRadioButton
			// 
			this.sameNumberRadioButton.Checked = true;
			this.sameNumberRadioButton.Location = new System.Drawing.Point(16, 48);
			this.sameNumberRadioButton.Name = "sameNumberRadioButton";
			this.sameNumberRadioButton.Size = new System.Drawing.Size(304, 16);
			this.sameNumberRadioButton.TabIndex = 6;
			this.sameNumberRadioButton.TabStop = true;
			this.sameNumberRadioButton.Text = "Use same fax number";
			this.sameNumberRadioButton.CheckedChanged += new System.EventHandler(this.sameNumberRadioButton_CheckedChanged);
			// 
			// differentNumberRadioButton
			// 
			this.differentNumberRadioButton.Location = new System.Drawing.Point(16, 80);
			this.differentNumberRadioButton.Name = "differentNumberRadioButton";
			this.differentNumberRadioButton.Size = new System.Drawing.Size(304, 16);
			this.differentNumberRadioButton.TabIndex = 7;
			this.differentNumberRadioButton.Text = "Use a different fax number";
			this.differentNumberRadioButton.CheckedChanged += new System.EventHandler(this.differentNumberRadioButton_CheckedChanged);
			// 
			// ResendFaxForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 200);
			this.Controls.Add(this.differentNumberRadioButton);
			this.Controls.Add(this.sameNumberRadioButton);
			this.Controls.Add(this.titlePanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.sendButton);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.faxNumberBox);
			this.Controls.Add(this.numberLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ResendFaxForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Resend Fax";
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Event Handlers
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void sendButton_Click(object sender, System.EventArgs e) {
			// Setting DialogResult on a modal form closes it, but the two assignments below still
			// run in this handler before the caller's ShowDialog returns.
			DialogResult = DialogResult.OK;
			faxNumber = faxNumberBox.Text.Trim();
			useNewNumber = differentNumberRadioButton.Checked;
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void differentNumberRadioButton_CheckedChanged(object sender, System.EventArgs e) {
			// The box can be typed in only while the different-number option is checked, and it
			// keeps its text when it is disabled again.
			faxNumberBox.Enabled = differentNumberRadioButton.Checked;
			updateSendButton();
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void sameNumberRadioButton_CheckedChanged(object sender, System.EventArgs e) {
			// Both radio buttons raise CheckedChanged on a switch, so the button state is
			// refreshed whichever one fires.
			updateSendButton();
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void updateSendButton() {
			// For example, with the different-number option checked and the box holding "  ", the
			// trimmed length is 0 and Send is disabled. Typing "123" enables it.
			sendButton.Enabled = sameNumberRadioButton.Checked || (differentNumberRadioButton.Checked && faxNumberBox.Text.Trim().Length > 0);
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void faxNumberBox_TextChanged(object sender, System.EventArgs e) {
			updateSendButton();
		}

		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void cancelButton_Click(object sender, System.EventArgs e) {
			// This also closes the modal dialog and leaves FaxNumber and UseNewNumber as they
			// were.
			DialogResult = DialogResult.No;
		}
		#endregion
	}
}
