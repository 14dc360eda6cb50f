/*
 * Supplies the guest-screen configuration through the remote configuration base, naming its file,
 * defining its defaults and substituting those defaults when null is saved.
 */
using System.Collections.Generic;
using LazyCache;
using Plugin.App.Models.Config;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GuestScreenRemoteConfigurationService : RemoteConfigurationService<GuestScreenConfig>
    {
        public GuestScreenRemoteConfigurationService(ITerminalService terminalService,
                                                     GeneralTerminalInfo generalTerminal,
                                                     IAppCache appCache,
                                                     ILogger logger)
            : base(terminalService, generalTerminal, appCache, logger)
        {
        }

        protected override string ConfigFileName => "guest_screen_config.json";

        public override void Save(GuestScreenConfig config)
        {
            // A null config is never passed to the base Save; the full default config is stored in
            // its place.
            if (config == null)
            {
                config = GetDefaultConfig();
            }

            base.Save(config);
        }

        /// <summary>
        /// Defaults keep the plugin and app settings enabled but the web view disabled, so
        /// SecondScreenDisplayWorker will not open the guest screen until WebViewSettings.Enabled
        /// is turned on.
        /// </summary>
        protected override GuestScreenConfig GetDefaultConfig() =>
            new GuestScreenConfig
            {
                PluginEnabled = true,
                UiConstants = new UiConstants { GreetingText = "Добро пожаловать" },
                WebViewSettings = new WebViewSettings
                {
                    HtmlTemplate = null,
                    Enabled = false
                },
                AppSettings = new AppSettings
                {
                    Enabled = true,
                    QRCodeExpirationTime = 5,
                    Connections = new List<AppConnection>(),
                    SessionExpirationTimeMinutes = 400
                }
            };
    }
}
