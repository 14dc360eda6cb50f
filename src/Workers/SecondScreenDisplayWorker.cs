/*
 * Keeps the guest screen window in step with configuration, using a 10-second interval passed to
 * BaseWorker. On each Elapsed tick the config is re-read; if the plugin or web view is disabled a
 * shown screen is closed, otherwise one is opened when none is alive. The view model held in
 * _guestScreenVM is the only state, and IsShown judges it alive by its dispatcher.
 */
using System;
using System.Windows.Threading;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class SecondScreenDisplayWorker : BaseWorker
    {
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly IViewService _viewService;

        /// <summary>
        /// Конфигурация плагина
        /// </summary>
        private GuestScreenConfig _config;

        private GuestScreenViewModel _guestScreenVM;

        public SecondScreenDisplayWorker(RemoteConfigurationService<GuestScreenConfig> configurationService,
                                         IViewService viewService,
                                         ILogger logger)
            : base(nameof(SecondScreenDisplayWorker), TimeSpan.FromSeconds(10), logger)
        {
            _configurationService = configurationService;
            _viewService = viewService;

            // Start is called from the constructor, so the worker runs as soon as it is created.
            Start();
        }

        public override void Elapsed()
        {
            // Первым делом подцепляем конфиг. На случай обновления параметров в нем
            _config = _configurationService.Get();
            
            // Both PluginEnabled and WebViewSettings.Enabled must be true for the screen to stay
            // open.
            if (!_config.PluginEnabled || !_config.WebViewSettings.Enabled)
            {
                if (IsShown())
                {
                    CloseGuestScreen();
                }
                
                return;
            }

            if (!IsShown())
            {
                Logger.Information("Гостевой экран не отображен. Производится попытка запуска...");
                ShowGuestScreen();
            }
        }

        private void ShowGuestScreen()
        {
            try
            {
                // If this throws, the next tick retries, because IsShown still reports false for
                // the old or null view model.
                _guestScreenVM = _viewService.ShowGuestScreen();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Гостевой экран выдал ошибку: {ErMsg}.", e.Message);
            }
        }

        private void CloseGuestScreen()
        {
            // Reached only after IsShown returned true, so the view model is not null here.
            _guestScreenVM.Close();
            _guestScreenVM = null;
        }

        private bool IsShown()
        {
            // A null field or a dispatcher that has begun shutting down counts as not shown, which
            // makes the next enabled tick show the screen again.
            return _guestScreenVM is { Dispatcher: { HasShutdownStarted: false } };
        }
    }
}
