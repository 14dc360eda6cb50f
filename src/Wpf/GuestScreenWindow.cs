using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;

namespace Plugin.App.Wpf
{
    /// <summary>
    /// Окно гостевого экрана: страница HtmlTemplate во встроенном браузере, без рамки, на весь второй монитор
    /// </summary>
    public class GuestScreenWindow : Window
    {
        /// <summary>
        /// The view model must be created on this window's thread, because Close shuts down the
        /// dispatcher it captured.
        /// </summary>
        public GuestScreenWindow(GuestScreenViewModel viewModel, string htmlTemplate)
        {
            DataContext = viewModel;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // второй монитор стоит справа от основного
            Left = SystemParameters.PrimaryScreenWidth;
            Top = 0;

            var browser = new WebBrowser();
            browser.NavigateToString(htmlTemplate);
            Content = browser;

            // развернуть можно только после размещения окна на нужном мониторе
            Loaded += (sender, args) => WindowState = WindowState.Maximized;
            // закрытое окно завершает диспетчер, и воркер покажет экран снова
            Closed += (sender, args) => viewModel.Close();
        }
    }
}
