/*
 * Shows the outcome of a UPI collect request whose encrypted, pipe-delimited acknowledgement and
 * encrypted merchant id arrive in the query string. On first load Page_Load resets a session
 * elapsed-time counter, starts UPITimer and calls GetUPITick. GetUPITick decrypts and splits the
 * acknowledgement, then either passes a FAILED reply to setTransactionResponseParams or shows an
 * in-process message. It can also post an encrypted status query as JSON to the configured URL and
 * hand the decrypted reply to setTransactionResponseParams, which maps it to named fields for
 * CommonMethods.ProcessBankResponse. Session keys CompTimerDuration and AccountNo carry state
 * between these calls and are cleared once a result is shown.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using FT.GenericBL;
using UPIKit;

using System.Data;

using FT.iNetNet;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography;

public partial class ResultUPIHDFC : System.Web.UI.Page
{
  #region global variables declaration
    /// <summary>
    /// Shared key for every UPISecurity.Encrypt and Decrypt call here: the incoming query values,
    /// the outgoing status request and the status reply.
    /// </summary>
    string MerchantKey = PGConfigManager.PG_UPIHDFC_MERCHANT_KEY;

    /// <summary>
    /// Total time allowed before the status query; it is compared with the sum of timer intervals
    /// kept in Session["CompTimerDuration"]. A non-numeric config value throws while the page
    /// object is being built.
    /// </summary>
    int intTotalTimerDuration = Convert.ToInt32(PGConfigManager.PG_UPIHDFC_TRANS_TIMEOUT_VALUE);
    string strURL = string.Empty;
    string postData = string.Empty;
    /// <summary>
    /// Encrypted acknowledgement, re-read from the query string on every request; GetUPITick
    /// decrypts it again on each call.
    /// </summary>
    string strMeRes = string.Empty;
    /// <summary>
    /// Decrypted only on first load; on postbacks it holds the query-string value as received.
    /// </summary>
    string strMerchantId = string.Empty;
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
      try
        {
            string strReq = string.Empty;

            strMeRes = Convert.ToString(Request.QueryString["UPIRes"]);

            strMerchantId = Convert.ToString(Request.QueryString["MerchantId"]);
            if (!IsPostBack)
            {

                // Clearing the counter makes the next Convert.ToInt32 on it return 0, so timing
                // starts over for each new page visit.
                Session["CompTimerDuration"] = null;
                UPITimer.Enabled = true;
                UPITimer.Interval = Convert.ToInt32(PGConfigManager.PG_UPIHDFC_TRANS_INTERVAL_VALUE);
                if (!string.IsNullOrEmpty(strMeRes))
                {
                    // The decrypted request is used only for the log line below; GetUPITick
                    // decrypts strMeRes itself.
                    strReq = UPISecurity.Decrypt(strMeRes, MerchantKey);
                    strMerchantId = UPISecurity.Decrypt(strMerchantId, MerchantKey);
                    FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "Page_Load", "Transaction Request initiated", "PG");
                    FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "Page_Load", "strReq : " + strReq + " ", "PG");
                    // Called directly so the acknowledgement is handled at once rather than only
                    // after the first timer interval.
                    GetUPITick(sender, e);
                }
            }


        }
        catch (Exception ex)
        {
            FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "Page_Load", ex.Message, "PG");

        }

    }

    /// <summary>
    /// Any exception, such as a reply with fewer than 14 fields (index 13 is read), falls to the
    /// outer catch and is only logged, which leaves the page in whatever state it had reached.
    /// </summary>
    public void GetUPITick(object sender, EventArgs e)
    {
        try
        {

          string strRes = string.Empty;
          String[] paramArray = null;

          NameValueCollection nvcRequestFieldValues = new NameValueCollection();
          Database upiDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
          // Adds one timer interval per call; with an interval of 5000 and a total of 30000 the
          // counter reaches the limit on the sixth call.
          int intCompTimerDuration = Convert.ToInt32(Session["CompTimerDuration"]);
          intCompTimerDuration = intCompTimerDuration + UPITimer.Interval;
          Session["CompTimerDuration"] = intCompTimerDuration;
          // Only the session copy keeps the running total; the local is reloaded from the session
          // before the comparison below.
          intCompTimerDuration = 0;
          strRes = UPISecurity.Decrypt(strMeRes, MerchantKey);
          paramArray = strRes.Split('|');
          // Kept in session because setTransactionResponseParams reads the account number from
          // there rather than from its array argument.
          Session["AccountNo"] = paramArray[13];
          FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", "Trans Request ACK Status: " + paramArray[3] + " - ", "PG");
            if (paramArray[3] == "FAILED")
            {
                UPITimer.Enabled = false;
              divUPIHDFCTransLoader.Visible = false;
                divUPIHDFCTransComplete.Visible = true;
              divTransactionStatus.InnerHtml = HttpUtility.HtmlEncode(paramArray[4]);
              // The processed response replaces the encoded text set just above;
              // setTransactionResponseParams also stops the timer, switches the panels and clears
              // the session keys.
              divTransactionStatus.InnerHtml = setTransactionResponseParams(paramArray);

                FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", "Response recorded for Invalid UPI ID | Transaction No: " + paramArray[1] + " ", "PG");
                return;
            }
            else
            {
                divUPIHDFCTransLoader.Visible = true;
                divUPIHDFCTransComplete.Visible = false;
                // Field 4 of the acknowledgement is shown as the waiting message while the loader
                // panel is visible.
                lblUPIHDFCTransLoader.Text = HttpUtility.HtmlEncode(paramArray[4]);
            }

            // The in-process message needs fields 0 and 1 to be present and the acknowledgement
            // not to be FAILED. A FAILED reply has returned above with its processed response; any other
            // reply is shown as a failure and the elapsed-time counter is cleared.
            if (!string.IsNullOrEmpty(paramArray[0]) && !string.IsNullOrEmpty(paramArray[1]) && !string.IsNullOrEmpty(paramArray[3]) && paramArray[3] != "FAILED")
            {

                FT.LogWriter.WriteLog("ResultUPIHDFC.cs", "GetUPItick", "Txn No:" + paramArray[0] + " UPI Ref No: " + paramArray[1], "PG");


                if ((paramArray[0].Length > 0) && (paramArray[1].Length > 0))
                {
                    divTransactionStatus.InnerHtml = "Your Transaction with Refernece No: " + HttpUtility.HtmlEncode(paramArray[0]) + " and UPI Ref No: " + HttpUtility.HtmlEncode(paramArray[1]) + " is in Process, Kindly check the status in Funds Report/Funds View";
                    UPITimer.Enabled = false;
                    divUPIHDFCTransLoader.Visible = false;
                    divUPIHDFCTransComplete.Visible = true;

                }

                else
                {
                    intCompTimerDuration = 0;

                    intCompTimerDuration = Convert.ToInt32(Session["CompTimerDuration"]);
                    // The status query is made only once the accumulated intervals reach the
                    // configured total.
                    if (intCompTimerDuration >= intTotalTimerDuration)
                    {

                        FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", "Final API call to fetch response", "PG");
                        strURL = PGConfigManager.PG_UPIHDFC_TRANS_STATUS_QUERY;

                        // Query text is the merchant id, field 0 and field 1 of the
                        // acknowledgement, then a run of empty fields and two NA fields, encrypted
                        // with the merchant key before sending.
                        string unEnctxt = strMerchantId + "|" + paramArray[0] + "|" + paramArray[1] + "||||||||||NA|NA";

                        string req = UPISecurity.Encrypt(unEnctxt, MerchantKey);


                        HttpWebRequest request = null;
                        // The callback accepts a certificate only when there are no policy errors;
                        // ServicePointManager settings are process-wide and also affect other
                        // outgoing requests.
                        ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(customCertificateValidation);
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        ServicePointManager.DefaultConnectionLimit = 9999;
                        HDFCUPIBankRequestInJSON oHDFCUPIBankRequest = new HDFCUPIBankRequestInJSON();
                        oHDFCUPIBankRequest.requestMsg = req;
                        oHDFCUPIBankRequest.pgMerchantId = strMerchantId;
                        // The encrypted query and the merchant id are wrapped into the JSON body
                        // that is posted.
                        postData = oHDFCUPIBankRequest.GetHDFCUPIBankRequestInJSON();

                        request = (HttpWebRequest)WebRequest.Create(strURL);
                        request.Method = "POST";
                        request.ContentType = "application/json;";
                        request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

                        // ContentLength must match the UTF-8 byte count, not the character count,
                        // or the write to the request stream fails.
                        byte[] requestData = Encoding.UTF8.GetBytes(postData);
                        request.ContentLength = requestData.Length;

                        request.AllowAutoRedirect = true;
                        Stream requestStream = request.GetRequestStream();
                        requestStream.Write(requestData, 0, requestData.Length);
                        requestStream.Close();
                        // Get response 
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {

                            string responseDetails = sr.ReadToEnd();
                            string responseFromUPIHDFC = string.Empty;
                            // A reply that cannot be decrypted is logged and leaves
                            // responseFromUPIHDFC empty, so it is shown as a failure below.
                            try
                            {
                                responseFromUPIHDFC = UPISecurity.Decrypt(responseDetails, MerchantKey);
                            }
                            catch (Exception ex1)
                            {
                                FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", ex1.Message, "PG");
                            }
                            if (!string.IsNullOrEmpty(responseFromUPIHDFC))
                            {
                                strRes = responseFromUPIHDFC;
                                // From here paramArray holds the status reply rather than the
                                // original acknowledgement.
                                paramArray = strRes.Split('|');
                                divTransactionStatus.InnerHtml = setTransactionResponseParams(paramArray);
                                FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick:Transaction Details:", Convert.ToString(nvcRequestFieldValues), "PG");
                                FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", "Response fetched from API call and Timer disabled ", "PG");
                            }
                            else
                            {
                              Session["CompTimerDuration"] = null;
                              // paramArray is still the original acknowledgement here, so field 0
                              // is the reference from the first reply.
                              divTransactionStatus.InnerHtml = "Transaction reference number : " + HttpUtility.HtmlEncode(paramArray[0]) + "<br />Transaction status : FAILURE";
                            }
                        }
                        // Release the resources of stream object
                        requestStream.Close();
                        response.Close();
                    }
                }
            }
            else
            {
              Session["CompTimerDuration"] = null;
              divTransactionStatus.InnerHtml = "Transaction reference number : " + HttpUtility.HtmlEncode(paramArray[0]) + "<br />Transaction status : FAILURE";
            }


        }
        catch (Exception ex)
        {
            FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "GetUPITick", ex.Message, "PG");
        }
    }
    /// <summary>
    /// Maps fields 0 to 6 and 8 of a pipe-split reply (field 7 is skipped) plus the session account
    /// number into named values and returns the HTML text from CommonMethods.ProcessBankResponse.
    /// Fewer than nine fields throws, which is caught and logged, and the method then returns an
    /// empty string without stopping the timer or switching the panels.
    /// </summary>
    public string setTransactionResponseParams(string[] paramsArray)
    {
      string strResult = string.Empty;
      try
      {

        #region Set Transaction response params
        NameValueCollection nvcResponseFieldValues = new NameValueCollection();
        nvcResponseFieldValues.Add("UPITxnRefNo", paramsArray[0].Trim());
        nvcResponseFieldValues.Add("TxnRefNo", paramsArray[1].Trim());
        nvcResponseFieldValues.Add("Amount", paramsArray[2].Trim());
        nvcResponseFieldValues.Add("ResponseTime", paramsArray[3].Trim());
        nvcResponseFieldValues.Add("Status", paramsArray[4].Trim());
        nvcResponseFieldValues.Add("StatusDescription", paramsArray[5].Trim());
        nvcResponseFieldValues.Add("ResponseCode", paramsArray[6].Trim());
        nvcResponseFieldValues.Add("VPABuyer", paramsArray[8].Trim());
        nvcResponseFieldValues.Add("AccountNo", Convert.ToString(Session["AccountNo"]));
        Session["CompTimerDuration"] = null;
        string transactionStatusDescription = paramsArray[3];
        string strResponseCode = paramsArray[6].Trim();
        // Field 3 picks which log message is written; it does not change the values passed on for
        // processing.
        if (transactionStatusDescription == "FAILED" || transactionStatusDescription == "SUCCESS")
        {
          FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "001-00-624383-Collect Request Initialization Status :", transactionStatusDescription + "UPITxnRefNo" + paramsArray[0].Trim(), "PG");
        }
        else
        {
          FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "001-00-624383-Transaction Status :", "UPITxnRefNo" + paramsArray[0].Trim() + " Response code :" + strResponseCode + " Response Status :" + paramsArray[4].Trim(), "PG");
        }
        
        strResult = CommonMethods.ProcessBankResponse("ResultUPIHDFC.aspx", "UPIHDFC", nvcResponseFieldValues, "");
        #endregion Set Transaction response params
        // Stopping the timer and showing the completion panel ends polling once a response has
        // been processed.
        UPITimer.Enabled = false;
        divUPIHDFCTransLoader.Visible = false;
        divUPIHDFCTransComplete.Visible = true;
        // Cleared so a later visit cannot reuse this transaction's account number.
        Session["AccountNo"] = null;
      }
      catch (Exception ex)
      {
        FT.LogWriter.WriteLog("ResultUPIHDFC.aspx", "setTransactionResponseParams", ex.Message, "PG");
      }
      return strResult;
    }
    private bool customCertificateValidation(Object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
    {
        // Accepts the server certificate only when the TLS handshake reports no policy errors.
        return error == System.Net.Security.SslPolicyErrors.None;
    }
}
