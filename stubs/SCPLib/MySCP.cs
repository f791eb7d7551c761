// Replacement for the SCP component (SCPLib.MySCP, a COM control that is not to be had here): it
// keeps the control's calls and events that FileUploader uses and hands each transfer to SSH.NET's
// ScpClient, which copies the file into the account's home folder.
using System;
using System.IO;
using System.Threading;
using Renci.SshNet;

namespace SCPLib
{
	public delegate void _IMySCPEvents_OnErrorEventHandler(int errorCode, string description);

	public delegate void _IMySCPEvents_OnProcessFileEventHandler(string fileName, int percent);

	public delegate void _IMySCPEvents_OnCompleteEventHandler();

	public class MySCP
	{
		public event _IMySCPEvents_OnErrorEventHandler OnError;
		public event _IMySCPEvents_OnProcessFileEventHandler OnProcessFile;
		public event _IMySCPEvents_OnCompleteEventHandler OnComplete;

		private Thread transfer;

		/// <summary>
		/// Starts sending the file and returns at once; WaitForComplete waits for the transfer.
		/// OnComplete is raised when the file is sent, OnError when the transfer fails.
		/// </summary>
		public void SendFile(string host, int port, string user, string pass, string srcFile, string destFile)
		{
			transfer = new Thread(delegate()
			{
				try
				{
					using (ScpClient client = new ScpClient(host, port, user, pass))
					{
						client.Uploading += delegate(object sender, Renci.SshNet.Common.ScpUploadEventArgs e)
						{
							if (OnProcessFile != null)
								OnProcessFile(e.Filename, e.Size == 0 ? 100 : (int)(e.Uploaded * 100 / e.Size));
						};
						client.Connect();
						client.Upload(new FileInfo(srcFile), destFile);
					}
					if (OnComplete != null)
						OnComplete();
				}
				catch (Exception e)
				{
					if (OnError != null)
						OnError(1, e.Message);
				}
			});
			transfer.Name = "SCP Transfer Thread";
			transfer.Start();
		}

		public void WaitForComplete()
		{
			if (transfer != null)
				transfer.Join();
		}
	}
}
