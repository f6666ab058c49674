public partial class ResultUPIHDFC
{
    protected global::System.Web.UI.Timer UPITimer;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divUPIHDFCTransLoader;
    protected global::System.Web.UI.WebControls.Label lblUPIHDFCTransLoader;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divUPIHDFCTransComplete;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divTransactionStatus;
}
