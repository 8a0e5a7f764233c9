// Stand-in for the ERP's service library ACS.Radix (ServiceLib, ACSRadixConfig,
// StammdatenService) and ACS.Radix.Helper.RuntimeHelper, which can't be had: they start the
// stand-in database and answer from it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Web;
using ACS.Radix.Interface.Common;
using IM.Lib.Configuration;

namespace ACS.Radix
{
    public static class ServiceLib
    {
        public static RadixDatabase InitXPOHelper() => RadixDatabase.Instance;

        /// <summary>Loads the database named by the setting at the registered path, then the settings.</summary>
        public static void InitConfig()
        {
            string path = ConfigurationManager.AppSettings[IMConfigurationManager.OracleDatabaseConnectionPath];
            RadixDatabase.Instance.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            IMConfigurationManager.Register<ACSRadixConfig>();
            IMConfigurationManager.Load();
            IMConfigurationManager.Get<ACSRadixConfig>().Database = path;
        }
    }

    public class ACSRadixConfig
    {
        public string Database { get; set; }
        public ServicemanagementConfig Servicemanagement { get; set; } = new ServicemanagementConfig();
    }

    public class ServicemanagementConfig
    {
        public string SMZustandNeu { get; set; }
        public bool AktivitaetszeitenNurZuFakturierendeAnzeigen { get; set; }
        public bool AktivitaetMehrfachAbschluss { get; set; }
    }

    public class StammdatenService
    {
        public ResultInfo GetProtocol(DateTime since, out List<string> lines)
        {
            lines = RadixDatabase.Instance.GetProtocol(since);
            return new ResultInfo { ResultOK = true };
        }

        public string GetHTMLText(string text) =>
            HttpUtility.HtmlEncode(text ?? "").Replace("\r\n", "\n").Replace("\n", "<br>");

        public string GetPlainText(string html) =>
            HttpUtility.HtmlDecode(Regex.Replace(html ?? "", @"<(?!br>)[^>]*>", ""));
    }
}

namespace ACS.Radix.Helper
{
    public static class RuntimeHelper
    {
        public static string GetInterfaceVersion() =>
            "Interface version " + typeof(RuntimeHelper).Assembly.GetName().Version;

        public static string GetPlatformInfo() =>
            Environment.OSVersion + ", CLR " + Environment.Version + (Environment.Is64BitProcess ? ", 64 bit" : ", 32 bit");

        public static string CheckWebserviceRunning()
        {
            var db = RadixDatabase.Instance;
            return db.IsLoaded ? "ERP database running: " + db.Path : "ERP database not running";
        }
    }
}
