using System;
using SCPLib;

namespace Welveno.Dialogs.SendFax
{
	public class FileUploader
	{
		private String user;
		private String pass;
		private String host;
		private String[] srcFiles;
		private String[] destFiles;
		private MySCP scpClient;
		private int completeCount;

		/// <summary>
		/// Sends each file over port 22 one at a time, waiting for each transfer before starting
		/// the next. srcFiles and destFiles are paired by index and must have the same length.
		/// </summary>
		public void uploadFiles()
		{
			for(int i = 0; i < srcFiles.Length; i++)
			{
				scpClient.SendFile(host,22,user,pass,srcFiles[i],destFiles[i]);
				scpClient.WaitForComplete();
			}
		}

		public void cancel()
		{
			completeCount = srcFiles.Length;
		}

		private void OnSCPError(int i, string s)
		{
			//error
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
