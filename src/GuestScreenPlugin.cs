/*
 * Builds the guest-screen plugin's object graph in the constructor and ties its lifetime to one
 * CompositeDisposable. One logger, one cache and one terminal client are created and shared by the
 * configuration and context services. The context service also gets the front's notification and
 * operation services from PluginContext, so the host must fill PluginContext first. Each
 * ContextChanged event makes the service send the context to this device's GUID under the
 * component key. Dispose releases everything that was registered.
 */
using System;
using System.Reactive.Disposables;
using LazyCache;
using Plugin.App.Services;
using Plugin.App.Workers;
using Plugin.App.Wpf;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk;

namespace Plugin.App
{
    /// <summary>
    /// Плагин гостевого экрана: iiko Front создает его при загрузке и освобождает при выгрузке
    /// </summary>
    public sealed class GuestScreenPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the worker, the ContextChanged subscription, the context service and the logger,
        /// so one Dispose call releases all of them.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public GuestScreenPlugin()
        {
            // The log path is relative, so it resolves against the process's current directory.
            var logger = new LoggerConfiguration().WriteTo.File("logs/guest_screen.log").CreateLogger();
            // The configuration service and the context service both get this one cache instance.
            var appCache = new CachingService();
            var constants = new GeneralConstantsService();
            var terminalService = new TerminalServiceClient();
            var configurationService = new GuestScreenRemoteConfigurationService(terminalService, new GeneralTerminalInfo(), appCache, logger);
            var deviceService = new DeviceService();
            var contextService = new ContextService(configurationService, terminalService, PluginContext.Notifications, deviceService,
                                                    PluginContext.Operations, new LoyaltyService(), appCache, logger);
            new ExampleResourceService(configurationService);
            var worker = new SecondScreenDisplayWorker(configurationService, new ViewService(configurationService), logger);

            _disposables.Add(worker);
            // каждое изменение контекста уходит на гостевой фронт
            _disposables.Add(contextService.ContextChanged.Subscribe(_ => contextService.SendContext(deviceService.TryGetDeviceGuid(), constants.ComponentKey)));
            _disposables.Add(contextService);
            // Disposing the Serilog logger flushes and closes the log file when the plugin is
            // unloaded.
            _disposables.Add(logger);

            logger.Information("Плагин гостевого экрана {Version} запущен", GeneralConstantsService.Version);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
