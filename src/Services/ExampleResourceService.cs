/*
 * Resource service that loads its resources when constructed and reports a light theme to its
 * base.
 */
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    public class ExampleResourceService : ResourceService
    {
        public ExampleResourceService(RemoteConfigurationService<Models.Config.GuestScreenConfig> config)
        {
            Load();
        }

        protected override bool IsDarkTheme => false;
    }
}
