/*
 * Checks that the second-screen worker opens the guest screen only once while web view is enabled,
 * shuts it when web view is turned off, and opens it again when re-enabled. Each call to Elapsed
 * stands for one worker tick, and the settings are changed between ticks by saving a new config.
 * The fake view service counts how often a screen was shown and keeps the last view model so its
 * dispatcher can be inspected.
 */
using System.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Workers;
using Plugin.App.Wpf.ViewModels;
using Serilog.Core;
using Xunit;

namespace Plugin.App.Tests
{
    public class SecondScreenDisplayWorkerTests
    {
        private class TestViewService : IViewService
        {
            public int Shown;
            public GuestScreenViewModel ViewModel;

            // как и окно, модель живет в своем потоке со своим диспетчером
            public GuestScreenViewModel ShowGuestScreen()
            {
                // The model is built on its own thread and joined before returning, so ViewModel
                // is set before Shown is incremented.
                var thread = new Thread(() => ViewModel = new GuestScreenViewModel());
                thread.Start();
                thread.Join();
                Shown++;
                return ViewModel;
            }
        }

        private static void SaveWebView(bool enabled) =>
            ConfigurationTests.FreshStore().Save(new GuestScreenConfig { PluginEnabled = true, WebViewSettings = new WebViewSettings { Enabled = enabled } });

        [Fact]
        public void ShowsScreenOnceWhileShownAndClosesItWhenWebViewIsOff()
        {
            var viewService = new TestViewService();
            SaveWebView(true);
            using (var worker = new SecondScreenDisplayWorker(ConfigurationTests.FreshStore(), viewService, Logger.None))
            {
                worker.Elapsed();
                // A second tick while the screen is still shown must not open another one, so the
                // count stays at 1.
                worker.Elapsed();
                Assert.Equal(1, viewService.Shown);

                SaveWebView(false);
                worker.Elapsed();
                // Closing is observed through the model's dispatcher having begun shutdown.
                Assert.True(viewService.ViewModel.Dispatcher.HasShutdownStarted);

                SaveWebView(true);
                worker.Elapsed();
                // Re-enabling opens a new screen, so the count goes from 1 to 2.
                Assert.Equal(2, viewService.Shown);
            }
        }
    }
}
