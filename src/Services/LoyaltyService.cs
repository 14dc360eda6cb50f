/*
 * Keeps the latest loyalty data reported for each order and announces every report. ReportLoyalty
 * replaces the entry for the order and then pushes the same object, without the order id, to
 * LoyaltyChanged subscribers. GetLoyaltyContext gives a new empty LoyaltyData for an order with no
 * report.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.App.Interfaces;
using Plugin.App.Models.GuestScreen;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services
{
    public class LoyaltyService : ILoyaltyService
    {
        private readonly ConcurrentDictionary<Guid, LoyaltyData> _loyaltyByOrder = new ConcurrentDictionary<Guid, LoyaltyData>();
        private readonly Subject<LoyaltyData> _loyaltyChanged = new Subject<LoyaltyData>();

        public IObservable<LoyaltyData> LoyaltyChanged => _loyaltyChanged.AsObservable();

        /// <summary>
        /// Данные лояльности заказа, которые сообщает плагин лояльности
        /// </summary>
        public void ReportLoyalty(Guid orderId, LoyaltyData loyalty)
        {
            // A null report is stored as it is, so a later lookup returns null instead of the
            // empty default.
            _loyaltyByOrder[orderId] = loyalty;
            _loyaltyChanged.OnNext(loyalty);
        }

        public LoyaltyData GetLoyaltyContext(IOrder order) =>
            _loyaltyByOrder.TryGetValue(order.Id, out var loyalty) ? loyalty : new LoyaltyData();
    }
}
