/*
 * Contracts between the plugin's parts: a context source that publishes guest-screen contexts and
 * sends them to a terminal, a view service that opens the guest screen, and per-order loyalty data
 * with change events.
 */
using System;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Wpf.ViewModels;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IContextService
    {
        IObservable<GuestScreenContext> ContextChanged { get; }

        void SendContext(Guid terminalId, string componentKey);
    }

    public interface IViewService
    {
        /// <summary>
        /// Показывает гостевой экран и возвращает его модель представления
        /// </summary>
        GuestScreenViewModel ShowGuestScreen();
    }

    public interface ILoyaltyService
    {
        IObservable<LoyaltyData> LoyaltyChanged { get; }

        LoyaltyData GetLoyaltyContext(IOrder order);
    }
}
