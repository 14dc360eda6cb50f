using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// Being const, this value is compiled into referencing assemblies, so they must be rebuilt
        /// after a change.
        /// </summary>
        public const int PluginLicense = 21016318;
        /// <summary>
        /// Also const, so referencing assemblies keep the old value until rebuilt.
        /// </summary>
        public const string Version = "0.5.2";

        public int PluginLicenseModuleId => PluginLicense;

        /// <summary>
        /// ИИКО-пин владельца
        /// </summary>
        public string IikoUserPin => "<owner-pin>";
        
        /// <summary>
        /// Версия плагина
        /// </summary>
        public string ReleaseVersion => Version;

        /// <summary>
        /// Адрес Sentry
        /// </summary>
        public string SentryDsn => "https://<sentry-key>@sentry.braleria.example/50";

        /// <summary>
        /// Адрес ELC
        /// </summary>
        public string ElkUrl => "https://crm4rest.elk.braleria.example";

        /// <summary>
        /// Наименование проекта
        /// </summary>
        public string ProjectName => "iiko-braleria-guest-screen";
        
        /// <summary>
        /// Тип релиза
        /// </summary>
        public string ReleaseType => "official";
        
        /// <summary>
        /// AppMetrica токен
        /// </summary>
        public string AppMetricaToken => string.Empty;

        /// <summary>
        /// Holds the same text as ProjectName; the two are set independently.
        /// </summary>
        public string ComponentKey => "iiko-braleria-guest-screen";

        public string ComponentToken => "<component-token>";

        public bool MqConnection => true;

        public int ConectionInterval => 1;
    }
}
