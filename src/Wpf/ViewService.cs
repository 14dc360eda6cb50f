/*
 * Opens the guest-screen window on its own background STA thread and returns the view model
 * created on that thread. ShowGuestScreen blocks until the window is shown or creation fails. On
 * failure it rethrows the exception on the caller's thread with its original stack. Otherwise the
 * new thread runs its dispatcher loop until the model's Close shuts the loop down. The page comes
 * from the current configuration's HtmlTemplate.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;

namespace Plugin.App.Wpf
{
    public class ViewService : IViewService
    {
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;

        public ViewService(RemoteConfigurationService<GuestScreenConfig> configurationService)
        {
            _configurationService = configurationService;
        }

        public GuestScreenViewModel ShowGuestScreen()
        {
            // Written on the window thread and read here only after created.Wait() returns.
            GuestScreenViewModel viewModel = null;
            ExceptionDispatchInfo error = null;
            var created = new ManualResetEventSlim();

            // у окна свой STA-поток с диспетчером, который работает до закрытия экрана
            var thread = new Thread(() =>
            {
                try
                {
                    viewModel = new GuestScreenViewModel();
                    ShowWindow(viewModel);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    // Setting the event in finally also releases the caller on failure, so Wait
                    // doesn't block forever.
                    created.Set();
                }

                // The dispatcher loop runs only after a successful start, and keeps the thread
                // alive while the window is open. On failure the thread just ends.
                if (error == null)
                {
                    Dispatcher.Run();
                }
            });
            // WPF windows need an STA thread, and the apartment state has to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread doesn't keep the process alive after the foreground threads
            // finish.
            thread.IsBackground = true;
            thread.Start();

            created.Wait();
            // ExceptionDispatchInfo.Throw rethrows the creation error with the window thread's
            // stack trace intact.
            error?.Throw();

            return viewModel;
        }

        // окно создается в отдельном методе: без WPF (под Mono) его ошибка загрузки попадает в catch выше
        private void ShowWindow(GuestScreenViewModel viewModel)
        {
            // Any exception here, such as a config without WebViewSettings, is caught on the
            // window thread and rethrown to the caller of ShowGuestScreen.
            new GuestScreenWindow(viewModel, _configurationService.Get().WebViewSettings.HtmlTemplate).Show();
        }
    }
}
