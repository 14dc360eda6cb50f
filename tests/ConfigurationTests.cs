/*
 * Checks the configuration store against its file. With no file, Get gives defaults. After Save, a
 * new store reads back what was saved. After a null save, later reads give defaults again.
 * FreshStore builds a new service with its own empty cache each time, so each store's first read
 * goes to the file.
 */
using System.IO;
using LazyCache;
using Plugin.App.Models.Config;
using Plugin.App.Services;
using Serilog.Core;
using Xunit;

// тесты делят файл конфигурации и стандартный вывод
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    public class ConfigurationTests
    {
        public static GuestScreenRemoteConfigurationService FreshStore(bool deleteFile = false)
        {
            if (deleteFile)
            {
                // File.Delete does nothing when the file is absent, so the first run works too.
                File.Delete("guest_screen_config.json");
            }

            // The terminal service and terminal info are null here, and these tests call only Get
            // and Save.
            return new GuestScreenRemoteConfigurationService(null, null, new CachingService(), Logger.None);
        }

        [Fact]
        public void FreshStoreGivesDefaults()
        {
            var config = FreshStore(true).Get();

            Assert.True(config.PluginEnabled);
            Assert.False(config.WebViewSettings.Enabled);
            Assert.Equal("Добро пожаловать", config.UiConstants.GreetingText);
        }

        [Fact]
        public void SaveStoresConfigAndNullStoresDefaults()
        {
            FreshStore(true).Save(new GuestScreenConfig { WebViewSettings = new WebViewSettings { Enabled = true, HtmlTemplate = "<p>Привет</p>" } });

            var saved = FreshStore().Get();
            // PluginEnabled was left unset in the saved config, so false here shows that the saved
            // file was read, not the defaults.
            Assert.False(saved.PluginEnabled);
            Assert.Equal("<p>Привет</p>", saved.WebViewSettings.HtmlTemplate);

            // The store is expected to read a null save back as defaults rather than as null.
            FreshStore().Save(null);

            var defaults = FreshStore().Get();
            Assert.True(defaults.PluginEnabled);
            Assert.False(defaults.WebViewSettings.Enabled);
            Assert.Equal("Добро пожаловать", defaults.UiConstants.GreetingText);
        }
    }
}
