namespace WebTicketing.API
{
    public partial class WebForm1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden activeTab;

        protected global::System.Web.UI.WebControls.Button btTestRunning;

        protected global::System.Web.UI.WebControls.Button btnSaveConfig;

        protected global::System.Web.UI.WebControls.Button btnChangeConfig;

        protected global::System.Web.UI.WebControls.Button btnProtokoll;

        protected global::System.Web.UI.WebControls.Button btnHTMLConvert;

        protected global::System.Web.UI.WebControls.Button btnHTMLConvertToText;

        protected global::System.Web.UI.WebControls.TextBox meResult;
    }
}
