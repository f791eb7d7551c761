/*
 * Declares a typed client for a remote XML-RPC service: each method's attribute gives the remote
 * method name, and a proxy the CookComputing library builds from this interface turns a call into
 * a request for that name. Remote names fall under two prefixes, AlneNix and EvbeBex, mixed within
 * one interface and so one endpoint. Arguments go as one XmlRpcStruct of named members, and
 * results come back as a struct or an array of structs, so member names and types are checked only
 * at run time.
 */
using CookComputing.XmlRpc;
namespace Welveno.XMLRPC

{
    // Interface describing the methods that the Welveno component uses for XML-RPC calls

    [XmlRpcUrlAttribute("dummyURL")] // We don't need a URL defined here - we can set it dynamically before the XML-RPC call

    interface IAlneNix : IXmlRpcProxy
    {
        /// <summary>
        /// The attribute string, not the C# name, is what the request carries, so renaming
        /// validateUser is harmless but editing the string calls a different remote method.
        /// </summary>
        [XmlRpcMethodAttribute("AlneNix/validateUserLogonCredentials")]

        XmlRpcStruct validateUser(XmlRpcStruct args);



        [XmlRpcMethodAttribute("AlneNix/getStatusCodes")]

        XmlRpcStruct[] getStatusCodes();



        /// <summary>
        /// Also renamed: getSupportedCountryList requests the remote getSupportedCountries.
        /// </summary>
        [XmlRpcMethodAttribute("EvbeBex/getSupportedCountries")]

        XmlRpcStruct[] getSupportedCountryList();



        [XmlRpcMethodAttribute("EvbeBex/getFaxStatusCodes")]

        XmlRpcStruct[] getFaxStatusCodes();



        [XmlRpcMethodAttribute("EvbeBex/getSolveNixCreditBalance")]

        XmlRpcStruct getSolveNixCreditBalance(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/deletePreviewFax")]

        XmlRpcStruct deletePreviewFax(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/sendFaxUsingSolveNixCredit")]

        XmlRpcStruct sendFaxUsingSolveNixCredit(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/getEvbeBexJob")]

        XmlRpcStruct getEvbeBexJob(XmlRpcStruct args);



        [XmlRpcMethodAttribute("AlneNix/getTermsAndConditions")]

        XmlRpcStruct getTermsAndConditions();



        [XmlRpcMethodAttribute("AlneNix/preValidateCreditCardNumber")]

        XmlRpcStruct preValidateCreditCardNumber(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/getFaxLimits")]

        XmlRpcStruct getFaxLimits();



        [XmlRpcMethodAttribute("AlneNix/getVersionInfo")]

        XmlRpcStruct getVersionInfo(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/registerUser")]

        XmlRpcStruct registerUser(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/sendFaxUsingCreditCard")]

        XmlRpcStruct sendFaxUsingCreditCard(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/getSolveNixCreditPurchases")]

        XmlRpcStruct[] getSolveNixCreditPurchases();



        [XmlRpcMethodAttribute("EvbeBex/purchaseSolveNixCredit")]

        XmlRpcStruct purchaseSolveNixCredit(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/prepareFax")]

        XmlRpcStruct prepareFax(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/calculateFaxCost")]

        XmlRpcStruct calculateFaxCost(XmlRpcStruct args);



        [XmlRpcMethodAttribute("AlneNix/changeUserPassword")]

        XmlRpcStruct changeUserPassword(XmlRpcStruct args);



        [XmlRpcMethodAttribute("AlneNix/updateUserInfo")]

        XmlRpcStruct updateUserInfo(XmlRpcStruct args);



        /// <summary>
        /// Unlike the other array-returning methods, this one takes an argument struct.
        /// </summary>
        [XmlRpcMethodAttribute("EvbeBex/getMySentFaxes")]

        XmlRpcStruct[] getMySentFaxes(XmlRpcStruct args);

        [XmlRpcMethodAttribute("EvbeBex/requeueFaxAllowed")]

        XmlRpcStruct requeueFaxAllowed(XmlRpcStruct args);



        /// <summary>
        /// requeueFaxAllowed and requeueFax are separate requests, and nothing here links them, so
        /// any check-then-act order is up to the caller.
        /// </summary>
        [XmlRpcMethodAttribute("EvbeBex/requeueFax")]

        XmlRpcStruct requeueFax(XmlRpcStruct args);





        [XmlRpcMethodAttribute("EvbeBex/refundFaxAllowed")]

        XmlRpcStruct refundFaxAllowed(XmlRpcStruct args);



        [XmlRpcMethodAttribute("EvbeBex/refundFax")]

        XmlRpcStruct refundFax(XmlRpcStruct args);





        /// <summary>
        /// Returns a single struct despite the plural name; its members are set by the server.
        /// </summary>
        [XmlRpcMethodAttribute("EvbeBex/getSupportedFileExtensions")]

        XmlRpcStruct getSupportedFileExtensions();
    }
}
