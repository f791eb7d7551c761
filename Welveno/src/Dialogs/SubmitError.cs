using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mail;
using Welveno.Preferences;

namespace Welveno.Dialogs {
	/// <summary>
	/// Sends error reports by mail or as a form post. Every failure is written to the console and
	/// swallowed, so callers never see an exception from here.
	/// </summary>
	public class SubmitError {

		private static void SendWelvenoError(string subject, string message) {

			MailMessage msg = new MailMessage();
			msg.BodyFormat = MailFormat.Text;

			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = "mail.faxproduct.example";
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = 25;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = "bugs@faxproduct.example";
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = "SMTP_PASSWORD_PLACEHOLDER";
			
			msg.Priority = MailPriority.High;
			msg.From = "Welveno Bugs <bugs@faxproduct.example>";
			msg.Subject = subject;
			// The preference dump comes first with no separator. SubmitBug puts the message first,
			// then a line break, then the dump.
			msg.Body = UserPreferences.instance().toString() + message;
			msg.To = "Welveno Bug Reporting<bugreports@faxproduct.example>";

			// SmtpServer is static, so this sets the server for every SmtpMail send in the
			// process.
			SmtpMail.SmtpServer = "mail.faxproduct.example";
            
			try {
				SmtpMail.Send(msg);
			}catch(Exception e) {
				Console.Out.WriteLine(e);
			}
		}

		private static void SendXMLRPCError(string subject, string message) {

			MailMessage msg = new MailMessage();
			msg.BodyFormat = MailFormat.Text;

			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = "mail.faxproduct.example";
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = 25;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = "bugs@faxproduct.example";
			msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = "SMTP_PASSWORD_PLACEHOLDER";
			
			msg.Priority = MailPriority.High;
			msg.From = "Welveno Bugs <bugs@faxproduct.example>";
			msg.Subject = subject;
			msg.Body = UserPreferences.instance().toString() + message;
			msg.To = "Welveno Bugs <bugs@faxproduct.example>";

			SmtpMail.SmtpServer = "mail.faxproduct.example";
			try {
				SmtpMail.Send(msg);
			}catch(Exception e) {
				Console.Out.WriteLine(e);
			}
		}

		public static void SubmitBug(string title, string message) {
			HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://bugzilla.devshop.example/post_bug.cgi?");
			req.Method = "POST";

			UserPreferences up = UserPreferences.instance();

			// Only short_desc and comment come from callers, and both are URL-encoded, so an '&'
			// or '=' in a title or message can't split the form.
			string postData = "product=Welveno&";
			postData += "Bugzilla_login=reporter@devshop.example&";
			postData += "Bugzilla_password=BUGZILLA_PASSWORD_PLACEHOLDER&";
			postData += "bug_file_loc=&";
			postData += "version=1.0 alpha&";
			postData += "component=General&";
			postData += "rep_platform=All&";
			postData += "op_sys=All&";
			postData += "priority=P2&";
			postData += "bug_severity=normal&";
			postData += "bug_status=NEW&";
			postData += "assigned_to=&";
			postData += "short_desc=" + HttpUtility.UrlEncode(title) + "&";
			postData += "comment="+HttpUtility.UrlEncode(message + "\r\n" + UserPreferences.instance().toString()) + "&";
			postData += "form_name=enter_bug&";

			//We need to convert the string into a byte array. 
			byte[] postBytes = Encoding.UTF8.GetBytes(postData); 
 
			//Now we need to specify the content type of the request. 
			req.ContentType = "application/x-www-form-urlencoded"; 
 
			//...and the length of the content that we're sending. 
			req.ContentLength = postBytes.Length; 
 
			// GetResponse throws WebException for error statuses as well as network failures, so
			// both end in the catch below.
			try {
				Stream reqStrm = req.GetRequestStream();
 
				//Sends the data we uploaded to the server (requires you to import System.IO) 
				reqStrm.Write(postBytes, 0, postBytes.Length);
 
				//Always close the stream to prevent leaking resources.
				reqStrm.Close();
 
				//Now we need to get the response from the server. 
				HttpWebResponse res = (HttpWebResponse)req.GetResponse();
				Console.WriteLine(res.StatusDescription);
 
				// The request stream is already closed, so the variable is reused for the response
				// stream.
				reqStrm = res.GetResponseStream();
				StreamReader  reader = new StreamReader (reqStrm);
        
				// The body is read to the end and discarded. Only the status description is
				// written out.
				reader.ReadToEnd();
 
				//Clean up :) 
				reader.Close(); 
				reqStrm.Close(); 
				res.Close();
			}catch(Exception e) {
				// A report that can't be sent is written out, as the mail senders above do, so
				// the error path that reports goes on.
				Console.Out.WriteLine(e);
			}

		}
	}
}
