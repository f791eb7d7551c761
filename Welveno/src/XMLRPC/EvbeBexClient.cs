/*
 * Sends the fax service's XML-RPC calls through a proxy that CookComputing.XmlRpc generates from
 * the IAlneNix interface. The constructor reads the singleton UserPreferences once: it points the
 * proxy at HostName and adds an HTTP Basic Authorization header built from ClientName and
 * ClientPassword, so later preference changes do not reach a client that is already built. Each
 * public method packs its arguments into an XmlRpcStruct under fixed member names and returns the
 * server's reply as is. The one exception is getTermsAndConditions, which turns a failure into a
 * reply. The account username and password travel inside each struct, separate from the client
 * credentials in the header.
 */
using System;
using CookComputing.XmlRpc;
using System.Text;
using Welveno.Preferences;

namespace Welveno.XMLRPC
{
	public class EvbeBexClient
	{
		/// <summary>
		/// Proxy shared by every method. The methods marked Synchronized lock this client object,
		/// and the rest take no lock.
		/// </summary>
		private IAlneNix rpcClient;
		private Welveno.Preferences.UserPreferences prefs;

		public EvbeBexClient()
		{
			// Calling instance() here loads the preferences from the registry if nothing has
			// loaded them yet.
			prefs = Welveno.Preferences.UserPreferences.instance();

			// add the authentication bit
			String authInfo = prefs.ClientName + ":" + prefs.ClientPassword;
			// Basic scheme: base64 of name:password in ASCII. For ClientName abc and
			// ClientPassword xyz, abc:xyz encodes to YWJjOnh5eg==. Characters outside ASCII become
			// '?' before encoding.
			String encodedAuthInfo = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(authInfo));
	

			// set up the xmlrpc client proxy
			rpcClient = (IAlneNix)XmlRpcProxyGen.Create(typeof(IAlneNix));
			rpcClient.Url = prefs.HostName;
			// Set once on the proxy, so every call below carries the same header.
			rpcClient.Headers.Add("Authorization", encodedAuthInfo);
		}

		/// <summary>
		/// Synchronized on an instance method locks this client, so the marked calls never overlap
		/// each other on the same object.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct prepareFax(String [] fileList)
		{
			XmlRpcStruct argument = new XmlRpcStruct();
			// Members are NumFiles, then File0 to File(n-1). For fileList {a.pdf, b.doc} and
			// ClientName abc the struct is NumFiles 2, File0 ~abc/a.pdf, File1 ~abc/b.doc. An
			// empty array sends only NumFiles 0, and a null one throws.
			argument.Add("NumFiles",fileList.Length);
			for(int i = 0; i < fileList.Length; i++ )
			{
				argument.Add("File" + i,"~" + this.prefs.ClientName + "/" + fileList[i]);
			}
		    return rpcClient.prepareFax(argument);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct [] getSupportedCountryList()
		{
			return rpcClient.getSupportedCountryList();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct sendFaxUsingSolveNixCredit(XmlRpcStruct args)
		{
			return rpcClient.sendFaxUsingSolveNixCredit(args);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct validateUser(String username, String password)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",username);
			arg.Add("Password",password);
			return rpcClient.validateUser(arg);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct getSolveNixCreditBalance(String username, String password)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",username);
			arg.Add("Password",password);
			return rpcClient.getSolveNixCreditBalance(arg);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct getTermsAndConditions()
		{
			XmlRpcStruct results;

			// Any exception, whether a network error or an error returned by the server, becomes a
			// reply with Status 0 and an Error text that starts with the exception message, so
			// callers test Status instead of catching.
			try
			{
				results = rpcClient.getTermsAndConditions();
			}
			catch (Exception e)
			{
				String msg = "An error occurred while attempting to load the fax service's terms and conditions - account creation is not possible at this time. " +
								"Please visit the fax service website at http://www.faxservice.example for support.";
				results = new XmlRpcStruct();
				results.Add("Status",0);
				results.Add("Error",e.Message + " - " + msg);
			}
			return results;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public XmlRpcStruct registerUser(String fullname, String username, String password,
			String email, String company, String phone, String fax, String referralMedium)
		{	
			// Uses the same Username and Password members as the other account calls, with the
			// profile fields added under their own names.
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Name",fullname);
			arg.Add("Username",username);
			arg.Add("Password",password);
			arg.Add("Email",email);
			arg.Add("ReferralMedium",referralMedium);
			// none are used yet
			arg.Add("PromoCode","");
			arg.Add("BusinessName",company);
			arg.Add("PrimaryPhone",phone);
			arg.Add("PrimaryFax",fax);

			return rpcClient.registerUser(arg);
		}

		/// <summary>
		/// This method and those after it lack the Synchronized attribute, so they can run at the
		/// same time as the marked ones on the same proxy.
		/// </summary>
		public XmlRpcStruct [] getSolveNixCreditPurchases()
		{
			return rpcClient.getSolveNixCreditPurchases();
		}

		public XmlRpcStruct preValidateCreditCardNumber(string cardNumber)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("CCNumber",cardNumber);
			return rpcClient.preValidateCreditCardNumber(arg);
		}

		public XmlRpcStruct purchaseSolveNixCredit(String user, String pass, int pId,
			String ccFName, String ccLName, String ccNumber, String ccExpDate,
			String address, String zipCode)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",user);
			arg.Add("Password",pass);
			// pId goes as an integer member; the card and address fields are passed through as
			// given.
			arg.Add("SolveNixCreditPurchaseId", pId);
			arg.Add("CCFName",ccFName);
			arg.Add("CCLName",ccLName);
			arg.Add("CCNumber",ccNumber);
			arg.Add("CCExpirationDate",ccExpDate);
			arg.Add("StreetAddress",address);
			arg.Add("ZipCode",zipCode);

			return rpcClient.purchaseSolveNixCredit(arg);
		}

		public XmlRpcStruct calculateFaxCost(String user, String pass, int countryCode,
			String faxNumber, String preparedFile)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",user);
			arg.Add("Password",pass);
			// countryCode is sent under the member name CountryId.
			arg.Add("CountryId",countryCode);
			arg.Add("FaxNumber",faxNumber);
			arg.Add("PreparedFile",preparedFile);

			return rpcClient.calculateFaxCost(arg);
		}

		public XmlRpcStruct getEvbeBexJob(String user, String pass, int faxJobId)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",faxJobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);

			return rpcClient.getEvbeBexJob(arg);
		}

		public XmlRpcStruct [] getFaxStatusCodes()
		{
			return rpcClient.getFaxStatusCodes();
		}

		public XmlRpcStruct [] getStatusCodes()
		{
			return rpcClient.getStatusCodes();
		}

		public XmlRpcStruct changeUserPassword(String username,String pass,
			String newPass, String confirmNewPass)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",username);
			arg.Add("Password", pass);
			arg.Add("NewPassword", newPass);
			arg.Add("ConfirmPassword",confirmNewPass);
			return rpcClient.changeUserPassword(arg);
		}

		public XmlRpcStruct updateUserInfo(string user, string pass,
			string name, string company, string email,
			string phone, string fax, bool disableAutoCoverPage)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("Name",name);
			arg.Add("BusinessName",company);
			// Email goes under UserEmail here, not Email as in registerUser.
			arg.Add("UserEmail",email);
			arg.Add("PrimaryPhone",phone);
			arg.Add("PrimaryFax",fax);
			// The flag is sent as the integer 1 or 0 rather than as an XML-RPC boolean.
			arg.Add("DisableAutoCoverPage",(disableAutoCoverPage) ? 1 : 0);
			
			return rpcClient.updateUserInfo(arg);
		}


		public XmlRpcStruct [] getMySentFaxes(String user, String pass)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("Username", user);
			arg.Add("Password", pass);
			return rpcClient.getMySentFaxes(arg);
		}

		public XmlRpcStruct requeueFaxAllowed(int jobId, String user, String pass, String senderEmail)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",jobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("SenderEmail", senderEmail);
			return rpcClient.requeueFaxAllowed(arg);
		}

		public XmlRpcStruct requeueFax(int jobId, String user, String pass, String senderEmail)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",jobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("SenderEmail", senderEmail);
			return rpcClient.requeueFax(arg);
		}

		/// <summary>
		/// The same remote call as the four-argument overload, with one extra FaxNumber member.
		/// </summary>
		public XmlRpcStruct requeueFax(int jobId, String user, String pass, String senderEmail, String faxNumber)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",jobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("SenderEmail", senderEmail);
			arg.Add("FaxNumber", faxNumber);
			return rpcClient.requeueFax(arg);
		}

		public XmlRpcStruct refundFaxAllowed(int jobId, String user, String pass, String senderEmail)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",jobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("SenderEmail", senderEmail);
			return rpcClient.refundFaxAllowed(arg);
		}

		public XmlRpcStruct refundFax(int jobId, String user, String pass, String senderEmail)
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			arg.Add("EvbeBexJobId",jobId);
			arg.Add("Username",user);
			arg.Add("Password",pass);
			arg.Add("SenderEmail", senderEmail);
			return rpcClient.refundFax(arg);
		}

		public XmlRpcStruct getSupportedFileExtensions()
		{
			return rpcClient.getSupportedFileExtensions();
		}

		public XmlRpcStruct getVersionInfo()
		{
			XmlRpcStruct arg = new XmlRpcStruct();
			// Fixed values, so this method always asks for the latest version of Welveno.
			arg.Add("ApplicationName", "Welveno");
			arg.Add("RequestedVersion", "LATEST");
			return this.rpcClient.getVersionInfo(arg);
		}
	}
}
