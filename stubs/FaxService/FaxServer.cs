// Stand-in for the online fax service that Welveno talks XML-RPC to (the AlneNix/... and EvbeBex/...
// methods), and for the bug tracker that SubmitError posts to (post_bug.cgi). It answers on
// http://+:80/ and keeps accounts, balances, prepared files, fax jobs and bug reports in memory.
// No fax line and no billing service exist here: a job's outcome follows from its number (fewer
// than seven digits can't be dialled), and card payments are declined unless a test's own call
// sets PaymentsApproved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using CookComputing.XmlRpc;
using Welveno.Preferences;

namespace FaxService
{
	public class Account
	{
		public string Username;
		public string Password;
		public string Name;
		public string Email;
		public string BusinessName;
		public string PrimaryPhone;
		public string PrimaryFax;
		public bool DisableAutoCoverPage;
		public double Balance;
	}

	public class FaxJob
	{
		public int Id;
		public string Username;
		public string DateCreated;
		public string LastUpdated;
		public string ReceiverName;
		public int CountryId;
		public string FaxNumber;
		public string Subject;
		public string SenderEmail;
		public string ReceiverEmail;
		public string CoverPageComments;
		public string PreparedFile;
		public int Pages;
		public double Price;
		public string FaxStatusId;
		public int TimesQueued;
		public int DialsAttempted;
	}

	public class BugReport
	{
		public int Id;
		public string Product;
		public string Summary;
		public string Comment;
	}

	public class FaxServer
	{
		public const string Url = "http://localhost";
		private const int LinesPerPage = 60;
		private const int DialsMax = 3;

		/// <summary>
		/// The version getVersionInfo names for Welveno.
		/// </summary>
		public string LatestVersion = "2.1";

		/// <summary>
		/// Card payments are a billing service: declined unless a test sets this.
		/// </summary>
		public bool PaymentsApproved;

		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		public readonly List<FaxJob> Jobs = new List<FaxJob>();
		public readonly List<BugReport> Bugs = new List<BugReport>();

		private readonly Dictionary<string, int> preparedPages = new Dictionary<string, int>();
		private readonly string preparedFolder = Path.Combine(Path.GetTempPath(), "faxservice-prepared");
		private HttpListener listener;

		// CountryId, Country, CountryCode, price per page; a price below zero is a country not served
		private static readonly object[][] countries = new object[][]
		{
			new object[] { 1, "United States", 1, 0.10 },
			new object[] { 2, "United Kingdom", 44, 0.12 },
			new object[] { 3, "Australia", 61, 0.15 },
			new object[] { 4, "Antarctica", 672, -1.0 }
		};

		// SolveNixCreditPurchaseId, USDAmount, USDBonus
		private static readonly object[][] creditPurchases = new object[][]
		{
			new object[] { 1, 10.0, 0.0 },
			new object[] { 2, 25.0, 2.5 },
			new object[] { 3, 50.0, 7.5 }
		};

		// FaxStatusId, Description
		private static readonly string[][] faxStatuses = new string[][]
		{
			new string[] { "S", "Sent" },
			new string[] { "F", "Failed" },
			new string[] { "R", "Refunded" }
		};

		public static void Main(string[] args)
		{
			FaxServer server = new FaxServer();
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--latest-version")
					server.LatestVersion = args[i + 1];
			}
			server.Start();
			Console.WriteLine("Fax service stand-in listening on " + Url + " (latest Welveno version " + server.LatestVersion + ")");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Points Welveno's hostname setting at this server and starts answering.
		/// </summary>
		public void Start()
		{
			UserPreferences preferences = UserPreferences.instance();
			preferences.HostName = Url;
			preferences.save();
			// Mono writes registry changes out a few seconds later; a Welveno started now must read this one
			Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Welveno").OpenSubKey("Settings").Flush();

			Directory.CreateDirectory(preparedFolder);
			listener = new HttpListener();
			listener.Prefixes.Add("http://+:80/");
			listener.Start();
			Thread thread = new Thread(new ThreadStart(this.serve));
			thread.Name = "Fax Service Thread";
			thread.IsBackground = true;
			thread.Start();
		}

		private void serve()
		{
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					lock (this)
					{
						handle(context);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		private void handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string reply;
			string contentType = "text/xml";
			if (request.RawUrl.Contains("post_bug.cgi"))
			{
				reply = postBug(new StreamReader(request.InputStream).ReadToEnd());
				contentType = "text/html";
			}
			else if (request.HttpMethod == "GET")
			{
				string file = Path.Combine(preparedFolder, Path.GetFileName(request.Url.AbsolutePath));
				if (!request.Url.AbsolutePath.StartsWith("/prepared/") || !File.Exists(file))
				{
					context.Response.StatusCode = 404;
					return;
				}
				reply = File.ReadAllText(file);
				contentType = "text/plain";
			}
			else
			{
				string methodName;
				object[] args = XmlRpcSerializer.DeserializeRequest(request.InputStream, out methodName);
				Console.WriteLine("XML-RPC call " + methodName);
				try
				{
					reply = XmlRpcSerializer.SerializeResponse(call(methodName, args.Length > 0 ? (XmlRpcStruct)args[0] : null));
				}
				catch (Exception e)
				{
					reply = XmlRpcSerializer.SerializeFault(1, e.Message);
				}
			}
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		private object call(string methodName, XmlRpcStruct args)
		{
			switch (methodName)
			{
				case "AlneNix/getVersionInfo": return getVersionInfo(args);
				case "AlneNix/getTermsAndConditions": return getTermsAndConditions();
				case "EvbeBex/registerUser": return registerUser(args);
				case "AlneNix/updateUserInfo": return updateUserInfo(args);
				case "AlneNix/changeUserPassword": return changeUserPassword(args);
				case "EvbeBex/getSupportedCountries": return getSupportedCountries();
				case "EvbeBex/getSupportedFileExtensions": return getSupportedFileExtensions();
				case "EvbeBex/getSolveNixCreditPurchases": return getSolveNixCreditPurchases();
				case "EvbeBex/getSolveNixCreditBalance": return getSolveNixCreditBalance(args);
				case "EvbeBex/purchaseSolveNixCredit": return purchaseSolveNixCredit(args);
				case "EvbeBex/prepareFax": return prepareFax(args);
				case "EvbeBex/calculateFaxCost": return calculateFaxCost(args);
				case "EvbeBex/sendFaxUsingSolveNixCredit": return sendFaxUsingSolveNixCredit(args);
				case "EvbeBex/getFaxStatusCodes": return getFaxStatusCodes();
				case "EvbeBex/getMySentFaxes": return getMySentFaxes(args);
				case "EvbeBex/getEvbeBexJob": return getEvbeBexJob(args);
				case "EvbeBex/requeueFax": return requeueFax(args);
				case "EvbeBex/refundFax": return refundFax(args);
				default: throw new Exception("Unknown method " + methodName);
			}
		}

		#region Replies
		private static XmlRpcStruct ok()
		{
			XmlRpcStruct reply = new XmlRpcStruct();
			reply.Add("Status", 1);
			return reply;
		}

		private static XmlRpcStruct error(string message)
		{
			XmlRpcStruct reply = new XmlRpcStruct();
			reply.Add("Status", 0);
			reply.Add("Error", message);
			return reply;
		}

		private Account login(XmlRpcStruct args)
		{
			Account account;
			if (Accounts.TryGetValue((string)args["Username"], out account) && account.Password == (string)args["Password"])
				return account;
			return null;
		}

		private static XmlRpcStruct loginFailed()
		{
			return error("Invalid username or password");
		}
		#endregion

		#region Application and account
		private XmlRpcStruct getVersionInfo(XmlRpcStruct args)
		{
			if ((string)args["ApplicationName"] != "Welveno")
				return error("Unknown application " + args["ApplicationName"]);
			XmlRpcStruct reply = ok();
			reply.Add("Version", LatestVersion);
			reply.Add("HTTPDownload", Url + "/download/Welveno-" + LatestVersion + ".exe");
			return reply;
		}

		private XmlRpcStruct getTermsAndConditions()
		{
			XmlRpcStruct reply = ok();
			reply.Add("TandC", "SolveNix Nice Terms and Conditions\r\n\r\n1. Faxes are charged per page from your SolveNix Credit.\r\n" +
				"2. A fax that cannot be delivered may be resent or refunded.\r\n3. SolveNix Credit is not refundable as cash.");
			return reply;
		}

		private XmlRpcStruct registerUser(XmlRpcStruct args)
		{
			foreach (string field in new string[] { "Name", "Username", "Password", "Email" })
			{
				if (((string)args[field]).Trim().Length == 0)
					return error(field + " is required");
			}
			string username = (string)args["Username"];
			if (Accounts.ContainsKey(username))
				return error("The username " + username + " is already taken");

			Account account = new Account();
			account.Username = username;
			account.Password = (string)args["Password"];
			account.Name = (string)args["Name"];
			account.Email = (string)args["Email"];
			account.BusinessName = (string)args["BusinessName"];
			account.PrimaryPhone = (string)args["PrimaryPhone"];
			account.PrimaryFax = (string)args["PrimaryFax"];
			Accounts.Add(username, account);
			return ok();
		}

		private XmlRpcStruct updateUserInfo(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			account.Name = (string)args["Name"];
			account.BusinessName = (string)args["BusinessName"];
			account.Email = (string)args["UserEmail"];
			account.PrimaryPhone = (string)args["PrimaryPhone"];
			account.PrimaryFax = (string)args["PrimaryFax"];
			account.DisableAutoCoverPage = Convert.ToBoolean(args["DisableAutoCoverPage"]);
			return ok();
		}

		private XmlRpcStruct changeUserPassword(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return error("The current password is not correct");
			if ((string)args["NewPassword"] != (string)args["ConfirmPassword"])
				return error("The new passwords do not match");
			account.Password = (string)args["NewPassword"];
			return ok();
		}
		#endregion

		#region Lists
		private XmlRpcStruct[] getSupportedCountries()
		{
			XmlRpcStruct[] reply = new XmlRpcStruct[countries.Length];
			for (int i = 0; i < countries.Length; i++)
			{
				reply[i] = (double)countries[i][3] < 0 ? error("Faxes to " + countries[i][1] + " are not served") : ok();
				reply[i].Add("CountryId", countries[i][0]);
				reply[i].Add("Country", countries[i][1]);
				reply[i].Add("CountryCode", countries[i][2]);
			}
			return reply;
		}

		private XmlRpcStruct getSupportedFileExtensions()
		{
			XmlRpcStruct reply = ok();
			reply.Add("ConversionExtensions", new string[] { "txt" });
			reply.Add("PreferredExtensions", new string[] { "pdf" });
			return reply;
		}

		private XmlRpcStruct[] getSolveNixCreditPurchases()
		{
			XmlRpcStruct[] reply = new XmlRpcStruct[creditPurchases.Length];
			for (int i = 0; i < creditPurchases.Length; i++)
			{
				reply[i] = ok();
				reply[i].Add("SolveNixCreditPurchaseId", creditPurchases[i][0]);
				reply[i].Add("USDAmount", creditPurchases[i][1]);
				reply[i].Add("USDBonus", creditPurchases[i][2]);
			}
			return reply;
		}

		private XmlRpcStruct[] getFaxStatusCodes()
		{
			XmlRpcStruct[] reply = new XmlRpcStruct[faxStatuses.Length];
			for (int i = 0; i < faxStatuses.Length; i++)
			{
				reply[i] = ok();
				reply[i].Add("FaxStatusId", faxStatuses[i][0]);
				reply[i].Add("Description", faxStatuses[i][1]);
			}
			return reply;
		}
		#endregion

		#region Credit
		private XmlRpcStruct getSolveNixCreditBalance(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			XmlRpcStruct reply = ok();
			reply.Add("USDBalance", account.Balance);
			return reply;
		}

		private XmlRpcStruct purchaseSolveNixCredit(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			object[] purchase = Array.Find(creditPurchases, delegate(object[] p) { return p[0].Equals(args["SolveNixCreditPurchaseId"]); });
			if (purchase == null)
				return error("Unknown SolveNix Credit purchase");
			if (!PaymentsApproved)
				return error("The card payment was declined by the billing service");
			account.Balance += (double)purchase[1] + (double)purchase[2];
			return getSolveNixCreditBalance(args);
		}
		#endregion

		#region Faxes
		/// <summary>
		/// Each File is ~account/name, a file uploaded by SCP into that account's home folder.
		/// </summary>
		private XmlRpcStruct prepareFax(XmlRpcStruct args)
		{
			int numFiles = (int)args["NumFiles"];
			StringBuilder contents = new StringBuilder();
			int pages = 0;
			for (int i = 0; i < numFiles; i++)
			{
				string remote = (string)args["File" + i];
				Match match = Regex.Match(remote, "^~([^/]+)/(.+)$");
				string path = match.Success ? Path.Combine(homeFolder(match.Groups[1].Value), match.Groups[2].Value) : remote;
				if (!File.Exists(path))
					return error("The file " + remote + " was not uploaded");
				int filePages = countPages(path);
				if (filePages == 0)
					return error("The pages of " + remote + " can't be counted");
				pages += filePages;
				contents.Append(match.Groups[2].Value).Append(": ").Append(filePages).Append(" page(s)\n");
			}

			string preparedFile = "prepared_" + Guid.NewGuid().ToString("N") + ".txt";
			File.WriteAllText(Path.Combine(preparedFolder, preparedFile), contents.Append("Total: ").Append(pages).Append(" page(s)\n").ToString());
			preparedPages.Add(preparedFile, pages);

			XmlRpcStruct reply = ok();
			reply.Add("PreparedFile", preparedFile);
			reply.Add("HTTPPreparedFile", Url + "/prepared/" + preparedFile);
			return reply;
		}

		private static string homeFolder(string account)
		{
			foreach (string line in File.ReadAllLines("/etc/passwd"))
			{
				string[] fields = line.Split(':');
				if (fields[0] == account)
					return fields[5];
			}
			return "/home/" + account;
		}

		/// <summary>
		/// A pdf has one page object a page; a txt file has LinesPerPage lines a page. 0: can't count.
		/// </summary>
		private static int countPages(string path)
		{
			switch (Path.GetExtension(path).ToLower())
			{
				case ".pdf":
					return Regex.Matches(File.ReadAllText(path, Encoding.GetEncoding("ISO-8859-1")), @"/Type\s*/Page(?![A-Za-z])").Count;
				case ".txt":
					return Math.Max(1, (File.ReadAllLines(path).Length + LinesPerPage - 1) / LinesPerPage);
				default:
					return 0;
			}
		}

		private static object[] country(object countryId)
		{
			return Array.Find(countries, delegate(object[] c) { return c[0].Equals(countryId) && (double)c[3] >= 0; });
		}

		private XmlRpcStruct calculateFaxCost(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			return cost(args, (string)args["PreparedFile"]);
		}

		/// <summary>
		/// Prices a prepared file for a country, or gives the error.
		/// </summary>
		private XmlRpcStruct cost(XmlRpcStruct args, string preparedFile)
		{
			object[] destination = country(args["CountryId"]);
			if (destination == null)
				return error("Faxes to this country are not served");
			if (preparedFile == null || !preparedPages.ContainsKey(preparedFile))
				return error("Unknown prepared file " + preparedFile);
			XmlRpcStruct reply = ok();
			reply.Add("PreparedFile", preparedFile);
			reply.Add("HTTPPreparedFile", Url + "/prepared/" + preparedFile);
			reply.Add("PagesUploaded", preparedPages[preparedFile]);
			reply.Add("USDPrice", preparedPages[preparedFile] * (double)destination[3]);
			return reply;
		}

		private XmlRpcStruct sendFaxUsingSolveNixCredit(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			XmlRpcStruct price = cost(args, (string)args["PreviewFile"]);
			if ((int)price["Status"] == 0)
				return price;
			double usdPrice = (double)price["USDPrice"];
			if (account.Balance < usdPrice)
				return error("Insufficient SolveNix Credit to send this fax");

			account.Balance -= usdPrice;
			FaxJob job = new FaxJob();
			job.Id = Jobs.Count + 1;
			job.Username = account.Username;
			job.DateCreated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			job.ReceiverName = (string)args["ReceiverName"];
			job.CountryId = (int)args["CountryId"];
			job.FaxNumber = (string)args["FaxNumber"];
			job.Subject = (string)args["Subject"];
			job.SenderEmail = (string)args["SenderEmail"];
			job.ReceiverEmail = (string)args["ReceiverEmail"];
			job.CoverPageComments = (string)args["CoverPageComments"];
			job.PreparedFile = (string)args["PreviewFile"];
			job.Pages = (int)price["PagesUploaded"];
			job.Price = usdPrice;
			Jobs.Add(job);
			dial(job);

			XmlRpcStruct reply = ok();
			reply.Add("EvbeBexJobId", job.Id);
			return reply;
		}

		/// <summary>
		/// No fax line exists here: a number of fewer than seven digits can't be dialled and fails
		/// after every dial; any other is sent on the first.
		/// </summary>
		private static void dial(FaxJob job)
		{
			job.TimesQueued++;
			bool dialable = Regex.Replace(job.FaxNumber, "[^0-9]", "").Length >= 7;
			job.DialsAttempted = dialable ? 1 : DialsMax;
			job.FaxStatusId = dialable ? "S" : "F";
			job.LastUpdated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		private static string statusDescription(string faxStatusId)
		{
			return Array.Find(faxStatuses, delegate(string[] s) { return s[0] == faxStatusId; })[1];
		}

		private XmlRpcStruct[] getMySentFaxes(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return new XmlRpcStruct[] { loginFailed() };
			List<XmlRpcStruct> faxes = new List<XmlRpcStruct>();
			foreach (FaxJob job in Jobs.FindAll(delegate(FaxJob j) { return j.Username == account.Username; }))
			{
				XmlRpcStruct fax = ok();
				fax.Add("EvbeBexJobId", job.Id);
				fax.Add("Date", job.DateCreated);
				fax.Add("ReceiverName", job.ReceiverName);
				fax.Add("FaxNumber", job.FaxNumber);
				fax.Add("CountryId", job.CountryId);
				fax.Add("Subject", job.Subject);
				fax.Add("FaxStatusId", job.FaxStatusId);
				fax.Add("FaxStatusDescription", statusDescription(job.FaxStatusId));
				fax.Add("RefundFaxAllowed", job.FaxStatusId == "F" ? 1 : 0);
				fax.Add("RequeueFaxAllowed", job.FaxStatusId == "F" ? 1 : 0);
				faxes.Add(fax);
			}
			if (faxes.Count == 0)
				faxes.Add(ok());
			return faxes.ToArray();
		}

		/// <summary>
		/// The caller's own job, or null.
		/// </summary>
		private FaxJob findJob(XmlRpcStruct args, Account account)
		{
			return Jobs.Find(delegate(FaxJob j) { return j.Id.Equals(args["EvbeBexJobId"]) && j.Username == account.Username; });
		}

		private XmlRpcStruct getEvbeBexJob(XmlRpcStruct args)
		{
			Account account = login(args);
			if (account == null)
				return loginFailed();
			FaxJob job = findJob(args, account);
			if (job == null)
				return error("Unknown fax job " + args["EvbeBexJobId"]);

			XmlRpcStruct reply = ok();
			reply.Add("StatusId", 1);
			reply.Add("DateCreated", job.DateCreated);
			reply.Add("LastUpdated", job.LastUpdated);
			reply.Add("ReceiverName", job.ReceiverName);
			reply.Add("CountryId", job.CountryId);
			reply.Add("FaxNumber", job.FaxNumber);
			reply.Add("Subject", job.Subject);
			reply.Add("SenderEmail", job.SenderEmail);
			reply.Add("ReceiverEmail", job.ReceiverEmail);
			reply.Add("CoverPageComments", job.CoverPageComments);
			reply.Add("Notified", job.FaxStatusId == "S" && job.ReceiverEmail.Length > 0 ? 1 : 0);
			reply.Add("HTTPFile", Url + "/prepared/" + job.PreparedFile);
			reply.Add("USDPricePaid", job.Price);
			reply.Add("PagesUploaded", job.Pages);
			reply.Add("PagesSent", job.FaxStatusId == "S" ? job.Pages : 0);
			reply.Add("PagesTotal", job.Pages);
			reply.Add("TimesQueued", job.TimesQueued);
			reply.Add("DialsAttempted", job.DialsAttempted);
			reply.Add("DialsMax", DialsMax);
			reply.Add("FaxStatusId", job.FaxStatusId);
			reply.Add("FaxStatusDescription", statusDescription(job.FaxStatusId));
			reply.Add("FaxStatusMsg", job.FaxStatusId == "F" ? "The number could not be dialled" : "");
			return reply;
		}

		/// <summary>
		/// Finds the caller's failed job for a resend or a refund, or gives the error.
		/// </summary>
		private XmlRpcStruct failedJob(XmlRpcStruct args, out FaxJob job)
		{
			job = null;
			Account account = login(args);
			if (account == null)
				return loginFailed();
			job = findJob(args, account);
			if (job == null || job.FaxStatusId != "F")
				return error("This fax can't be resent or refunded");
			return null;
		}

		private XmlRpcStruct requeueFax(XmlRpcStruct args)
		{
			FaxJob job;
			XmlRpcStruct failed = failedJob(args, out job);
			if (failed != null)
				return failed;
			if (args.ContainsKey("FaxNumber"))
				job.FaxNumber = (string)args["FaxNumber"];
			dial(job);
			return ok();
		}

		private XmlRpcStruct refundFax(XmlRpcStruct args)
		{
			FaxJob job;
			XmlRpcStruct failed = failedJob(args, out job);
			if (failed != null)
				return failed;
			Accounts[job.Username].Balance += job.Price;
			job.FaxStatusId = "R";
			job.LastUpdated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			return ok();
		}
		#endregion

		/// <summary>
		/// Records a bug posted as SubmitError.SubmitBug does, and answers as the tracker does.
		/// </summary>
		private string postBug(string form)
		{
			// Any form is accepted, and only product, short_desc and comment are kept; a missing
			// field is stored as null. A real Bugzilla post_bug.cgi also requires fields such as
			// component and version and rejects a form without them.
			NameValueCollection fields = HttpUtility.ParseQueryString(form);
			BugReport bug = new BugReport();
			bug.Id = Bugs.Count + 1;
			bug.Product = fields["product"];
			bug.Summary = fields["short_desc"];
			bug.Comment = fields["comment"];
			Bugs.Add(bug);
			Console.WriteLine("Bug " + bug.Id + " recorded: " + bug.Summary);
			return "<html><head><title>Bug " + bug.Id + " Submitted</title></head><body>Bug " + bug.Id + " has been added to the database</body></html>";
		}
	}
}
