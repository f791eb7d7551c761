/*
 * Holds the send-fax wizard's entries in one process-wide object and fetches the usable countries
 * and accepted file extensions from the XML-RPC service. The first call to instance() builds the
 * object. Its constructor seeds the fields from user preferences and starts one thread per
 * download. SupportedCountries, getSupportedExtensions and isExtensionSupported read the
 * downloaded lists, while the plain properties pass values between wizard pages. reset restores
 * the preference-driven entries but keeps the downloaded lists.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

using Welveno.Datatypes;
using Welveno.Preferences;
using Welveno.XMLRPC;

namespace Welveno.Dialogs.SendFax {
    /// <summary>
    /// One shared instance holds the wizard's entries between pages. Creating it starts two
    /// background downloads, and the members that read their results wait for them. A download
    /// that failed in the background is made again by the member that reads it, on the
    /// caller's thread, which then gets its error.
    /// </summary>
    public class FaxData {
        public static String DEFAULT_COVER_LETTER_COMMENTS = "[enter cover page comments here]";

        private static FaxData theInstance = null;

        private String[] fileList;
        private bool allowDuplicates;
        private String recipientName;
        private String recipientEmail;
        private String subject;
        private int countryIndex;
        private String faxNumber;
        private String[] coverLetterComments;
        private bool disableCoverLetter;

        private Thread countryCodeDownloadThread = null;
        private SupportedCountry[] supportedCountries;

        private Thread supportedExtensionsDownloadThread = null;
        private StringCollection supportedExtensions;

        private PreparedFaxInfo preparedFaxInfo = null;
        private CalculatedFaxCost calculatedCost = null;

        /// <summary>
        /// Starts at READY_TO_UPLOAD. reset does not touch it, so a reused instance keeps whatever
        /// progress was last set.
        /// </summary>
        private FaxProgressEnum currentProgress = FaxProgressEnum.READY_TO_UPLOAD;

        private FaxData() {
            UserPreferences preferences = UserPreferences.instance();

            this.fileList = new String[0];
            this.allowDuplicates = false;
            // The preferred country index is used only when UseDefaultCountry is set; otherwise
            // the first entry, index 0, is chosen.
            this.countryIndex = preferences.UseDefaultCountry ? preferences.DefaultCountryIndex : 0;
            this.disableCoverLetter = preferences.DisableAutoCoverPage;
            // The cover comments begin as a one-element array holding the placeholder text.
            this.coverLetterComments = new String[]{ DEFAULT_COVER_LETTER_COMMENTS };

            // Start downloading the countries and the supported extensions
            countryCodeDownloadThread = new Thread(delegate() { try { downloadCountries(); } catch (Exception) { } });
            countryCodeDownloadThread.Name = "Download Countries Threads";
            countryCodeDownloadThread.Start();

            // On failure the field is put back to null. downloadExtensions assigns the empty
            // collection before filling it, so a half-filled list would otherwise look like a
            // finished download.
            supportedExtensionsDownloadThread = new Thread(delegate() { try { downloadExtensions(); } catch (Exception) { supportedExtensions = null; } });
            supportedExtensionsDownloadThread.Name = "Supported Extensions Thread";
            supportedExtensionsDownloadThread.Start();            
        }

        /// <summary>
        /// Synchronized on a static method locks the type. Two threads calling at once therefore
        /// cannot each build an instance and start duplicate downloads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static FaxData instance() {
            if (theInstance == null) {
                theInstance = new FaxData();
            }
            return theInstance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void reset()
        {
            UserPreferences preferences = UserPreferences.instance();

            this.fileList = new String[0];
            this.allowDuplicates = false;
            this.countryIndex = preferences.UseDefaultCountry ? preferences.DefaultCountryIndex : 0;
            this.disableCoverLetter = preferences.DisableAutoCoverPage;
            this.coverLetterComments = new String[] { DEFAULT_COVER_LETTER_COMMENTS };
        }

        public SupportedCountry[] SupportedCountries {
            get {
                // Join returns at once once the thread has ended, so later reads add no waiting.
                // If the retry below throws, the exception reaches the caller and the field stays
                // null for the next read.
                countryCodeDownloadThread.Join();
                if (supportedCountries == null) {
                    downloadCountries();
                }
                return supportedCountries;
            }
        }

        public String[] FileList {
            get { return this.fileList; }
            set { this.fileList = value; }
        }
        
        public bool AllowDuplicates {
            get { return this.allowDuplicates; }
            set { this.allowDuplicates = value; }
        }

        public String RecipientName {
            get { return this.recipientName; }
            set { this.recipientName = value; }
        }

        public String RecipientEmail {
            get { return this.recipientEmail; }
            set { this.recipientEmail = value; }
        }

        public String Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }

        public int CountryIndex
        {
            get { return this.countryIndex; }
            set { this.countryIndex = value; }
        }

        public String FaxNumber
        {
            get { return this.faxNumber; }
            set { this.faxNumber = value; }
        }

        public bool DisableCoverLetter
        {
            get { return this.disableCoverLetter; }
            set { this.disableCoverLetter = value; }
        }

        public String[] CoverLetterComments
        {
            get { return this.coverLetterComments; }
            set { this.coverLetterComments = value; }
        }

        public PreparedFaxInfo PreparedFaxInfo
        {
            get
            {
                return preparedFaxInfo;
            }

            set
            {
                preparedFaxInfo = value;
            }
        }

        public CalculatedFaxCost CalculatedCost
        {
            get { return this.calculatedCost; }
            set { this.calculatedCost = value; }
        }


        public FaxProgressEnum CurrentProgress
        {
            get { return this.currentProgress; }
            set { this.currentProgress = value; }
        }

        public bool isExtensionSupported(String extension) {
            // The argument is lowercased before the search, so "PDF" and "pdf" look up the same
            // entry. Entries from the server are compared as received, and a null extension throws
            // NullReferenceException.
            return getSupportedExtensions().Contains(extension.ToLower());
        }

        private void downloadExtensions() {
            EvbeBexClient agent = new EvbeBexClient();
            CookComputing.XmlRpc.XmlRpcStruct supportedFileExtensions = agent.getSupportedFileExtensions();

            this.supportedExtensions = new StringCollection();
            // Both arrays from the response go into one collection, conversion extensions first,
            // then preferred ones. A missing key or a value that is not a string array makes the
            // cast throw.
            this.supportedExtensions.AddRange((String[])supportedFileExtensions["ConversionExtensions"]);
            this.supportedExtensions.AddRange((String[])supportedFileExtensions["PreferredExtensions"]);
        }

        private void downloadCountries() {
            EvbeBexClient agent = new EvbeBexClient();
            CookComputing.XmlRpc.XmlRpcStruct[] supportedCountryList = agent.getSupportedCountryList();

            ArrayList usableSupportedCountries = new ArrayList();
            foreach (CookComputing.XmlRpc.XmlRpcStruct supportedCountryStruct in supportedCountryList) {
                // Only entries whose Status converts to 1 are kept, in server order. For example,
                // statuses 1, 0, 1 give an array of two countries.
                if (Convert.ToInt32(supportedCountryStruct["Status"]) == 1) {
                    usableSupportedCountries.Add(new SupportedCountry(supportedCountryStruct));
                }
            }
            this.supportedCountries = new SupportedCountry[usableSupportedCountries.Count];
            usableSupportedCountries.CopyTo(this.supportedCountries);
        }

        public String toString() {
            return "";
        }

        /// <summary>
        /// Waits for the download, as SupportedCountries does.
        /// </summary>
        public StringCollection getSupportedExtensions() {
            // Same pattern as SupportedCountries: wait for the thread, then retry on this thread
            // if the field is null. A failed retry that throws inside AddRange can leave a partly
            // filled collection behind.
            supportedExtensionsDownloadThread.Join();
            if (this.supportedExtensions == null) {
                downloadExtensions();
            }
            return this.supportedExtensions;
        }
    }
}
