/*
 * Exposes appSettings values as static properties and turns a bank's response into a log line plus
 * an HTML fragment. The properties read configuration on every access, so a missing key yields
 * null rather than an error. ProcessBankResponse logs under the caller's page name before building
 * its output.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Web;

namespace FT.GenericBL
{
    /// <summary>Payment gateway settings, read from web.config's appSettings of the same names.</summary>
    public static class PGConfigManager
    {
        public static string PG_UPIHDFC_MERCHANT_KEY { get { return ConfigurationManager.AppSettings["PG_UPIHDFC_MERCHANT_KEY"]; } }
        public static string PG_UPIHDFC_TRANS_TIMEOUT_VALUE { get { return ConfigurationManager.AppSettings["PG_UPIHDFC_TRANS_TIMEOUT_VALUE"]; } }
        public static string PG_UPIHDFC_TRANS_INTERVAL_VALUE { get { return ConfigurationManager.AppSettings["PG_UPIHDFC_TRANS_INTERVAL_VALUE"]; } }
        public static string PG_UPIHDFC_TRANS_STATUS_QUERY { get { return ConfigurationManager.AppSettings["PG_UPIHDFC_TRANS_STATUS_QUERY"]; } }
    }

    public static class GenericConfigManager
    {
        public static string PG_CONN_STRING { get { return ConfigurationManager.AppSettings["PG_CONN_STRING"]; } }
    }

    public static class CommonMethods
    {
        /// <summary>
        /// Logs the processed bank response and returns the markup the page shows for it:
        /// the transaction reference number and status, HTML-encoded.
        /// </summary>
        public static string ProcessBankResponse(string pageName, string bankCode, NameValueCollection nvcResponse, string strExtraParams)
        {
            string strLog = bankCode + " response:";
            // Each key and value goes into one log line in AllKeys order; for example, bank "X"
            // with TxnRefNo=1 and Status=S gives "X response: TxnRefNo=1 Status=S".
            foreach (string key in nvcResponse.AllKeys)
            {
                strLog += " " + key + "=" + nvcResponse[key];
            }
            LogWriter.WriteLog(pageName, "ProcessBankResponse", strLog, "PG");
            // Only TxnRefNo and Status are shown, each HTML-encoded; a missing key adds empty text
            // to the string.
            return "Transaction reference number : " + HttpUtility.HtmlEncode(nvcResponse["TxnRefNo"]) + "<br />Transaction status : " + HttpUtility.HtmlEncode(nvcResponse["Status"]);
        }
    }
}
