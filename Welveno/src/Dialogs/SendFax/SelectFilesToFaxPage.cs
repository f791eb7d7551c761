/*
 * Forms the first step of sending a fax: the user builds a list of files by browsing, by dragging
 * files onto the list, or from a list restored earlier, and removes entries with the Delete key or
 * a button. State is shared through the FaxData singleton: load reads the saved file list and
 * duplicates setting from it, and updateFaxData writes both back before the page closes through
 * Back, Cancel or Next. Every added file passes through addToFileList, which checks the extension
 * against FaxData, builds a row with name, size and folder, and skips paths already listed unless
 * duplicates are allowed. Next hides this page and opens FaxInfoForm modally before closing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Welveno.Dialogs.SendFax {
	/// <summary>
	/// SelectFilesToFaxPage
	/// 
	/// Description:	This form allows the user to select files to fax.
	///					After the user hits the Next button the user is
	///					taken to the FaxInfoForm.
	/// 
	/// </summary>
	public class SelectFilesToFaxPage : System.Windows.Forms.Form {
		#region Member Variables
		private System.Windows.Forms.CheckBox allowDuplicatesCheckBox;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button selectFilesButton;
		private System.Windows.Forms.ColumnHeader fileNameColumn;
		/// <summary>
		/// Each row's columns are name, size in KB and folder. Only the name and folder reach
		/// FaxData, joined by fullPath.
		/// </summary>
		private System.Windows.Forms.ListView fileList;
		private System.Windows.Forms.ColumnHeader sizeColumnHeader;
		private System.Windows.Forms.ColumnHeader pathColumnHeader;
		private System.Windows.Forms.OpenFileDialog selectFileToFaxFileDialog;
		private System.Windows.Forms.LinkLabel supportFileTypesLinkLabel;
		private System.Windows.Forms.Label introLabel;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Button deleteFiles;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructor
		public SelectFilesToFaxPage() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CenterToParent();
			// Must follow InitializeComponent, which creates the check box and the list that load
			// fills.
			load();
		}
		#endregion

		#region Cleanup Methods
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectFilesToFaxPage));
			this.allowDuplicatesCheckBox = new System.Windows.Forms.CheckBox();
			this.supportFileTypesLinkLabel = new System.Windows.Forms.LinkLabel();
			this.nextButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.introLabel = new System.Windows.Forms.Label();
			this.selectFilesButton = new System.Windows.Forms.Button();
			this.fileList = new System.Windows.Forms.ListView();
			this.fileNameColumn = new System.Windows.Forms.ColumnHeader();
			this.sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.pathColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.selectFileToFaxFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.deleteFiles = new System.Windows.Forms.Button();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// allowDuplicatesCheckBox
			// 
			this.allowDuplicatesCheckBox.Location = new System.Drawing.Point(16, 64);
			this.allowDuplicatesCheckBox.Name = "allowDuplicatesCheckBox";
			this.allowDuplicatesCheckBox.Size = new System.Drawing.Size(160, 16);
			this.allowDuplicatesCheckBox.TabIndex = 1;
			this.allowDuplicatesCheckBox.Text = "Allow duplicate file entries";
			this.allowDuplicatesCheckBox.CheckedChanged += new System.EventHandler(this.allowDuplicatesCheckBox_CheckedChanged);
			// 
			// supportFileTypesLinkLabel
			// 
			this.supportFileTypesLinkLabel.Location = new System.Drawing.Point(320, 64);
			this.supportFileTypesLinkLabel.Name = "supportFileTypesLinkLabel";
			this.supportFileTypesLinkLabel.Size = new System.Drawing.Size(176, 16);
			this.supportFileTypesLinkLabel.TabIndex = 3;
			this.supportFileTypesLinkLabel.TabStop = true;
			this.supportFileTypesLinkLabel.Text = "What types of files are supported?";
			this.supportFileTypesLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.supportFileTypesLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.supportFileTypesLinkLabel_LinkClicked);
			// 
			// nextButton
			// 
			this.nextButton.Enabled = false;
			this.nextButton.Location = new System.Drawing.Point(416, 336);
			this.nextButton.Name = "nextButton";
			this.nextButton.TabIndex = 7;
			this.nextButton.Text = "Next >>";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// backButton
			// 
			this.backButton.Enabled = false;
			this.backButton.Location = new System.Drawing.Point(336, 336);
			this.backButton.Name = "backButton";
			this.backButton.TabIndex = 6;
			this.backButton.Text = "<< Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(16, 336);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(24, 26);
			this.introLabel.Name = "introLabel";
			this.introLabel.Size = new System.Drawing.Size(480, 32);
			this.introLabel.TabIndex = 6;
			this.introLabel.Text = "Select the files that you would like to fax by clicking the \'Select Files\' button" +
				" or by dragging and dropping the files onto the box below. To remove files, selec" +
				"t the files and press the delete key.";
			// 
			// selectFilesButton
			// 
			this.selectFilesButton.Location = new System.Drawing.Point(400, 292);
			this.selectFilesButton.Name = "selectFilesButton";
			this.selectFilesButton.Size = new System.Drawing.Size(88, 23);
			this.selectFilesButton.TabIndex = 4;
			this.selectFilesButton.Text = "Browse ...";
			this.selectFilesButton.Click += new System.EventHandler(this.selectFilesButton_Click);
			// 
			// fileList
			// 
			this.fileList.AllowDrop = true;
			this.fileList.AutoArrange = false;
			this.fileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.fileNameColumn,
																					   this.sizeColumnHeader,
																					   this.pathColumnHeader});
			this.fileList.FullRowSelect = true;
			this.fileList.Location = new System.Drawing.Point(16, 88);
			this.fileList.Name = "fileList";
			this.fileList.Size = new System.Drawing.Size(472, 200);
			this.fileList.TabIndex = 2;
			this.fileList.View = System.Windows.Forms.View.Details;
			this.fileList.DragOver += new System.Windows.Forms.DragEventHandler(this.fileList_DragOver);
			this.fileList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.fileList_KeyUp);
			this.fileList.DragDrop += new System.Windows.Forms.DragEventHandler(this.fileList_DragDrop);
			// 
			// fileNameColumn
			// 
			this.fileNameColumn.Text = "File Name";
			this.fileNameColumn.Width = 160;
			// 
			// sizeColumnHeader
			// 
			this.sizeColumnHeader.Text = "Size";
			this.sizeColumnHeader.Width = 59;
			// 
			// pathColumnHeader
			// 
			this.pathColumnHeader.Text = "Path";
			this.pathColumnHeader.Width = 248;
			// 
			// selectFileToFaxFileDialog
			// 
			this.selectFileToFaxFileDialog.Filter = @"SolveNix Nice Supported Formats (*.doc, *.pdf, *.tiff, *.xls, *.ppt, *.rtf, *.html) |*.doc;*.pdf;*.tiff;*.xls;*.ppt;*.rtf;*.htm;*.html|All Files (*.*)|*.*";
			this.selectFileToFaxFileDialog.Multiselect = true;
			this.selectFileToFaxFileDialog.Title = "Select Files to Fax";
			this.selectFileToFaxFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.selectFileToFaxFileDialog_FileOk);
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
			this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.titlePanel.Controls.Add(this.introLabel);
			this.titlePanel.Location = new System.Drawing.Point(-8, -16);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(560, 64);
			this.titlePanel.TabIndex = 8;
			// 
			// deleteFiles
			// 
			this.deleteFiles.Location = new System.Drawing.Point(16, 291);
			this.deleteFiles.Name = "deleteFiles";
			this.deleteFiles.Size = new System.Drawing.Size(144, 24);
			this.deleteFiles.TabIndex = 9;
			this.deleteFiles.Text = "Remove Selected Files";
			this.deleteFiles.Click += new System.EventHandler(this.removeFiles_Click);
			// 
			// SelectFilesToFaxPage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 368);
			this.Controls.Add(this.deleteFiles);
			this.Controls.Add(this.titlePanel);
			this.Controls.Add(this.fileList);
			this.Controls.Add(this.selectFilesButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.supportFileTypesLinkLabel);
			this.Controls.Add(this.allowDuplicatesCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SelectFilesToFaxPage";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Files To Fax";
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Data Methods
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void updateFaxData() {
			ArrayList files = new ArrayList();
			string fullFilePath;
			// Paths are taken in list order, so FaxData receives the files in the order shown,
			// with repeats included when they were allowed.
			foreach(ListViewItem item in fileList.Items) {
				fullFilePath = fullPath(item);
				files.Add(fullFilePath);
			}
			string[] fileNames = new String[files.Count];
			files.CopyTo(fileNames);
			// Replaces the whole list in FaxData, so rows removed here drop out of it as well.
			FaxData.instance().FileList = fileNames;
			FaxData.instance().AllowDuplicates = allowDuplicatesCheckBox.Checked;

		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private static string fullPath(ListViewItem item) {
			// Rebuilds the full path from the Path column (2) and the name column (0), so the
			// column order must stay fixed. For example, "C:\Docs" and "a.pdf" give "C:\Docs\a.pdf".
			// The list, the duplicates rule and FaxData all use this one key.
			return System.IO.Path.Combine(item.SubItems[2].Text, item.SubItems[0].Text);
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void load() {
			FaxData data = FaxData.instance();
			// Set before the files are added, so the saved duplicates setting decides whether
			// repeated saved paths are kept.
			allowDuplicatesCheckBox.Checked = data.AllowDuplicates;
			string[] fileNames = data.FileList;
			addToFileList(fileNames);
		}
		#endregion
		#region Event Handlers
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void fileList_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			if(e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Any files are accepted while dragging, and nothing else. File types are checked
				// on drop by addToFileList.
				e.Effect = DragDropEffects.Copy;
			}
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void fileList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			// Dropped data holds full paths, which go through the same extension and duplicate
			// checks as browsed files.
			string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
			addToFileList(fileNames);
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void fileList_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Delete) {
				removeSelectedFiles();
			}
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void removeSelectedFiles() {
			ListView.SelectedListViewItemCollection selctedItems = fileList.SelectedItems;
			foreach(ListViewItem item in selctedItems) {
				item.Remove();
			}
			// Next and Remove stay available only while at least one file is listed.
			nextButton.Enabled = fileList.Items.Count > 0;
			deleteFiles.Enabled = fileList.Items.Count > 0;
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void selectFilesButton_Click(object sender, System.EventArgs e) {
			selectFileToFaxFileDialog.Multiselect = true;
			// The filter is rebuilt from FaxData on each click and replaces the fixed filter set
			// in InitializeComponent. For example, the extensions "pdf" and "doc" become "*.pdf,
			// *.doc" for the label and "*.pdf;*.doc" for the pattern.
			System.Collections.Specialized.StringCollection supportedExts = FaxData.instance().getSupportedExtensions();
			string[] filterExtensions = new string[supportedExts.Count];
			supportedExts.CopyTo(filterExtensions, 0);
			for(int i=0; i<filterExtensions.Length; i++) {
				filterExtensions[i] = "*." + filterExtensions[i];
			}
			string humanExtensions = String.Join(", ", filterExtensions);
			string filterPatterns = String.Join(";", filterExtensions);
			selectFileToFaxFileDialog.Filter = "SolveNix Nice Supported Formats (" + humanExtensions + ") |" + filterPatterns + "|All Files (*.*)|*.*" ;
			// The dialog's result is not checked here. Chosen files are added by the FileOk
			// handler, which runs only when the user confirms the selection.
			selectFileToFaxFileDialog.ShowDialog();
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void selectFileToFaxFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
			string[] fileNames = selectFileToFaxFileDialog.FileNames;
			addToFileList(fileNames);
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void addToFileList(string[] fileNames) {
			string[] pathParts;
			string extension;
			foreach(string fileName in fileNames) {
				// The extension is the text after the last dot, so "report.final.pdf" gives "pdf".
				pathParts = fileName.Split('.');
				extension = pathParts[pathParts.Length-1];
				if(!FaxData.instance().isExtensionSupported(extension)) {
					MessageBox.Show(this, "Files with extension ." + extension + " are not supported", "Cannot Add File", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// The first unsupported file shows an error and stops the loop. Files after it
					// in the same batch are not added, and files before it stay in the list.
					break;
				}
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
				// Integer division gives whole KB, so 2,560,000 bytes shows as "2,500 KB", and 500
				// bytes as "0 KB".
				string[] fileProps = { fileInfo.Name, (fileInfo.Length / 1024).ToString("#,###,##0 KB"), fileInfo.DirectoryName };
				System.Windows.Forms.ListViewItem fileRow = new ListViewItem(fileProps);
				// With duplicates allowed, every supported file is added even if its path is
				// already listed.
				if(allowDuplicatesCheckBox.Checked) {
					fileList.Items.Add(fileRow);
				} else {
					bool alreadyExists = false;
					foreach(ListViewItem item in fileList.Items) {
						// Compares the incoming path with each row's rebuilt path using an exact,
						// case-sensitive string match.
						alreadyExists = fileName.Equals(fullPath(item));
						if(alreadyExists) {
							break;
						}
					}
					if(!alreadyExists) {
						fileList.Items.Add(fileRow);
					}
				}
			}
			// Next and Remove are enabled whenever at least one file is listed, counting rows
			// added by earlier calls too.
			nextButton.Enabled = (fileList.Items != null && fileList.Items.Count > 0);
			deleteFiles.Enabled = nextButton.Enabled;
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void allowDuplicatesCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			// Unchecking keeps the first row for each full path and removes the later ones.
			// Checking leaves the list as it is.
			if(!allowDuplicatesCheckBox.Checked) {
				Hashtable temp = new Hashtable();
				string tableKey;
				foreach(ListViewItem item in fileList.Items) {
					tableKey = fullPath(item);
					if(!temp.ContainsKey(tableKey)) {
						temp.Add(tableKey, item);
					} else {
						fileList.Items.Remove(item);
					}
				}	
			}
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void supportFileTypesLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			SupportedFilesForm supports = new SupportedFilesForm();
			// Shown modally with this page as owner, and disposed once it closes.
			supports.ShowDialog(this);
			supports.Dispose();
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void backButton_Click(object sender, System.EventArgs e) {
			updateFaxData();
			Close();
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void nextButton_Click(object sender, System.EventArgs e) {
			// This page is hidden while FaxInfoForm is open. The shared data is saved before that
			// form is created.
			this.Hide();
			updateFaxData();
			FaxInfoForm faxInfo = new FaxInfoForm();
			faxInfo.ShowDialog(this);
			// Runs after FaxInfoForm closes and ends this page whatever that form did.
			this.Close();
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void cancelButton_Click(object sender, System.EventArgs e) {
			// The list is saved on Cancel as well, so a later load of this page reads the same
			// files and duplicates setting.
			updateFaxData();
			Close();
		}
		//---------------------------------------------------------------------------
		//---------------------------------------------------------------------------
		private void removeFiles_Click(object sender, System.EventArgs e) {
			removeSelectedFiles();
		}
		#endregion

	}
}
