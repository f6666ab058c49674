using System.Web.Script.Serialization;

namespace FT.iNetNet
{
    /// <summary>The JSON body of a status query to the bank's UPI service.</summary>
    public class HDFCUPIBankRequestInJSON
    {
        public string requestMsg;
        public string pgMerchantId;

        public string GetHDFCUPIBankRequestInJSON()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
