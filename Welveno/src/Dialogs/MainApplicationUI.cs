/*
 * Runs the fax client's main window. Main builds the window, checks for a newer release, then
 * hands the window to the WinForms message loop. Each menu icon opens a dialog. All icons except
 * account setup and exit first pass the same gate: checkIfAccountSetup may offer the setup dialog,
 * then the handler rereads Username from the shared UserPreferences instance and stops if it still
 * equals NOT_SET. Files reach later send dialogs only through the shared FaxData instance, and two
 * public static helpers open addresses and run control changes on a control's own thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welveno.Dialogs {
    public class MainApplicationUI : System.Windows.Forms.Form {

        /// <summary>
        /// Release number of this build, compared as a number with the server's Version field in
        /// checkForUpdates and shown in versionLabel; with 2.1 the label reads v2.1, and a server
        /// value of 2.2 brings up the new-version dialog.
        /// </summary>
        private static double AppVersion = 2.1;
        private System.Windows.Forms.PictureBox changeSettingsIcon;
        private System.Windows.Forms.Label settingsLabel;
        private System.Windows.Forms.PictureBox myFaxesIcon;
        private System.Windows.Forms.Label myFaxesLabel;
        private System.Windows.Forms.PictureBox purchaseCreditIcon;
        private System.Windows.Forms.Label purchaseCreditLabel;
        private System.Windows.Forms.PictureBox sendFaxIcon;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.PictureBox setupAccountIcon;
        private System.Windows.Forms.PictureBox exitIcon;
        /// <summary>
        /// Single hint line shared by every icon: each MouseHover handler writes its text here and
        /// each MouseLeave handler empties it again.
        /// </summary>
        private System.Windows.Forms.Label hintLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Panel titlePanel;
        private System.Windows.Forms.PictureBox poweredByPicture;
        private System.Windows.Forms.Label versionLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// args are the command-line arguments; when any are given they are treated as files to
        /// fax, and the send flow opens straight away, inside the constructor.
        /// </summary>
        public MainApplicationUI(string[] args) {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Replaces the text set in InitializeComponent, so the label follows AppVersion rather
            // than the designer's text.
            versionLabel.Text = "v" + AppVersion;

            //overide to perform a call 
            if (args != null && args.Length > 0)
            {
                // Runs modally before the constructor returns, so on a launch with files the whole
                // send dialog is finished before Main checks for updates or starts the message
                // loop.
                showFaxInfoDialog(args);
            }
        }


        #region .exe Main
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Built inside the try, so exceptions from the constructor, including the
                // launch-file send flow, are reported by the handler below.
                MainApplicationUI mainApplicationUI = new MainApplicationUI(args);

                // Runs before the message loop starts; a failed server call skips only the check.
                mainApplicationUI.checkForUpdates();
                // Blocks until the main form closes; either exit handler closes it, which ends
                // this call and so the program.
                Application.Run(mainApplicationUI);
            }
            catch (Exception e)
            {
                // The notice comes first and the report call only afterwards, once the user has
                // dismissed the box; only the exception's message and stack trace are passed on.
                MessageBox.Show("An unknown error has occurred, and error report has been submitted",
                                "Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                SubmitError.SubmitBug(e.Message, e.StackTrace);
            }
            
            
        }

        /// <summary>
        /// Asks the service for the latest release at most once per UpdateCheckInterval days, and
        /// offers the download when that release is newer than AppVersion.
        /// </summary>
        private void checkForUpdates()
        {
            //check if we should display new version available
            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();

            Welveno.XMLRPC.EvbeBexClient evbeBexClient = new Welveno.XMLRPC.EvbeBexClient();
            int checkForAppUpdateInterval = userPreferences.UpdateCheckInterval;
            DateTime lastUpdateCheck = userPreferences.LastUpdateCheck;

            // The tick difference is the time elapsed since the stored check, and Days counts only
            // whole days. With an interval of 7, a check made 6 days 23 hours ago gives 6 and is
            // skipped; an interval of 0 checks on every start.
            TimeSpan timeSinceLastUpdateCheckSpan = new TimeSpan(DateTime.Now.Ticks - lastUpdateCheck.Ticks);
            if (timeSinceLastUpdateCheckSpan.Days >= checkForAppUpdateInterval)
            {
                CookComputing.XmlRpc.XmlRpcStruct versionInfo;
                try
                {
                    // Any exception from the call lands in the catch below; the returned struct is
                    // then read by the keys Status, HTTPDownload and Version.
                    versionInfo = evbeBexClient.getVersionInfo();
                }
                catch (Exception e)
                {
                    // The program opens without the check when the service can't be reached; the
                    // check is made again at the next start.
                    Console.Out.WriteLine(e);
                    return;
                }

                // Only a Status of 1 is read further; any other status still counts as a check and
                // moves LastUpdateCheck forward.
                if (Convert.ToInt32(versionInfo["Status"]) == 1)
                {
                    string httpDownloadUrl = (string)versionInfo["HTTPDownload"];
                    double latestVersion = Convert.ToDouble(versionInfo["Version"]);
                    // Equal or older versions show nothing, so running the current release stays
                    // silent.
                    if (latestVersion > MainApplicationUI.AppVersion)
                    {
                        NewVersionAvailableForm form = new NewVersionAvailableForm(httpDownloadUrl, latestVersion);
                        // Modal over the main form, which is not yet running its message loop when
                        // Main calls this method.
                        form.ShowDialog(this);
                    }
                }

                // Written only when the service was asked, so the interval is counted from the
                // last check and not from the last launch.
                userPreferences.LastUpdateCheck = DateTime.Now;
                userPreferences.save();
            }
        }


        #endregion

        #region miscellenous stuff auto generated

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // components is never assigned in InitializeComponent, so the null check keeps this
            // from throwing; the child controls are disposed by base.Dispose through the form's
            // Controls collection.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
		

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainApplicationUI));
            this.titleLabel = new System.Windows.Forms.Label();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.hintLabel = new System.Windows.Forms.Label();
            this.changeSettingsIcon = new System.Windows.Forms.PictureBox();
            this.settingsLabel = new System.Windows.Forms.Label();
            this.myFaxesIcon = new System.Windows.Forms.PictureBox();
            this.myFaxesLabel = new System.Windows.Forms.Label();
            this.purchaseCreditIcon = new System.Windows.Forms.PictureBox();
            this.purchaseCreditLabel = new System.Windows.Forms.Label();
            this.exitIcon = new System.Windows.Forms.PictureBox();
            this.setupAccountIcon = new System.Windows.Forms.PictureBox();
            this.sendFaxIcon = new System.Windows.Forms.PictureBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.poweredByPicture = new System.Windows.Forms.PictureBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.titleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.titleLabel.Location = new System.Drawing.Point(16, 10);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(368, 16);
            this.titleLabel.TabIndex = 10;
            this.titleLabel.Text = "Welcome to Welveno - What would you like to do?";
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(223)), ((System.Byte)(255)));
            this.titlePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.titlePanel.Controls.Add(this.hintLabel);
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Location = new System.Drawing.Point(-8, -8);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(712, 56);
            this.titlePanel.TabIndex = 11;
            // 
            // hintLabel
            // 
            this.hintLabel.Location = new System.Drawing.Point(16, 24);
            this.hintLabel.Name = "hintLabel";
            this.hintLabel.Size = new System.Drawing.Size(320, 32);
            this.hintLabel.TabIndex = 11;
            this.hintLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // changeSettingsIcon
            // 
            this.changeSettingsIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.changeSettingsIcon.Image = ((System.Drawing.Image)(resources.GetObject("changeSettingsIcon.Image")));
            this.changeSettingsIcon.Location = new System.Drawing.Point(128, 176);
            this.changeSettingsIcon.Name = "changeSettingsIcon";
            this.changeSettingsIcon.Size = new System.Drawing.Size(64, 64);
            this.changeSettingsIcon.TabIndex = 14;
            this.changeSettingsIcon.TabStop = false;
            this.changeSettingsIcon.Click += new System.EventHandler(this.changeSettingsIcon_Click);
            this.changeSettingsIcon.MouseHover += new System.EventHandler(this.changeSettingsIcon_MouseHover);
            this.changeSettingsIcon.MouseLeave += new System.EventHandler(this.changeSettingsIcon_MouseLeave);
            // 
            // settingsLabel
            // 
            this.settingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.settingsLabel.Location = new System.Drawing.Point(136, 240);
            this.settingsLabel.Name = "settingsLabel";
            this.settingsLabel.Size = new System.Drawing.Size(52, 24);
            this.settingsLabel.TabIndex = 15;
            this.settingsLabel.Text = "Change Settings";
            this.settingsLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // myFaxesIcon
            // 
            this.myFaxesIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.myFaxesIcon.Image = ((System.Drawing.Image)(resources.GetObject("myFaxesIcon.Image")));
            this.myFaxesIcon.Location = new System.Drawing.Point(128, 64);
            this.myFaxesIcon.Name = "myFaxesIcon";
            this.myFaxesIcon.Size = new System.Drawing.Size(64, 64);
            this.myFaxesIcon.TabIndex = 16;
            this.myFaxesIcon.TabStop = false;
            this.myFaxesIcon.Click += new System.EventHandler(this.myFaxesIcon_Click);
            this.myFaxesIcon.MouseHover += new System.EventHandler(this.myFaxesIcon_MouseHover);
            this.myFaxesIcon.MouseLeave += new System.EventHandler(this.myFaxesIcon_MouseLeave);
            // 
            // myFaxesLabel
            // 
            this.myFaxesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.myFaxesLabel.Location = new System.Drawing.Point(128, 128);
            this.myFaxesLabel.Name = "myFaxesLabel";
            this.myFaxesLabel.Size = new System.Drawing.Size(56, 24);
            this.myFaxesLabel.TabIndex = 17;
            this.myFaxesLabel.Text = "View My Faxes";
            this.myFaxesLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // purchaseCreditIcon
            // 
            this.purchaseCreditIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.purchaseCreditIcon.Image = ((System.Drawing.Image)(resources.GetObject("purchaseCreditIcon.Image")));
            this.purchaseCreditIcon.Location = new System.Drawing.Point(240, 64);
            this.purchaseCreditIcon.Name = "purchaseCreditIcon";
            this.purchaseCreditIcon.Size = new System.Drawing.Size(64, 64);
            this.purchaseCreditIcon.TabIndex = 18;
            this.purchaseCreditIcon.TabStop = false;
            this.purchaseCreditIcon.Click += new System.EventHandler(this.purchaseCreditIcon_Click);
            this.purchaseCreditIcon.MouseHover += new System.EventHandler(this.purchaseCreditIcon_MouseHover);
            this.purchaseCreditIcon.MouseLeave += new System.EventHandler(this.purchaseCreditIcon_MouseLeave);
            // 
            // purchaseCreditLabel
            // 
            this.purchaseCreditLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.purchaseCreditLabel.Location = new System.Drawing.Point(232, 128);
            this.purchaseCreditLabel.Name = "purchaseCreditLabel";
            this.purchaseCreditLabel.Size = new System.Drawing.Size(72, 24);
            this.purchaseCreditLabel.TabIndex = 19;
            this.purchaseCreditLabel.Text = "Purchase SolveNix Credit";
            this.purchaseCreditLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // exitIcon
            // 
            this.exitIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.exitIcon.Image = ((System.Drawing.Image)(resources.GetObject("exitIcon.Image")));
            this.exitIcon.Location = new System.Drawing.Point(240, 176);
            this.exitIcon.Name = "exitIcon";
            this.exitIcon.Size = new System.Drawing.Size(64, 64);
            this.exitIcon.TabIndex = 22;
            this.exitIcon.TabStop = false;
            this.exitIcon.Click += new System.EventHandler(this.exitIcon_Click);
            this.exitIcon.MouseHover += new System.EventHandler(this.exitIcon_MouseHover);
            this.exitIcon.MouseLeave += new System.EventHandler(this.exitIcon_MouseLeave);
            // 
            // setupAccountIcon
            // 
            this.setupAccountIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.setupAccountIcon.Image = ((System.Drawing.Image)(resources.GetObject("setupAccountIcon.Image")));
            this.setupAccountIcon.Location = new System.Drawing.Point(16, 176);
            this.setupAccountIcon.Name = "setupAccountIcon";
            this.setupAccountIcon.Size = new System.Drawing.Size(64, 64);
            this.setupAccountIcon.TabIndex = 21;
            this.setupAccountIcon.TabStop = false;
            this.setupAccountIcon.Click += new System.EventHandler(this.setupAccountIcon_Click);
            this.setupAccountIcon.MouseHover += new System.EventHandler(this.setupAccountIcon_MouseHover);
            this.setupAccountIcon.MouseLeave += new System.EventHandler(this.setupAccountIcon_MouseLeave);
            // 
            // sendFaxIcon
            // 
            this.sendFaxIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.sendFaxIcon.Image = ((System.Drawing.Image)(resources.GetObject("sendFaxIcon.Image")));
            this.sendFaxIcon.Location = new System.Drawing.Point(16, 62);
            this.sendFaxIcon.Name = "sendFaxIcon";
            this.sendFaxIcon.Size = new System.Drawing.Size(64, 64);
            this.sendFaxIcon.TabIndex = 20;
            this.sendFaxIcon.TabStop = false;
            this.sendFaxIcon.Click += new System.EventHandler(this.sendFaxIcon_Click);
            this.sendFaxIcon.MouseHover += new System.EventHandler(this.sendFaxIcon_MouseHover);
            this.sendFaxIcon.MouseLeave += new System.EventHandler(this.sendFaxIcon_MouseLeave);
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label7.Location = new System.Drawing.Point(232, 240);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 24);
            this.label7.TabIndex = 25;
            this.label7.Text = "Exit Welveno";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label8.Location = new System.Drawing.Point(16, 240);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 24);
            this.label8.TabIndex = 24;
            this.label8.Text = "Setup Account";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label9.Location = new System.Drawing.Point(24, 128);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(52, 24);
            this.label9.TabIndex = 23;
            this.label9.Text = "Send A Fax";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // poweredByPicture
            // 
            this.poweredByPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.poweredByPicture.Image = ((System.Drawing.Image)(resources.GetObject("poweredByPicture.Image")));
            this.poweredByPicture.Location = new System.Drawing.Point(-8, 288);
            this.poweredByPicture.Name = "poweredByPicture";
            this.poweredByPicture.Size = new System.Drawing.Size(320, 64);
            this.poweredByPicture.TabIndex = 26;
            this.poweredByPicture.TabStop = false;
            this.poweredByPicture.Click += new System.EventHandler(this.poweredByPicture_Click);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(264, 348);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(100, 16);
            this.versionLabel.TabIndex = 27;
            this.versionLabel.Text = "v2.1.003";
            // 
            // MainApplicationUI
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(322, 368);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.poweredByPicture);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.exitIcon);
            this.Controls.Add(this.setupAccountIcon);
            this.Controls.Add(this.sendFaxIcon);
            this.Controls.Add(this.purchaseCreditLabel);
            this.Controls.Add(this.purchaseCreditIcon);
            this.Controls.Add(this.myFaxesLabel);
            this.Controls.Add(this.myFaxesIcon);
            this.Controls.Add(this.settingsLabel);
            this.Controls.Add(this.changeSettingsIcon);
            this.Controls.Add(this.titlePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainApplicationUI";
            this.Text = "Welveno - For All Your Fax Needs";
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region Event Handlers

        #region Not Used

        /// <summary>
        /// handler for when the click the send a fax button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sendFaxButton_Click(object sender, EventArgs e)
        {
            // Same entry as the send-fax icon: a fresh send flow with no files chosen yet.
            showSelectFilesDialog(null);
        }
        #endregion

        #region miscellenous stuff - showing dialogs, checking account etc

        /// <summary>
        /// Starts the send flow at the fax details step, for files already known, such as those
        /// passed on the command line.
        /// </summary>
        private void showFaxInfoDialog(string[] files)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            // Reread after the prompt because checkIfAccountSetup returns nothing; if the user
            // declined setup, or setup left Username unset, no send dialog opens.
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            //global fax data
            Welveno.Dialogs.SendFax.FaxData faxData = Welveno.Dialogs.SendFax.FaxData.instance();
            // The file list reaches FaxInfoForm only through this shared instance, since the form
            // takes no arguments; unlike showSelectFilesDialog, reset() is not called first, so
            // only FileList is replaced.
            faxData.FileList = files;

            Welveno.Dialogs.SendFax.FaxInfoForm form = new Welveno.Dialogs.SendFax.FaxInfoForm();
            // The main window is hidden while the modal dialog runs and shown again once it
            // closes, whatever the dialog's result.
            this.Hide();
            form.ShowDialog(this);
            this.Show();
        }

        /// <summary>
        /// Starts the send flow at file selection after clearing the shared FaxData, so nothing
        /// from an earlier send carries over; the files parameter is not read, and both callers
        /// pass null.
        /// </summary>
        private void showSelectFilesDialog(string[] files)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            //reset the global fax data object
            Welveno.Dialogs.SendFax.FaxData.instance().reset();

            //show the select files page
            Welveno.Dialogs.SendFax.SelectFilesToFaxPage f = new Welveno.Dialogs.SendFax.SelectFilesToFaxPage();
            // As in showFaxInfoDialog, the main window stays hidden until the file selection
            // dialog closes.
            this.Hide();
            f.ShowDialog(this);
            this.Show();
        }


        /// <summary>
        /// Only offers setup: when Username equals NOT_SET it asks Yes/No, with Yes as the default,
        /// and on Yes opens the setup dialog modally. It returns nothing, so each caller checks
        /// Username again itself.
        /// </summary>
        private void checkIfAccountSetup()
        {
            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();

            //otherwise show the setup account dialog
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                DialogResult result = MessageBox.Show(this, "An account has not yet been set up - would you like to setup an account now?",
                                                      "Setup SolveNix Nice Account", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                //display the account setup if yes was clicked
                if (result.Equals(DialogResult.Yes))
                {
                    Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm setupAccount = new Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm();
                    setupAccount.ShowDialog(this);
                }
            }
        }


        #endregion

        /// <summary>
        /// Closing the main form ends Application.Run in Main.
        /// </summary>
        private void exitButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Same gate as the other handlers, then the credit dialog opens modally over the main
        /// window.
        /// </summary>
        private void purchaseCreditButton_Click(object sender, System.EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm solveNixCreditForm = new Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm();
            solveNixCreditForm.ShowDialog(this);
        }

        /// <summary>
        /// Opens setup directly, without the NOT_SET gate, so the dialog opens whether or not
        /// Username is already set.
        /// </summary>
        private void createNewAccountButton_Click(object sender, System.EventArgs e)
        {
            Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm setupAccountForm = new Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm();
            setupAccountForm.ShowDialog(this);
        }

        private void changeSettingsButton_Click(object sender, System.EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            Welveno.Preferences.PreferencesForm preferencesForm = new Welveno.Preferences.PreferencesForm();
            preferencesForm.ShowDialog(this);
        }

        /// <summary>
        /// Opened with Show, not ShowDialog, so the main window stays usable and each click opens
        /// another faxes window.
        /// </summary>
        private void viewUserFaxesButton_Click(object sender, System.EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            ViewMyFaxesForm viewMyFaxesForm = new ViewMyFaxesForm();
            viewMyFaxesForm.Show();
        }


        /// <summary>
        /// Same steps as changeSettingsButton_Click: gate on Username, then the preferences dialog
        /// modally.
        /// </summary>
        private void changeSettingsIcon_Click(object sender, EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            Welveno.Preferences.PreferencesForm preferencesForm = new Welveno.Preferences.PreferencesForm();
            preferencesForm.ShowDialog(this);
        }

        /// <summary>
        /// The send icon wired in InitializeComponent; it starts a fresh send flow with file
        /// selection.
        /// </summary>
        private void sendFaxIcon_Click(object sender, EventArgs e)
        {
            showSelectFilesDialog(null);
        }

        /// <summary>
        /// Same steps as viewUserFaxesButton_Click, including the modeless Show.
        /// </summary>
        private void myFaxesIcon_Click(object sender, EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            ViewMyFaxesForm viewMyFaxesForm = new ViewMyFaxesForm();
            viewMyFaxesForm.Show();
        }

        private void purchaseCreditIcon_Click(object sender, EventArgs e)
        {
            //check if account is setup
            checkIfAccountSetup();

            Welveno.Preferences.UserPreferences userPreferences = Welveno.Preferences.UserPreferences.instance();
            if (userPreferences.Username.Equals(Welveno.Preferences.UserPreferences.NOT_SET))
            {
                return;
            }

            Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm solveNixCreditForm = new Welveno.Dialogs.AddFaxCredit.AddSolveNixCreditForm();
            solveNixCreditForm.ShowDialog(this);
            // A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
            // released here explicitly.
            solveNixCreditForm.Dispose();
        }

        /// <summary>
        /// No gate, like createNewAccountButton_Click: setup is offered even when an account
        /// already exists.
        /// </summary>
        private void setupAccountIcon_Click(object sender, EventArgs e)
        {
            Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm setupAccountForm = new Welveno.Dialogs.CreateNewAccount.SetupNewAccountForm();
            setupAccountForm.ShowDialog(this);
        }

        private void exitIcon_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Mouse over handlers

        /// <summary>
        /// MouseHover fires only after the pointer rests on the icon, so the hint appears after a
        /// short pause; the matching MouseLeave clears it.
        /// </summary>
        private void exitIcon_MouseHover(object sender, EventArgs e)
        {
            hintLabel.Text = "Exit the application";
        }

        private void exitIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        private void sendFaxIcon_MouseHover(object sender, EventArgs e)
        {
            // hintLabel is 320 by 32 with text aligned bottom-left, so a hint this long wraps onto
            // a second line.
            hintLabel.Text = "Send a fax to anywhere in the world - Powered by SolveNix Nice";
        }

        private void sendFaxIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        private void myFaxesIcon_MouseHover(object sender, EventArgs e)
        {
            hintLabel.Text = "View your recent faxes, resend faxes and request fax refunds";
        }

        private void myFaxesIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        private void purchaseCreditIcon_MouseHover(object sender, EventArgs e)
        {
            hintLabel.Text = "Top up your SolveNix Credit";
        }

        private void purchaseCreditIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        private void setupAccountIcon_MouseHover(object sender, EventArgs e)
        {
            hintLabel.Text = "Register a new or exisiting SolveNix Nice user account";
        }

        private void setupAccountIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        private void changeSettingsIcon_MouseHover(object sender, EventArgs e)
        {
            hintLabel.Text = "Change Welveno application settings and preferences";
        }

        private void changeSettingsIcon_MouseLeave(object sender, EventArgs e)
        {
            hintLabel.Text = "";
        }

        /// <summary>
        /// Goes through openAddress, so the xdg-open fallback applies to this link too.
        /// </summary>
        private void poweredByPicture_Click(object sender, EventArgs e) {
            openAddress("http://www.provider.example");
        }

        /// <summary>
        /// Opens an address or a document with the shell's handler for it; where the runtime
        /// refuses that (Mono on Linux), xdg-open opens it.
        /// </summary>
        public static void openAddress(string address) {
            try {
                // Only Win32Exception triggers the fallback below; any other exception goes on to
                // the caller.
                System.Diagnostics.Process.Start(address);
            }
            catch (Win32Exception) {
                // The address is wrapped in quotes so that one containing spaces stays a single
                // argument to xdg-open.
                System.Diagnostics.Process.Start("xdg-open", "\"" + address + "\"");
            }
        }

        /// <summary>
        /// Runs a change to a control, or a message box over it, on the control's own thread and
        /// waits for it; the threads that call the service hand theirs over through it. Once the
        /// control's window is gone (its dialog closed meanwhile) the change is dropped.
        /// </summary>
        public static void onControlThread(Control control, MethodInvoker change) {
            // InvokeRequired is false on the control's own thread, so the change runs at once
            // without marshalling.
            if (!control.InvokeRequired) {
                change();
            }
            else if (control.IsHandleCreated) {
                // Invoke blocks the calling thread until change has run on the UI thread, and any
                // exception change throws is rethrown to that caller.
                control.Invoke(change);
            }
        }
        #endregion



        #endregion
    }
}
