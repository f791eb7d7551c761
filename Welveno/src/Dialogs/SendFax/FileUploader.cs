using System;
using SCPLib;

namespace Welveno.Dialogs.SendFax
{
	public class FileUploader : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised once uploadFiles has sent every file, failed if the SCP control reported an error.
		/// </summary>
		public event FileUploaderEventHandler FileUploadComplete;

		private String user;
		private String pass;
		private String host;
		private String[] srcFiles;
		private String[] destFiles;
		private MySCP scpClient;
		private int completeCount;
		private String error;

		public FileUploader()
		{
			scpClient = new MySCP();
			scpClient.OnError += new _IMySCPEvents_OnErrorEventHandler(this.OnSCPError);
			scpClient.OnProcessFile += new _IMySCPEvents_OnProcessFileEventHandler(this.OnProcessFile);
			scpClient.OnComplete += new _IMySCPEvents_OnCompleteEventHandler(this.OnComplete);
		}

		public FileUploader(String user, String pass, String host, String[] srcFiles, String[] destFiles) : this()
		{
			this.user = user;
			this.pass = pass;
			this.host = host;
			this.srcFiles = srcFiles;
			this.destFiles = destFiles;
		}

		public String[] getRemoteFileNames()
		{
			return destFiles;
		}

		/// <summary>
		/// Sends each file over port 22 one at a time, waiting for each transfer before starting
		/// the next. srcFiles and destFiles are paired by index and must have the same length.
		/// An error or cancel() counts every file as done, so no later file is sent.
		/// </summary>
		public void uploadFiles()
		{
			for(int i = 0; i < srcFiles.Length && completeCount < srcFiles.Length; i++)
			{
				scpClient.SendFile(host,22,user,pass,srcFiles[i],destFiles[i]);
				scpClient.WaitForComplete();
			}
			if (FileUploadComplete != null)
			{
				FileUploadComplete(this, error == null, error == null ? "File(s) successfully uploaded" : error);
			}
		}

		public void cancel()
		{
			error = "The upload was cancelled";
			completeCount = srcFiles.Length;
		}

		private void OnSCPError(int i, string s)
		{
			//error
			error = s;
			completeCount = srcFiles.Length;
		}

		private void OnProcessFile(string file, int percent)
		{
			//process file
		}

		private void OnComplete()
		{
			//whole job completed
			completeCount ++;
		}
	}
}
