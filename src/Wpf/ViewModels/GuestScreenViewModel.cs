using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Must be created on the thread that runs the guest screen window, because the dispatcher is
    /// taken at construction.
    /// </summary>
    public class GuestScreenViewModel
    {
        /// <summary>
        /// Диспетчер потока, создавшего модель (берется явно: DispatcherObject в Mono его не заполняет)
        /// </summary>
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Закрывает гостевой экран, завершая его диспетчер
        /// </summary>
        public void Close()
        {
            // InvokeShutdown is asynchronous: it ends that thread's dispatcher loop rather than
            // closing the window directly.
            Dispatcher.InvokeShutdown();
        }
    }
}
