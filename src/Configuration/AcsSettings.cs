/*
 * Holds one process-wide settings object for the web ticketing API and the Radix service library.
 * InitConfig registers the web ticketing configuration type and runs the library's own setup.
 * Settings then reads both configurations on first access and caches them in a static field for
 * later calls.
 */
using IM.Lib.Configuration;

namespace WebTicketing.API.Configuration
{
    public class AcsSettings
    {
        private static volatile AcsSettings _settings;
        private WebTicketingConfig _webTicketingConfig;
        private ACS.Radix.ACSRadixConfig _acsRadixConfig;

        public WebTicketingConfig WebTicketingConfig
        {
            get { return _webTicketingConfig; }
        }

        public ACS.Radix.ACSRadixConfig AcsRadixConfig
        {
            get { return _acsRadixConfig; }
        }

        public static void InitConfig()
        {
            IMConfigurationManager.Register<WebTicketingConfig>();
            ACS.Radix.ServiceLib.InitConfig();
        }

        public static AcsSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    var settings = new AcsSettings();
                    settings._webTicketingConfig = IMConfigurationManager.Get<WebTicketingConfig>();
                    settings._acsRadixConfig = IMConfigurationManager.Get<ACS.Radix.ACSRadixConfig>();
                    // The object is filled in a local first and published last through the
                    // volatile field, so a reader on another thread never sees it with unset
                    // configurations.
                    _settings = settings;
                }

                return _settings;
            }
        }
    }
}
