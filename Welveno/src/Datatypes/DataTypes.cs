/*
 * Turns XML-RPC reply structs from the SolveNix calls named in the comment above each class into
 * typed objects, one class per reply shape. Every class is filled entirely inside its constructor,
 * so an object exists only once every key it reads was present and convertible. The classes share
 * no state and never call one another: a reply struct goes into the matching constructor and comes
 * out as public fields. Values come out of the struct as boxed objects and are taken in two ways.
 * A direct cast such as (int) or (string) needs the boxed type to match exactly, while a Convert
 * call also accepts other convertible types such as numeric strings.
 */
using System;
using CookComputing.XmlRpc;

namespace Welveno.Datatypes
{
    #region SolveNix API
    //solvenix.supportedcountries
    public class SupportedCountry
    {
        #region Properties
        public bool Status;
        public string Error;
        public int CountryId;
        public string Country;
        public int CountryCode;
        #endregion Properties

        /// <summary>
        /// Every reply type except SolveNixCreditAmount follows the same pattern: Status is true only
        /// when the reply's Status converts to exactly 1, and then only the payload fields are
        /// read; otherwise only Error is read and the payload fields keep their defaults (0, null,
        /// '\0' or false). A missing key makes the indexer throw instead of falling back to the
        /// error path.
        /// </summary>
        public SupportedCountry(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // The direct (int) cast only unboxes a boxed int, so this key must arrive as an
                // XML-RPC integer, and a null value throws. CountryCode on the next lines goes
                // through Convert.ToInt32 and also accepts a numeric string such as "27".
                CountryId = (int)data["CountryId"];
                Country = (string)data["Country"];
                CountryCode = Convert.ToInt32(data["CountryCode"]);
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.statuscodes
    public class StatusCode
    {
        #region Properties
        public bool Status;
        public string Error;
        public int StatusId;
        public string Description;
        #endregion Properties

        public StatusCode(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // StatusId is unboxed directly and so must be an integer in the reply, while
                // Status above goes through Convert and tolerates a string "1".
                StatusId = (int)data["StatusId"];
                Description = (string)data["Description"];
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.faxstatus
    public class FaxStatus
    {
        #region Properties
        public bool Status;
        public string Error;
        /// <summary>
        /// Stored as a single character rather than a number, which lets a status be a letter code
        /// taken from the reply.
        /// </summary>
        public char FaxStatusId;
        public string Description;
        #endregion Properties

        public FaxStatus(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // Convert.ToChar on a boxed string succeeds only when the string is exactly one
                // character long, so "A" gives 'A' and "AB" or "" throws. On a boxed integer it
                // gives the character with that code, so 65 gives 'A'.
                FaxStatusId = Convert.ToChar(data["FaxStatusId"]);
                Description = (string)data["Description"];
            }
            else
                Error = (string)data["Error"];
        }
    }

    //Termsandconditions
    public class TermsAndConditions
    {
        #region Properties
        public bool Status;
        public string Error;
        public string TandC;
        #endregion Properties

        public TermsAndConditions(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            // Only TandC is read on success, so the whole terms text arrives as one string.
            if (Status)
                TandC = (string)data["TandC"];
            else 
                Error = (string)data["Error"];
        }
    }

    //solvenix.appversion
    public class AppVersionInfo
    { 
        #region Properties
        public bool Status;
        public string Error;
        public string HTTPDownload;
        public string Version;
        #endregion Properties

        public AppVersionInfo(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                HTTPDownload = (string)data["HTTPDownload"];
                Version = (string)data["Version"];
            }
            else
                Error = (string)data["Error"];
        }
    }
    
    //solvenix.FaxLimits
    public class FaxLimits
    {
        #region Properties
        public bool Status;
        public string Error;
        private int MaxPages;
        private long MaxFileSizeBytes;
        private int MaxSolveNixCreditRetry;
        private int DialsPerQueue;
        private float NR_ChangeFaxNumber;
        private float NR_EachRetry;
        #endregion Properties

        public FaxLimits(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                MaxPages = (int)data["MaxPages"];
                // The value is unboxed as int and then widened to long, so the reply must send it
                // as an XML-RPC integer even though the field could hold larger sizes.
                MaxFileSizeBytes = (int)data["MaxFileSizeBytes"];
                MaxSolveNixCreditRetry = (int)data["MaxSolveNixCreditRetry"];
                DialsPerQueue = (int)data["DialsPerQueue"];
                // Fees are read as double and narrowed to float, like the prices, so a fractional
                // value in the reply is kept.
                NR_ChangeFaxNumber = (float)Convert.ToDouble(data["NR_ChangeFaxNumber"]);
                NR_EachRetry = (float)Convert.ToDouble(data["NR_EachRetry"]);
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.calculatedfaxcost
    public class CalculatedFaxCost
    {
        #region Properties
        public bool Status;
        public string Error;
        public string HTTPPreparedFile;
        public string PreparedFile;
        /// <summary>
        /// Kept as float, so only about seven significant digits survive the narrowing from double.
        /// For example, 1234567.89 is stored as 1234567.875.
        /// </summary>
        public float USDPrice;
        public int PagesUploaded;
        #endregion Properties

        public CalculatedFaxCost(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                HTTPPreparedFile = (string)data["HTTPPreparedFile"];
                PreparedFile = (string)data["PreparedFile"];
                USDPrice = (float)Convert.ToDouble(data["USDPrice"]);
                // PagesUploaded is unboxed directly, unlike the price on the line above, so a page
                // count sent as a double or a string throws InvalidCastException.
                PagesUploaded = (int)data["PagesUploaded"];
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.PricingInfo
    public class PricingInfo
    {
        #region Properties
        public bool Status;
        public string Error;
        /// <summary>
        /// The reply keys do not match these names. 1Page_SolveNixCredit and NPage_SolveNixCredit
        /// fill the credit costs, and 1Page_OnceOff and NPage_OnceOff fill the CC costs.
        /// </summary>
        public float OnePageCostUsingSolveNixCredit;
        public float OnePageCostUsingCC;
        public float CostUsingSolveNixCreditForMaxPages;
        public float CostUsingCCForMaxPages;
        #endregion Properties

        public PricingInfo(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // Keys beginning with a digit are looked up as plain strings, so they work here
                // even though they could not be C# identifiers.
                OnePageCostUsingSolveNixCredit = (float)Convert.ToDouble(data["1Page_SolveNixCredit"]);
                OnePageCostUsingCC = (float)Convert.ToDouble(data["1Page_OnceOff"]);
                CostUsingSolveNixCreditForMaxPages = (float)Convert.ToDouble(data["NPage_SolveNixCredit"]);
                CostUsingCCForMaxPages = (float)Convert.ToDouble(data["NPage_OnceOff"]);
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.userinfo
    public class UserInfo
    {
        #region Properties
        public bool Status;
        public string Error;
        public string Name;
        public string BusinessName;
        public string UserEmail;
        public string PrimaryPhone;
        public string PrimaryFax;
        public bool DisableAutoCoverPage;
        #endregion Properties

        public UserInfo(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                Name = (string)data["Name"];
                BusinessName = (string)data["BusinessName"];
                UserEmail = (string)data["UserEmail"];
                PrimaryPhone = (string)data["PrimaryPhone"];
                PrimaryFax = (string)data["PrimaryFax"];
                // Only an exact 1 disables the automatic cover page. A reply of 0, 2 or "true" all
                // leave DisableAutoCoverPage false, and "true" throws inside Convert.ToInt32.
                DisableAutoCoverPage = Convert.ToInt32(data["DisableAutoCoverPage"]) == 1;
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.SolveNixCreditBalance
    public class SolveNixCreditBalance
    {
        #region Properties
        public bool Status;
        public string Error;
        /// <summary>
        /// The balance passes through a double before being narrowed, so an integer balance such as
        /// 50 is stored as 50.0f.
        /// </summary>
        public float USDBalance;
        #endregion Properties

        public SolveNixCreditBalance(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
                USDBalance = (float)Convert.ToDouble(data["USDBalance"]);
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.faxitcreditamounts
    public class SolveNixCreditAmount
    {
        #region Properties
        public int SolveNixCreditPurchaseId;
        public float USDAmount;
        public float USDBonus;
        #endregion Properties

        /// <summary>
        /// There is no Status check and no Error field here, so all three keys must be present in
        /// the struct. A failure reply without them makes the indexer throw.
        /// </summary>
        public SolveNixCreditAmount(XmlRpcStruct data)
        {
            SolveNixCreditPurchaseId = (int)data["SolveNixCreditPurchaseId"];
            USDAmount = (float)Convert.ToDouble(data["USDAmount"]);
            USDBonus = (float)Convert.ToDouble(data["USDBonus"]);
        }
    }

    //solvenix.faxitpreparedfileinfo
    public class PreparedFaxInfo
    {
        #region Properties
        public bool Status;
        public string Error;
        public string HTTPPreparedFile;
        public string PreparedFile;
        #endregion Properties

        public PreparedFaxInfo(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                HTTPPreparedFile = (string)data["HTTPPreparedFile"];
                PreparedFile = (string)data["PreparedFile"];
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.sendfax
    public class SendFaxResult
    {
        #region Properties
        public bool Status;
        public string Error;
        public int EvbeBexJobId;
        #endregion Properties

        public SendFaxResult(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            // Convert.ToInt32 accepts the job id as an integer or a numeric string, so "1042" and
            // 1042 both give 1042. MyFaxInfo instead reads the same key with a direct cast and
            // accepts only an integer.
            if (Status)
                EvbeBexJobId = Convert.ToInt32(data["EvbeBexJobId"]);
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.myfaxes
    public class MyFaxInfo
    {
        #region Properties
        public bool Status;
        public string Error;
        public int JobId;
        public string Date;
        public string ReceiverName;
        public string FaxNumber;
        public int CountryId;
        public string Subject;
        public char FaxStatusId;
        public string Description;
        public bool RequeueAllowed;
        public bool RefundAllowed;
        #endregion Properties

        public MyFaxInfo(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // The reply key is EvbeBexJobId but it is stored as JobId; MyFaxInfo and
                // SendFaxResult therefore use different field names for the same reply key.
                JobId = (int)data["EvbeBexJobId"];
                Date = (string)data["Date"];
                ReceiverName = (string)data["ReceiverName"];
                FaxNumber = (string)data["FaxNumber"];
                CountryId = (int)data["CountryId"];
                Subject = (string)data["Subject"];
                // FaxStatusId is read with the same one-character rule as FaxStatus, so both
                // classes hold status codes of the same char form.
                FaxStatusId = Convert.ToChar(data["FaxStatusId"]);
                // The description comes from the FaxStatusDescription key rather than Description,
                // although the field keeps the shorter name used by FaxStatus.
                Description = (string)data["FaxStatusDescription"];
                // The two permission flags are true only when their reply value is exactly 1. The
                // reply keys RefundFaxAllowed and RequeueFaxAllowed map to the shorter field
                // names.
                RefundAllowed = Convert.ToInt32(data["RefundFaxAllowed"]) == 1;
                RequeueAllowed = Convert.ToInt32(data["RequeueFaxAllowed"]) == 1;
            }
            else
                Error = (string)data["Error"];
        }
    }

    //solvenix.getevbebexinfo
    public class EvbeBexJob
    {
        #region Properties
        public bool Status;
        public string Error;
        public int JobId;
        public int StatusId;
        public string DateCreated;
        public string LastUpdated;
        public string ReceiverName;
        public int CountryId;
        public string FaxNumber;
        public string Subject;
        public string SenderEmail;
        public string ReceiverEmail;
        public string CoverPageComments;
        public bool ReceiverNotified;
        public string HTTPFile;
        public float USDPricePaid;
        public int PagesUploaded;
        public int PagesSent;
        public int PagesTotal;
        public int TimesQueued;
        public int DialsAttempted;
        public int DialsMax;
        public char FaxStatusId;
        public string FaxStatusDescription;
        public string FaxStatusMsg;
        #endregion Properties

        public EvbeBexJob(XmlRpcStruct data)
        {
            Status = Convert.ToInt32(data["Status"]) == 1;
            if (Status)
            {
                // Every integer on the success path of this constructor is taken with a direct
                // unbox, so each of these keys must arrive as an XML-RPC integer.
                StatusId = (int)data["StatusId"];
                DateCreated = (string)data["DateCreated"];
                LastUpdated = (string)data["LastUpdated"];
                ReceiverName = (string)data["ReceiverName"];
                CountryId = (int)data["CountryId"];
                FaxNumber = (string)data["FaxNumber"];
                Subject = (string)data["Subject"];
                SenderEmail = (string)data["SenderEmail"];
                ReceiverEmail = (string)data["ReceiverEmail"];
                CoverPageComments = (string)data["CoverPageComments"];
                // Unlike the other flags, Notified is unboxed with (int) before the comparison. A
                // reply of "1" as a string therefore throws, while an integer 1 gives true.
                ReceiverNotified = (int)data["Notified"] == 1;
                HTTPFile = (string)data["HTTPFile"];
                USDPricePaid = (float)Convert.ToDouble(data["USDPricePaid"]);
                PagesUploaded = (int)data["PagesUploaded"];
                PagesSent = (int)data["PagesSent"];
                PagesTotal = (int)data["PagesTotal"];
                TimesQueued = (int)data["TimesQueued"];
                DialsAttempted = (int)data["DialsAttempted"];
                DialsMax = (int)data["DialsMax"];
                // The status id is first taken as a string so that it can be tested for blankness
                // before conversion. A non-string value here throws InvalidCastException.
                string strFaxStatusId = (string)data["FaxStatusId"];
                // An empty or whitespace-only status such as "" or "   " becomes ' ' instead of
                // reaching Convert.ToChar, which would throw on it. A value like "Q" becomes 'Q'.
                // The length test uses the trimmed text, but the conversion uses the untrimmed
                // string.
                FaxStatusId = strFaxStatusId.Trim().Length > 0 ? Convert.ToChar(strFaxStatusId) : ' ';
                FaxStatusDescription = (string)data["FaxStatusDescription"];
                FaxStatusMsg = (string)data["FaxStatusMsg"];
            }
            else
                Error = (string)data["Error"];
        }
    }
    #endregion SolveNix API
}
