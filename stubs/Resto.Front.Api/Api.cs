// Стенд-ин API iiko Front (Resto.Front.Api): настоящий API поставляется только с iiko Front.
// Здесь лишь то, что вызывает плагин; PluginContext заполняет хост (iiko Front или его стенд-ин FrontHost).
using System;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;

namespace Resto.Front.Api
{
    /// <summary>
    /// Плагин iiko Front: iiko создает его конструктором без параметров и освобождает при выгрузке
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }

        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public interface IOperationService
    {
        IClient TryGetClientById(Guid clientId);
    }
}
