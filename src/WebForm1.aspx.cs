/*
 * Code-behind for a diagnostic page whose buttons write into the meResult text box: runtime and
 * version information, protocol messages, and HTML conversions through StammdatenService, or
 * redirect to configuration save and edit handlers. Each handler creates its own service, and the
 * conversion buttons read and overwrite the same text box, so one conversion's output is the next
 * one's input.
 */
namespace WebTicketing.API
{
    using ACS.Radix;
    using ACS.Radix.Helper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class WebForm1 : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btTestRunning_Click(object sender, EventArgs e)
        {
            StringBuilder sbResult = new StringBuilder();
            TestWebserviceRunning(sbResult);
            meResult.Text = sbResult.ToString();
        }

        /// <summary>
        /// Returns the first value of the named request header, falling back to the server variable
        /// of the same name when the header is missing or has no values.
        /// </summary>
        private string GetXHeader(string key)
        {
            string[] array = Request.Headers.GetValues(key);
            return ((array != null) && (array.Length != 0)) ? array.First<string>() : Request.ServerVariables[key];
        }

        private void TestWebserviceRunning(StringBuilder builder)
        {
            builder.AppendLine(RuntimeHelper.GetInterfaceVersion());
            builder.AppendLine(RuntimeHelper.GetPlatformInfo());
            builder.AppendLine();
            builder.AppendLine(RuntimeHelper.CheckWebserviceRunning());
        }

        protected void btnSaveConfig_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Configuration/Config.ashx/ConfigSave");
        }

        protected void btnChangeConfig_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Configuration/EditConfig.aspx?cfgType=configtreedb");
        }

        protected void btnProtokoll_Click(object sender, EventArgs e)
        {
            StammdatenService sdService = new StammdatenService();
            this.meResult.Text = "";
            List<string> lstProtMessages = null;
            // Lines are appended only when the call succeeds and supplies a list; each gets a
            // newline before it, so the text box starts with an empty line.
            if (sdService.GetProtocol(DateTime.MinValue, out lstProtMessages).ResultOK && (lstProtMessages != null))
            {
                foreach (string sLine in lstProtMessages)
                {
                    this.meResult.Text = this.meResult.Text + Environment.NewLine + sLine;
                }
            }
        }

        protected void btnHTMLConvert_Click(object sender, EventArgs e)
        {
            StammdatenService sdService = new StammdatenService();
            meResult.Text =  sdService.GetHTMLText(meResult.Text);
        }

 protected void btnHTMLConvertToText_Click(object sender, EventArgs e)
        {
            StammdatenService sdService = new StammdatenService();
            string result =  sdService.GetPlainText(meResult.Text);
            // Turns each literal lowercase <br> from the conversion back into a line break; other
            // spellings such as <BR> stay unchanged.
            meResult.Text = result.Replace("<br>", System.Environment.NewLine);
        }


 
    }
}
