namespace Welveno.Dialogs.SendFax
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary> 
	/// This class extends the UserControl class and provides a mechanism to convert
	/// a set of uploaded documents into fax format.
	/// </summary>
	public class FileConvertor : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised once per conversion, on the control's thread, with the outcome and a message for
		/// the user.
		/// </summary>
		public event FileConvertorEventHandler FileConvertionComplete;

		private System.ComponentModel.Container components = null;
		
		private bool converting = false;

		private string[] remoteFiles = null;
		private Label statusLabel;


		/// <summary>
		/// The default constructor.
		/// Initializes the default display settings for this class.
		/// </summary>
		public FileConvertor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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

		/// <summary>
		/// Initializes and runs a seperate thread for converting a set of uploaded documents into
		/// fax format.
		/// </summary>
		/// <param name="remoteFiles">
		/// The set of files to be converted to fax format
		/// </param>
		public void convertFiles(string[] remoteFiles)
		{
			// Kept in a field because the thread start delegate takes no arguments; the call
			// returns at once.
			this.remoteFiles = remoteFiles;

			Thread convertThread = new Thread(new ThreadStart(this.convert));
			convertThread.Name = "File Convertion Thread";
			convertThread.Start();
		}

		/// <summary>
		/// Contains the actual logic for marshalling a remote call to convert a set
		/// of uploaded documents to fax format.
		/// </summary>
		private void convert()
		{
			// Set before the progress thread starts, otherwise its loop could see false and end
			// straight away.
			converting = true;

			Thread progressThread = new Thread(new ThreadStart(this.updateProgressLabel));
			progressThread.Name = "Convertion Status Update Thread";
			progressThread.Start();

			XMLRPC.EvbeBexClient client = new Welveno.XMLRPC.EvbeBexClient();

			CookComputing.XmlRpc.XmlRpcStruct result = null;
			try
			{
				result = client.prepareFax(this.remoteFiles);
			}
			catch (Exception)
			{
				// A call that throws leaves result null, a failed conversion below; the label
				// loop still ends.
			}

			// Clearing the flag ends the label loop within one one-second tick. Join waits for it,
			// so "Convertion complete" is shown before the event fires.
			converting = false;
			progressThread.Join();

			// Only a Status of 1 counts as success; a null result or any other status is reported
			// as a failure.
			if (result != null && Convert.ToInt32(result["Status"]) == 1)
			{
				Datatypes.PreparedFaxInfo info = new Welveno.Datatypes.PreparedFaxInfo(result);
				
				FaxData.instance().PreparedFaxInfo = info;

				if (this.FileConvertionComplete != null)
				{
					MainApplicationUI.onControlThread(this, delegate() { this.FileConvertionComplete(this, true, "File(s) successfully converted"); });

				}
			}
			else
			{
				if (this.FileConvertionComplete != null)
				{
					MainApplicationUI.onControlThread(this, delegate() { this.FileConvertionComplete(this, false, result != null ? (string)result["Error"] : "File conversion failed"); });
				}
			}



		}

		/// <summary>
		/// Runs in it's own thread and continuously updates the display label
		/// with a status, on the control's thread.
		/// </summary>
		private void updateProgressLabel()
		{
			MainApplicationUI.onControlThread(this, delegate() { this.statusLabel.Text = "Converting document(s) to fax format"; });
			string[] progressText = { ".", "...", "......", ".........", ".............", "................." };
			
			int index = 0;			
			while (converting)
			{
				// Cycles through the six dot strings, so the seventh tick shows one dot again.
				if (index == progressText.Length)
				{
					index = 0;
				}
				MainApplicationUI.onControlThread(this, delegate()
				{
					this.statusLabel.Text = "Converting document " + (progressText[index++]);
					this.Refresh();
				});
				
				System.Threading.Thread.Sleep(1000);
			}
			MainApplicationUI.onControlThread(this, delegate() { this.statusLabel.Text = "Convertion complete"; });
		}


		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// statusLabel
			// 
			this.statusLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusLabel.Location = new System.Drawing.Point(0, 0);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(368, 24);
			this.statusLabel.TabIndex = 0;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FileConvertor
			// 
			this.Controls.Add(this.statusLabel);
			this.Name = "FileConvertor";
			this.Size = new System.Drawing.Size(368, 24);
			this.ResumeLayout(false);

		}
	}

	public delegate void FileConvertorEventHandler(object source, bool success, string message);

	public delegate void FileUploaderEventHandler(object source, bool success, string message);
}
