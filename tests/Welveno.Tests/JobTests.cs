/*
 * Drives each user-facing job of the fax client from start to finish. Each test builds the real
 * forms, sets their private controls and calls their private handlers by name through Support,
 * then checks the outcome in two places: on the test server in Support.Server and in the stored
 * UserPreferences. The tests share UserPreferences.instance(), FaxData.instance() and the server's
 * account, job and bug lists. For that reason the class sits in an xUnit collection, whose tests
 * run one at a time, and each test creates its own account or resets what it reads. RuleTests
 * reuses the internal helpers fillAccountForm, faxTo, creditForm, failedJob and waitForNode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FaxService;
using Welveno.Dialogs;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Dialogs.CreateNewAccount;
using Welveno.Dialogs.SendFax;
using Welveno.Preferences;
using Xunit;

namespace Welveno.Tests
{
	/// <summary>
	/// One test a job of the program, each through its forms as the program opens them.
	/// </summary>
	[Collection("Welveno")]
	public class JobTests
	{
		/// <summary>
		/// Runs the private update check four times on one main window: against a newer server
		/// version, an older one, a recent last check, and an unreachable service.
		/// </summary>
		[Fact]
		public void StartShowsTheNewVersionFormOnlyForANewerVersion()
		{
			// The null file list means no files were named at launch, unlike
			// FilesNamedAtLaunchOpenTheFaxDetails, which passes files and expects FaxInfoForm.
			MainApplicationUI main = new MainApplicationUI(null);
			string link = null;
			bool shownAgain = false;

			Support.Server.LatestVersion = "2.2";
			// Without this reset a check already stored by an earlier run could fall inside the
			// interval, and the form would never be shown.
			forgetLastUpdateCheck();
			Support.WhenShown<NewVersionAvailableForm>(delegate(NewVersionAvailableForm form)
			{
				// The link text has to be read before Close, while the form's controls still
				// exist.
				link = Support.Field<LinkLabel>(form, "linkLabel").Text;
				form.Close();
			});
			Support.Call(main, "checkForUpdates");
			Assert.Equal("http://localhost/download/Welveno-2.2.exe", link);

			Support.Server.LatestVersion = "2.1";
			forgetLastUpdateCheck();
			// This second handler only raises a flag, so shownAgain stays false unless the form
			// appears for version 2.1.
			Support.WhenShown<NewVersionAvailableForm>(delegate(NewVersionAvailableForm form)
			{
				shownAgain = true;
				form.Close();
			});
			Support.Call(main, "checkForUpdates");
			Assert.False(shownAgain);

			// within the interval nothing is asked, and the last check keeps its time
			UserPreferences preferences = UserPreferences.instance();
			// One day back is inside UpdateCheckInterval, which RuleTests reads back as 30.
			DateTime lastCheck = DateTime.Now.AddDays(-1);
			preferences.LastUpdateCheck = lastCheck;
			Support.Call(main, "checkForUpdates");
			// A check that ran would store a later time, so an unchanged value shows it was
			// skipped.
			Assert.Equal(lastCheck, preferences.LastUpdateCheck);

			// a service that can't be reached skips the check, which stays due
			forgetLastUpdateCheck();
			// The other host applies only inside the delegate; the service address is back to
			// normal afterwards.
			Support.WithHostName("http://localhost:1", delegate() { Support.Call(main, "checkForUpdates"); });
			// MinValue is what forgetLastUpdateCheck stored, so the failed check wrote nothing and
			// stays due.
			Assert.Equal(DateTime.MinValue, preferences.LastUpdateCheck);
		}

		/// <summary>
		/// Saves as well as sets, so the reset also holds for code that reloads the stored
		/// settings.
		/// </summary>
		private static void forgetLastUpdateCheck()
		{
			UserPreferences preferences = UserPreferences.instance();
			preferences.LastUpdateCheck = DateTime.MinValue;
			preferences.save();
		}

		[Fact]
		public void SetupAccountRegistersAndSavesTheLogin()
		{
			// The tick count makes the name unique on each run; a name the server already holds is
			// refused, as RuleTests shows.
			string username = "newuser" + DateTime.Now.Ticks;
			SetupNewAccountForm form = new SetupNewAccountForm();
			fillAccountForm(form, username, "pass1", "pass1", "me@example.com", "me@example.com");
			Assert.True(Support.Field<Button>(form, "createAccountButton").Enabled);
			// the name is required like the other starred fields, whenever it is typed
			TextBox name = Support.Field<TextBox>(form, "nameTextbox");
			// With every other starred field filled, only the empty name can be what disables the
			// button.
			name.Text = "";
			Assert.False(Support.Field<Button>(form, "createAccountButton").Enabled);
			name.Text = "New User";
			Assert.True(Support.Field<Button>(form, "createAccountButton").Enabled);

			// confirm the account, then decline buying credit now
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.Yes, DialogResult.No);
			// The two answers go to the boxes in the order they appear: Yes confirms the account,
			// No declines buying credit.
			Support.Click(form, "createAccountButton_Click");

			Assert.Equal(2, boxes.Count);
			Assert.Equal("pass1", Support.Server.Accounts[username].Password);
			UserPreferences preferences = UserPreferences.instance();
			// Reloading re-reads the stored settings, so these asserts check what was saved rather
			// than the values held in memory.
			preferences.reload();
			Assert.Equal(username, preferences.Username);
			Assert.Equal("pass1", preferences.Password);
		}

		/// <summary>
		/// Separate confirm arguments let RuleTests enter mismatching passwords and emails. The
		/// name is always "New User" and the terms box is always ticked, so only the passed values
		/// can block creation.
		/// </summary>
		internal static void fillAccountForm(SetupNewAccountForm form, string username, string pass, string confirmPass, string email, string confirmEmail)
		{
			Support.Field<TextBox>(form, "userTextbox").Text = username;
			Support.Field<TextBox>(form, "passTextbox").Text = pass;
			Support.Field<TextBox>(form, "confirmPassTextbox").Text = confirmPass;
			Support.Field<TextBox>(form, "nameTextbox").Text = "New User";
			Support.Field<TextBox>(form, "emailTextbox").Text = email;
			Support.Field<TextBox>(form, "confirmEmailTextbox").Text = confirmEmail;
			Support.Field<CheckBox>(form, "tandcCheckbox").Checked = true;
		}

		[Fact]
		public void ChangeSettingsAndPasswordReachTheServiceAndTheSettings()
		{
			// The argument is the starting balance: NewAccount(0) leaves 0.0 and NewAccount(1)
			// leaves 1.0, as other tests assert. The password is "secret".
			Account account = Support.NewAccount(0);
			// positions stored when the lists were longer select nothing, and the rest still loads
			UserPreferences stored = UserPreferences.instance();
			// Positions of 99 lie past the end of the country and amount lists.
			stored.DefaultCountryIndex = 99;
			stored.TopUpAmountIndex = 99;
			stored.BillingName = "Card Holder";
			stored.save();
			PreferencesForm form = new PreferencesForm();
			// Waits until the thread that downloads credit amounts has finished and initializing
			// is false. Reading the fields earlier would race the loader.
			Support.WaitUntil(delegate()
			{
				System.Threading.Thread download = Support.Field<System.Threading.Thread>(form, "creditAmountsDownloadThread");
				return download != null && !download.IsAlive && !Support.Field<bool>(form, "initializing");
			});
			Assert.Equal("Card Holder", Support.Field<TextBox>(form, "ccNameBox").Text);

			Support.Field<TextBox>(form, "nameBox").Text = "Changed Name";
			Support.Field<TextBox>(form, "phoneBox").Text = "5550100";
			Support.WhenShown<ChangePasswordForm>(delegate(ChangePasswordForm change)
			{
				Support.Field<TextBox>(change, "oldPassTextbox").Text = "secret";
				Support.Field<TextBox>(change, "newPassTextbox").Text = "newsecret";
				Support.Field<TextBox>(change, "confirmPassTextbox").Text = "newsecret";
				Support.Click(change, "changeButton_Click");
			});
			// The link handler is called directly with null event args. The WhenShown delegate
			// above fills in the password dialog and clicks its change button.
			Support.Call(form, "changePassLink_LinkClicked", form, null);
			// OK is the point where the name and phone are sent to the service and saved.
			Support.Click(form, "OKButton_Click");

			Assert.Equal("Changed Name", account.Name);
			Assert.Equal("5550100", account.PrimaryPhone);
			Assert.Equal("newsecret", account.Password);
			UserPreferences preferences = UserPreferences.instance();
			preferences.reload();
			Assert.Equal("Changed Name", preferences.Name);
			Assert.Equal("5550100", preferences.PrimaryPhone);
			Assert.Equal("newsecret", preferences.Password);
		}

		[Fact]
		public void SendAFaxUploadsPricesAndSendsOnceCreditIsBought()
		{
			// Credit is bought first through the real purchase form: amount index 0 adds 10.0 to
			// an empty balance.
			Account account = Support.NewAccount(0);
			Support.Server.PaymentsApproved = true;
			Support.AnswerMessageBoxes(DialogResult.OK, DialogResult.OK);
			Support.Click(creditForm(0), "purchaseButton_Click");
			Assert.Equal(10.0, account.Balance, 3);

			// 2 pdf pages and 70 lines of text (2 pages) to the United Kingdom at 0.12 a page
			FaxData faxData = faxTo("2071234567", Support.Pdf("letter.pdf", 2), Support.TempFile("notes.txt", new String('x', 70).Replace("x", "line\n")));
			FaxUploadAndSendForm form = new FaxUploadAndSendForm();
			// Called directly rather than through the Send button, so the asserts that follow see
			// the finished send.
			Support.Call(form, "uploadAndSendFax");

			// 2 pdf pages + 2 text pages = 4.
			Assert.Equal(4, faxData.CalculatedCost.PagesUploaded);
			// The fax just sent is the last job on the server's list.
			FaxJob job = Support.Server.Jobs[Support.Server.Jobs.Count - 1];
			Assert.Equal(account.Username, job.Username);
			Assert.Equal(4, job.Pages);
			// 4 pages × 0.12 = 0.48.
			Assert.Equal(0.48, job.Price, 3);
			Assert.Equal("S", job.FaxStatusId);
			// 10.00 − 0.48 = 9.52.
			Assert.Equal(9.52, account.Balance, 3);
			// The button reading Close marks a completed delivery; the preview and failure tests
			// see Send instead.
			Assert.Equal("Close", Support.Field<Button>(form, "sendButton").Text);
		}

		/// <summary>
		/// Resets the shared FaxData before filling it, so files from earlier tests don't carry
		/// over. Country index 1 is the United Kingdom, per RuleTests. The instance is returned so
		/// callers can read the cost the send writes back into it.
		/// </summary>
		internal static FaxData faxTo(string number, params string[] files)
		{
			FaxData faxData = FaxData.instance();
			faxData.reset();
			faxData.FileList = files;
			faxData.RecipientName = "Jo Bloggs";
			faxData.RecipientEmail = "";
			faxData.Subject = "Letter";
			faxData.CountryIndex = 1;
			faxData.FaxNumber = number;
			return faxData;
		}

		/// <summary>
		/// Fills every required field with fixed values; only the amount varies. In these tests
		/// index 0 buys $10.00 and index 1 buys $27.50.
		/// </summary>
		internal static AddSolveNixCreditForm creditForm(int amountIndex)
		{
			AddSolveNixCreditForm form = new AddSolveNixCreditForm();
			Support.Field<ComboBox>(form, "amountsComboBox").SelectedIndex = amountIndex;
			Support.Field<TextBox>(form, "cardNoTextbox").Text = "4111111111111111";
			Support.Field<TextBox>(form, "nameTextbox").Text = "Test User";
			Support.Field<TextBox>(form, "billingAddressTextBox").Text = "1 Main Street";
			Support.Field<TextBox>(form, "zipTextBox").Text = "12345";
			return form;
		}

		[Fact]
		public void FilesNamedAtLaunchOpenTheFaxDetails()
		{
			Support.NewAccount(0);
			string[] files = { Support.Pdf("launch.pdf", 1), Support.TempFile("launch.txt", "hello") };
			string[] listed = null;
			// FileList is read from the shared FaxData at the moment the details form appears,
			// then the form is closed so the test can continue.
			Support.WhenShown<FaxInfoForm>(delegate(FaxInfoForm form)
			{
				listed = FaxData.instance().FileList;
				form.Close();
			});

			// The constructor alone is expected to open FaxInfoForm when it is given files.
			new MainApplicationUI(files);

			Assert.Equal(files, listed);
		}

		[Fact]
		public void BuyCreditIsDeclinedUntilPaymentsAreApproved()
		{
			Account account = Support.NewAccount(0);
			// an amount saved when more amounts were listed selects nothing
			UserPreferences preferences = UserPreferences.instance();
			preferences.TopUpAmountIndex = 99;
			preferences.save();
			// A freshly built form given the stored index 99 has no amount selected (-1).
			Assert.Equal(-1, Support.Field<ComboBox>(new AddSolveNixCreditForm(), "amountsComboBox").SelectedIndex);

			AddSolveNixCreditForm form = creditForm(1);

			// The second box carries the server's answer to the purchase.
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK, DialogResult.OK);
			Support.Click(form, "purchaseButton_Click");
			Assert.Contains("declined", boxes[1]);
			Assert.Equal(0.0, account.Balance);

			// The same form is clicked again once the server approves, with no other field
			// changed.
			Support.Server.PaymentsApproved = true;
			boxes = Support.AnswerMessageBoxes(DialogResult.OK, DialogResult.OK);
			Support.Click(form, "purchaseButton_Click");
			// Index 1 adds 27.5 to a balance of 0.
			Assert.Equal(27.5, account.Balance, 3);
			Assert.Contains("$27.50", boxes[1]);
		}

		[Fact]
		public void ViewMyFaxesListsThemAndResendsAndRefundsFailedFaxes()
		{
			Account account = Support.NewAccount(0);
			FaxJob resend = failedJob(account, "Resend me", 0.30);
			FaxJob refund = failedJob(account, "Refund me", 0.45);

			ViewMyFaxesForm form = new ViewMyFaxesForm();
			// The form is shown and the tree is polled through waitForNode until its load
			// finishes.
			form.Show();
			TreeNode failed = waitForNode(form, "Failed");
			// The node text ends with the count of faxes under it: both jobs made above.
			Assert.Equal("Failed (2)", failed.Text);

			select(form, failed, "Resend me");
			Support.WhenShown<ResendFaxForm>(delegate(ResendFaxForm dialog)
			{
				// Choosing a different number makes the dialog send the number typed below.
				Support.Field<RadioButton>(dialog, "differentNumberRadioButton").Checked = true;
				Support.Field<TextBox>(dialog, "faxNumberBox").Text = "2079876543";
				Support.Click(dialog, "sendButton_Click");
			});
			Support.Click(form, "resendButton_Click");
			Assert.Equal("2079876543", resend.FaxNumber);
			// failedJob starts a job at one queueing, so a single resend makes two.
			Assert.Equal(2, resend.TimesQueued);
			Assert.Equal("S", resend.FaxStatusId);

			// After the resend the tree reloads. The Failed node is looked up again rather than
			// reusing the earlier one.
			waitForNode(form, "Sent");
			TreeNode failedAgain = waitForNode(form, "Failed");
			select(form, failedAgain, "Refund me");
			// a status node has no fax to resend, refund or preview
			Support.Field<TreeView>(form, "faxTreeView").SelectedNode = failedAgain;
			Assert.False(Support.Field<GroupBox>(form, "retryResendGroup").Visible);
			Assert.False(Support.Field<Button>(form, "previewFaxButton").Enabled);
			// The fax is selected again because the check above moved the selection to the status
			// node.
			select(form, failedAgain, "Refund me");
			List<string> boxes = Support.AnswerMessageBoxes(DialogResult.OK);
			Support.Click(form, "refundButton_Click");
			Assert.Contains("$0.45", boxes[0]);
			// The 0.45 price is returned to a balance of 0.
			Assert.Equal(0.45, account.Balance, 3);
			Assert.Equal("R", refund.FaxStatusId);
			waitForNode(form, "Refunded");
			form.Close();
		}

		/// <summary>
		/// Adds a failed one-page job straight into the server's list. The lock keeps the count and
		/// the Add together, so two jobs can't get the same id; the id is the count plus one.
		/// Status "F" with one queueing is what the refund and resend paths act on.
		/// </summary>
		internal static FaxJob failedJob(Account account, string subject, double price)
		{
			FaxJob job = new FaxJob();
			lock (Support.Server)
			{
				job.Id = Support.Server.Jobs.Count + 1;
				job.Username = account.Username;
				job.DateCreated = job.LastUpdated = "2026-12-01 10:00:00";
				job.ReceiverName = "Jo Bloggs";
				job.CountryId = 1;
				job.FaxNumber = "12345";
				job.Subject = subject;
				job.SenderEmail = job.ReceiverEmail = job.CoverPageComments = "";
				job.PreparedFile = "prepared.txt";
				job.Pages = 1;
				job.Price = price;
				job.FaxStatusId = "F";
				job.TimesQueued = 1;
				Support.Server.Jobs.Add(job);
			}
			return job;
		}

		/// <summary>
		/// Polls until a top-level node's text starts with the status and " (". It also requires
		/// the refresh button to be enabled, which is taken as the load having finished. found is
		/// cleared on each pass, so a failed pass returns null and the polling goes on.
		/// </summary>
		internal static TreeNode waitForNode(ViewMyFaxesForm form, string status)
		{
			TreeView tree = Support.Field<TreeView>(form, "faxTreeView");
			TreeNode found = null;
			Support.WaitUntil(delegate()
			{
				found = null;
				foreach (TreeNode node in tree.Nodes)
					if (node.Text.StartsWith(status + " (") && Support.Field<Button>(form, "refreshAllButton").Enabled)
						found = node;
				return found != null;
			});
			return found;
		}

		/// <summary>
		/// Selects the child whose text equals the subject. If none matches, the selection stays as
		/// it was and the label assertion fails.
		/// </summary>
		private static void select(ViewMyFaxesForm form, TreeNode status, string subject)
		{
			foreach (TreeNode node in status.Nodes)
				if (node.Text == subject)
					Support.Field<TreeView>(form, "faxTreeView").SelectedNode = node;
			Assert.Equal(subject, Support.Field<Label>(form, "subjectValue").Text);
		}

		[Fact]
		public void ReportAnErrorReachesTheBugTracker()
		{
			// The count taken before the call is the index the new report lands at.
			int before = Support.Server.Bugs.Count;

			SubmitError.SubmitBug("Report title", "Stack trace here");

			BugReport bug = Support.Server.Bugs[before];
			Assert.Equal("Welveno", bug.Product);
			Assert.Equal("Report title", bug.Summary);
			Assert.Contains("Stack trace here", bug.Comment);

			// a tracker that can't be reached leaves the error path that reports going on
			System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
			// The process-wide proxy is pointed at an address where nothing answers, so the report
			// can't be delivered. SubmitBug must still return without an exception.
			System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:1");
			try
			{
				SubmitError.SubmitBug("Not sent", "Stack trace here");
			}
			finally
			{
				// Restored in finally because every later web request in the test run uses this
				// proxy.
				System.Net.WebRequest.DefaultWebProxy = proxy;
			}
			// Only the first report arrived; the failed one added nothing.
			Assert.Equal(before + 1, Support.Server.Bugs.Count);
		}
	}
}
