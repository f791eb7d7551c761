/*
 * Checks, one at a time, the rules the jobs in JobTests rest on. These cover how settings are
 * stored in the registry, how service replies in an XmlRpcStruct are read into the client's types,
 * and how the account and file forms validate input. They also cover the error paths when the
 * service refuses a request or a host can't be reached. The class shares the same singletons and
 * test server as JobTests, so it sits in the same xUnit collection and reuses that class's
 * helpers. Most failure tests check the message box text collected by Support.AnswerMessageBoxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using FaxService;
using Microsoft.Win32;
using Welveno.Datatypes;
using Welveno.Dialogs;
using Welveno.Dialogs.CreateNewAccount;
using Welveno.Dialogs.SendFax;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

namespace Welveno.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the jobs rest on.
	/// </summary>
	[Collection("Welveno")]
	public class RuleTests
	{
		[Fact]
		public void SettingsComeBackFromTheRegistryWithTheLoginEncrypted()
		{
			Support.NewAccount(0);
			UserPreferences preferences = UserPreferences.instance();
			preferences.UseDefaultCountry = true;
			preferences.DefaultCountryIndex = 2;
			preferences.DisableAutoCoverPage = true;
			preferences.TopUpAmountIndex = 1;
			preferences.BillingZipCode = "90210";
			preferences.LastUpdateCheck = new DateTime(2026, 1, 2, 3, 4, 5);
			preferences.save();

			// The raw values are read straight from HKLM\SOFTWARE\Welveno\Settings, bypassing
			// UserPreferences.
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Welveno").OpenSubKey("Settings");
			byte[] storedUsername = (byte[])key.GetValue("username");
			Assert.NotEqual(System.Text.Encoding.ASCII.GetBytes(preferences.Username), storedUsername);
			// The stored username differs from its ASCII bytes and comes in whole 8-byte blocks.
			Assert.Equal(0, storedUsername.Length % 8);

			UserPreferences reloaded = UserPreferences.instance();
			// reload re-reads the registry, so the values below are the ones that round-tripped
			// through storage.
			reloaded.reload();
			Assert.Equal(preferences.Username, reloaded.Username);
			Assert.Equal("secret", reloaded.Password);

			// a login with characters above 255 is kept too
			preferences.Password = "s\u20acret";
			preferences.save();
			reloaded.reload();
			Assert.Equal("s\u20acret", reloaded.Password);
			// The client name and password, the alternate email flag and the 30-day check interval
			// were never set here, so they come back at their stored defaults.
			Assert.Equal("CLIENT_NAME", reloaded.ClientName);
			Assert.Equal("CLIENT_PASSWORD", reloaded.ClientPassword);
			Assert.True(reloaded.UseDefaultCountry);
			Assert.Equal(2, reloaded.DefaultCountryIndex);
			Assert.True(reloaded.DisableAutoCoverPage);
			Assert.False(reloaded.UseAltEmailAdddress);
			Assert.Equal(1, reloaded.TopUpAmountIndex);
			Assert.Equal("90210", reloaded.BillingZipCode);
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), reloaded.LastUpdateCheck);
			Assert.Equal(30, reloaded.UpdateCheckInterval);
		}

		[Fact]
		public void ChangePasswordKeepsThePasswordWhenTheServiceRefuses()
		{
			Account account = Support.NewAccount(0);
			// The account's real old password is "secret", so the wrong one entered here must be
			// refused by the service.
			ChangePasswordForm form = new ChangePasswordForm();
			Support.Field<TextBox>(form, "oldPassTextbox").Text = "wrong";
			Support.Field<TextBox>(form, "newPassTextbox").Text = "newsecret";
			Support.Field<TextBox>(form, "confirmPassTextbox").Text = "newsecret";

			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.Click(form, "changeButton_Click");

			Assert.Contains("not correct", boxes[0]);
			Assert.Equal("secret", account.Password);
			// Neither the server account nor the saved login changes after a refusal.
			Assert.Equal("secret", UserPreferences.instance().Password);
		}

		[Fact]
		public void RepliesWithStatusZeroGiveTheErrorAndLeaveThePayload()
		{
			XmlRpcStruct reply = new XmlRpcStruct();
			reply.Add("Status", 0);
			reply.Add("Error", "Not served");
			reply.Add("CountryId", 4);

			// A Status of 0 leaves the payload unread: the reply's CountryId 4 comes back as 0,
			// and Country is null.
			SupportedCountry country = new SupportedCountry(reply);
			Assert.False(country.Status);
			Assert.Equal("Not served", country.Error);
			Assert.Equal(0, country.CountryId);
			Assert.Null(country.Country);

			// The same refused reply gives CalculatedFaxCost the error and no page count.
			CalculatedFaxCost cost = new CalculatedFaxCost(reply);
			Assert.Equal("Not served", cost.Error);
			Assert.Equal(0, cost.PagesUploaded);
		}

		[Fact]
		public void FaxLimitsKeepFractionalFees()
		{
			XmlRpcStruct reply = new XmlRpcStruct();
			reply.Add("Status", 1);
			reply.Add("MaxPages", 50);
			reply.Add("MaxFileSizeBytes", 1048576);
			reply.Add("MaxSolveNixCreditRetry", 3);
			reply.Add("DialsPerQueue", 5);
			reply.Add("NR_ChangeFaxNumber", 0.5);
			reply.Add("NR_EachRetry", 0.25);

			FaxLimits limits = new FaxLimits(reply);
			// The private fee fields are floats, so the fractional parts of 0.5 and 0.25 must
			// survive the read.
			Assert.Equal(0.5f, Support.Field<float>(limits, "NR_ChangeFaxNumber"));
			Assert.Equal(0.25f, Support.Field<float>(limits, "NR_EachRetry"));
		}

		[Fact]
		public void EvbeBexJobTakesABlankFaxStatusIdAsASpace()
		{
			Account account = Support.NewAccount(0);
			FaxJob job = JobTests.failedJob(account, "Blank status", 0.10);
			job.FaxStatusId = "S";
			UserPreferences preferences = UserPreferences.instance();
			// A real reply is fetched from the test server for a job whose status was set to "S".
			XmlRpcStruct reply = new EvbeBexClient().getEvbeBexJob(preferences.Username, preferences.Password, job.Id);

			Assert.Equal('S', new EvbeBexJob(reply).FaxStatusId);
			// A status of one space must be read as the space character, not dropped as blank.
			reply["FaxStatusId"] = " ";
			EvbeBexJob blank = new EvbeBexJob(reply);
			Assert.Equal(' ', blank.FaxStatusId);
			Assert.Equal(0.10f, blank.USDPricePaid);
		}

		[Fact]
		public void FaxDataListsThatFailedToDownloadAreDownloadedByTheirReader()
		{
			Support.NewAccount(0);
			FaxData faxData = null;
			Support.WithHostName("http://localhost:1", delegate()
			{
				// Clearing the private static instance forces FaxData to be built again while the
				// host can't be reached.
				typeof(FaxData).GetField("theInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				faxData = FaxData.instance();
				// Both download threads are joined so they have ended before the host goes back to
				// normal.
				Support.Field<System.Threading.Thread>(faxData, "countryCodeDownloadThread").Join();
				Support.Field<System.Threading.Thread>(faxData, "supportedExtensionsDownloadThread").Join();
			});

			// These reads happen after WithHostName returns, so the lists must be fetched again on
			// first read.
			Assert.Equal("United Kingdom", faxData.SupportedCountries[1].Country);
			Assert.True(faxData.isExtensionSupported("pdf"));
		}

		[Fact]
		public void SelectFilesRefusesUnsupportedTypesAndDuplicates()
		{
			Support.NewAccount(0);
			FaxData.instance().reset();
			SelectFilesToFaxPage page = new SelectFilesToFaxPage();
			ListView list = Support.Field<ListView>(page, "fileList");
			string pdf = Support.Pdf("choose.pdf", 1);

			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			// pdf, doc and txt go in one call. One box reports the doc, and one item remains
			// listed.
			Support.Call(page, "addToFileList", new object[] { new string[] { pdf, Support.TempFile("choose.doc", "x"), Support.TempFile("choose.txt", "x") } });
			Assert.Equal("Files with extension .doc are not supported", boxes[0]);
			Assert.Equal(1, list.Items.Count);

			// The same pdf again adds nothing, and no box is answered.
			Support.Call(page, "addToFileList", new object[] { new string[] { pdf } });
			Assert.Equal(1, list.Items.Count);

			CheckBox allowDuplicates = Support.Field<CheckBox>(page, "allowDuplicatesCheckBox");
			allowDuplicates.Checked = true;
			Support.Call(page, "addToFileList", new object[] { new string[] { pdf } });
			Assert.Equal(2, list.Items.Count);
			// Unticking the box removes the duplicate added above, going from 2 items back to 1.
			allowDuplicates.Checked = false;
			Assert.Equal(1, list.Items.Count);

			// only files can be dragged onto the list, and a dropped one is added
			DragEventArgs text = new DragEventArgs(new DataObject(DataFormats.Text, "some text"), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			// Dragging text over the list is refused with None; files are accepted with Copy.
			Support.Call(page, "fileList_DragOver", page, text);
			Assert.Equal(DragDropEffects.None, text.Effect);
			DragEventArgs files = new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { Support.TempFile("dropped.txt", "x") }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			Support.Call(page, "fileList_DragOver", page, files);
			Assert.Equal(DragDropEffects.Copy, files.Effect);
			// The dropped txt joins the pdf, making 2 items.
			Support.Call(page, "fileList_DragDrop", page, files);
			Assert.Equal(2, list.Items.Count);
		}

		[Fact]
		public void SetupAccountRefusesMismatchesAndTakenUsernames()
		{
			Account existing = Support.NewAccount(0);
			SetupNewAccountForm form = new SetupNewAccountForm();
			JobTests.fillAccountForm(form, "mismatch" + DateTime.Now.Ticks, "pass1", "pass2", "a@example.com", "b@example.com");

			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.Click(form, "createAccountButton_Click");
			// Both mismatches are reported together in one box, numbered and separated by CRLF and
			// a tab.
			Assert.Equal("Could not create a new account for the following reason(s):\r\n\t(1) Passwords do not match\r\n\t(2) Email addresses do not match", boxes[0]);

			JobTests.fillAccountForm(form, existing.Username, "pass1", "pass1", "a@example.com", "a@example.com");
			// Yes confirms creation; OK dismisses the server's refusal in the second box.
			boxes = Support.AnswerMessageBoxes(DialogResult.Yes, DialogResult.OK);
			Support.Click(form, "createAccountButton_Click");
			Assert.Contains("already taken", boxes[1]);
			// The existing account and the saved login keep "secret".
			Assert.Equal("secret", existing.Password);
			Assert.Equal("secret", UserPreferences.instance().Password);
		}

		[Fact]
		public void TermsLinkShowsTheTermsOrWhyTheyCouldNotBeLoaded()
		{
			string terms = null;
			Support.WhenShown<TermsAndConditionsForm>(delegate(TermsAndConditionsForm form)
			{
				terms = Support.Field<TextBox>(form, "termsTextbox").Text;
				form.Close();
			});
			// Both link arguments are null; the handler doesn't read them here.
			Support.Call(new SetupNewAccountForm(), "termsAndConditionsLink_LinkClicked", null, null);
			Assert.StartsWith("SolveNix Nice Terms and Conditions", terms);

			SetupNewAccountForm unreachable = null;
			// The form is built inside WithHostName but clicked after it, and still reports the
			// failure, so it keeps the address it got when built.
			Support.WithHostName("http://localhost:1", delegate() { unreachable = new SetupNewAccountForm(); });
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.Call(unreachable, "termsAndConditionsLink_LinkClicked", null, null);
			Assert.StartsWith("Unable to load terms and conditions", boxes[0]);
		}

		[Fact]
		public void SendStopsAtTheBalanceCheckWhenCreditIsShort()
		{
			Account account = Support.NewAccount(0);
			int jobs = Support.Server.Jobs.Count;
			JobTests.faxTo("2071234567", Support.Pdf("short.pdf", 1));
			FaxUploadAndSendForm form = new FaxUploadAndSendForm();

			// offered to buy credit: yes, then the purchase form is closed unpaid
			bool offered = false;
			Support.WhenShown<Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm>(delegate(Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm credit)
			{
				offered = true;
				credit.Close();
			});
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.Yes, DialogResult.OK);
			Support.Call(form, "uploadAndSendFax");

			// One page × 0.12 = $0.12, against a balance of 0.
			Assert.Contains("The cost of this fax is $0.12", boxes[0]);
			Assert.True(offered);
			Assert.Contains("insufficient credit", boxes[1]);
			// No job was created and nothing was charged; the Send button is back and enabled for
			// another try.
			Assert.Equal(jobs, Support.Server.Jobs.Count);
			Assert.Equal(0.0, account.Balance);
			Button send = Support.Field<Button>(form, "sendButton");
			Assert.Equal("Send", send.Text);
			Assert.True(send.Enabled);
		}

		[Fact]
		public void SendStopsWhenTheUploadTheConversionOrTheServiceFails()
		{
			// A balance of 1.0 covers a one-page fax, so only the failures below can stop the
			// sends.
			Account account = Support.NewAccount(1);
			int jobs = Support.Server.Jobs.Count;

			// a document the service can't convert: its error, and nothing is priced or sent
			JobTests.faxTo("2071234567", Support.Pdf("blank.pdf", 0));
			FaxUploadAndSendForm form = new FaxUploadAndSendForm();
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.Call(form, "uploadAndSendFax");
			Assert.Contains("can't be counted", boxes[0]);
			Assert.True(Support.Field<Button>(form, "sendButton").Enabled);

			// an upload the server refuses: its error, and the service is not asked to convert
			UserPreferences preferences = UserPreferences.instance();
			string clientPassword = preferences.ClientPassword;
			// A wrong client password makes the server refuse the upload. It is restored in
			// finally because the preferences are shared with later tests.
			preferences.ClientPassword = "wrong";
			try
			{
				JobTests.faxTo("2071234567", Support.Pdf("refused.pdf", 1));
				boxes = Support.AnswerMessageBoxes(DialogResult.OK);
				Support.Call(new FaxUploadAndSendForm(), "uploadAndSendFax");
				Assert.DoesNotContain("was not uploaded", boxes[0]);
			}
			finally
			{
				preferences.ClientPassword = clientPassword;
			}

			// the send thread uploads to the same host, where nothing serves https: the error, and
			// the controls come back
			form = new FaxUploadAndSendForm();
			Button send = Support.Field<Button>(form, "sendButton");
			boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.WithHostName("https://localhost", delegate()
			{
				Support.Click(form, "sendButton_Click");
				Support.WaitUntil(delegate() { return send.Enabled; });
			});
			// The refusal reaches a message box, and the cancel button is re-enabled too.
			Assert.Contains("refused", boxes[0]);
			Assert.True(Support.Field<Button>(form, "cancelButton").Enabled);
			Assert.Equal(jobs, Support.Server.Jobs.Count);
			// The failure charged nothing: the balance stays at 1.0 and no job is added.
			Assert.Equal(1.0, account.Balance);
		}

		[Fact]
		public void ViewMyFaxesShowsWhyTheFaxesCouldNotBeLoaded()
		{
			Support.NewAccount(0);
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.WithHostName("http://localhost:1", delegate()
			{
				ViewMyFaxesForm form = new ViewMyFaxesForm();
				form.Show();
				// An enabled refresh button marks the failed load as finished.
				Support.WaitUntil(delegate() { return Support.Field<Button>(form, "refreshAllButton").Enabled; });
				form.Close();
			});
			Assert.Contains("refused", boxes[0]);
		}

		[Fact]
		public void SendingWithPreviewWaitsForTheNextClickToDeliver()
		{
			Support.NewAccount(1);
			int jobs = Support.Server.Jobs.Count;
			JobTests.faxTo("2071234567", Support.Pdf("preview.pdf", 1));
			FaxUploadAndSendForm form = new FaxUploadAndSendForm();
			// With preview on, uploadAndSendFax stops before delivery and leaves the button on
			// Send.
			Support.Field<CheckBox>(form, "previewFaxCheckbox").Checked = true;
			Support.Call(form, "uploadAndSendFax");

			Button send = Support.Field<Button>(form, "sendButton");
			Assert.Equal("Send", send.Text);
			Assert.Equal(jobs, Support.Server.Jobs.Count);
			// The second click delivers on another thread, so the test waits for the button to
			// read Close.
			Support.Click(form, "sendButton_Click");
			Support.WaitUntil(delegate() { return send.Text == "Close"; });
			// Exactly one job is added, and only after that second click.
			Assert.Equal(jobs + 1, Support.Server.Jobs.Count);
		}
	}
}
