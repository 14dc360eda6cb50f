/*
 * Shape of the guest-screen configuration: a plugin switch plus three groups, for the embedded web
 * page, the guest app and the greeting texts and images. ViewService reads
 * WebViewSettings.HtmlTemplate from it.
 */
using System.Collections.Generic;

namespace Plugin.App.Models.Config
{
    public class GuestScreenConfig
    {
        /// <summary>
        /// This is a plain bool, so a config saved without setting it reads back as false, as
        /// ConfigurationTests checks.
        /// </summary>
        public bool PluginEnabled { get; set; }
        public WebViewSettings WebViewSettings { get; set; }
        public AppSettings AppSettings { get; set; }
        public UiConstants UiConstants { get; set; }
    }

    public class WebViewSettings
    {
        public bool Enabled { get; set; }
        public string HtmlTemplate { get; set; }
    }

    public class AppSettings
    {
        public bool Enabled { get; set; }
        public int QRCodeExpirationTime { get; set; }
        public List<AppConnection> Connections { get; set; }
        public int SessionExpirationTimeMinutes { get; set; }
    }

    public class AppConnection
    {
    }

    public class UiConstants
    {
        public string GreetingText { get; set; }
        public List<string> GreetingPromoImages { get; set; }
        public string GreetingLogoImage { get; set; }
    }
}
