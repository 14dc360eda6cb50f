/*
 * Drives ContextService through a FrontHost that plays the cashier's screens and order changes,
 * and checks the context it builds and how often it publishes it. xUnit creates a new instance for
 * each test, so every test gets its own host, loyalty service, order and service. Each published
 * context is serialized into _sent, so the size of _sent counts publications. Open shows an edit
 * or pay screen for an order and returns the service's current copy of that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Services;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Serilog.Core;
using Xunit;

namespace Plugin.App.Tests
{
    public class ContextServiceTests
    {
        /// <summary>
        /// An order that also implements IDeliveryOrder, for which the tests expect no order in the
        /// context.
        /// </summary>
        private class DeliveryOrder : FrontOrder, IDeliveryOrder
        {
        }

        private readonly FrontHost _host = new FrontHost();
        private readonly LoyaltyService _loyalty = new LoyaltyService();
        private readonly FrontOrder _order = new FrontOrder { Number = 1 };
        private readonly List<string> _sent = new List<string>();
        private readonly ContextService _service;

        public ContextServiceTests()
        {
            // The host serves as both the notification source and the operation source, so
            // TryGetClientById finds clients added to _host.Clients. FreshStore(true) deletes the
            // config file, so the default greeting applies.
            _service = new ContextService(ConfigurationTests.FreshStore(true), null, _host, new DeviceService(), _host, _loyalty, new CachingService(), Logger.None);
            // Serializing at publish time freezes each context as it was, so later changes to the
            // shared order don't alter earlier entries in _sent.
            _service.ContextChanged.Subscribe(context => _sent.Add(JsonConvert.SerializeObject(context)));
        }

        private Order Open(FrontOrder order = null, bool pay = false)
        {
            order = order ?? _order;
            // Open reads the context right after ShowScreen, so screen changes are expected to
            // take effect at once, unlike the delayed order changes.
            _host.ShowScreen(pay ? new OrderPayScreen { Order = order } : new OrderEditScreen { Order = order });
            return _service.GuestScreenContext.Order;
        }

        [Fact]
        public void ItemsLeaveOutDeletedOnesAndKeepServicesAndTwoPartDishes()
        {
            // Amount 2 should become Quantity 2. The deleted modifier "Хлеб" and the deleted item
            // "Удален" should be left out.
            var dish = new OrderProductItem { Product = new Product("Борщ"), Price = 350, Amount = 2 };
            dish.AssignedModifiers.Add(new OrderModifierItem { Product = new Product("Сметана") });
            dish.AssignedModifiers.Add(new OrderModifierItem { Product = new Product("Хлеб"), Deleted = true });
            _order.Items.Add(dish);
            _order.Items.Add(new OrderProductItem { Product = new Product("Удален"), Deleted = true });
            _order.Items.Add(new OrderServiceItem { Service = new Product("Доставка"), Price = 100 });
            _order.Items.Add(new OrderCompoundItem { PrimaryComponent = new CompoundComponent(), SecondaryComponent = new CompoundComponent { Product = new Product("Пепперони"), Price = 320 } });

            var items = Open().OrderItems;

            Assert.Equal(new List<OrderItemType> { OrderItemType.Product, OrderItemType.Service, OrderItemType.Compound }, items.ConvertAll(item => item.ItemType));
            Assert.Equal(2, items[0].Primary.Quantity);
            Assert.Equal("Сметана", Assert.Single(items[0].Modifiers).Name);
            // A service has no amount, and its quantity is expected to be 1.
            Assert.Equal(1, items[1].Primary.Quantity);
            Assert.Equal("Пепперони", items[2].Secondary.Name);
        }

        [Fact]
        public void DiscountsAddExpectedLoyaltyDiscountExceptOnPayScreen()
        {
            _order.AppliedDiscounts.Add(new Discount { DiscountSum = 30 });
            _order.AppliedDiscounts.Add(new Discount { DiscountSum = 20 });
            _loyalty.ReportLoyalty(_order.Id, new LoyaltyData { ExceptedDiscount = 15 });

            Assert.Equal(65, Open().DiscountAmount);
            Assert.Equal(50, Open(pay: true).DiscountAmount);

            _loyalty.ReportLoyalty(_order.Id, new LoyaltyData { ExceptedDiscount = 25 });
            // A new report should update the loyalty of the order already shown, without a screen
            // change.
            Assert.Equal(25, _service.GuestScreenContext.Order.Loyalty.ExceptedDiscount);
            // Edit screen, pay screen and the second report give three sends, because the first
            // report came before any order was shown.
            Assert.Equal(3, _sent.Count);

            // плагин лояльности не сообщил данных: контекст все равно отправляется
            _loyalty.ReportLoyalty(_order.Id, null);
            Open();
            // Exactly one more publication is expected after the null report and the return to the
            // edit screen.
            Assert.Equal(4, _sent.Count);
        }

        [Fact]
        public void GreetingNamesTheGuestWithMainPhone()
        {
            var guest = new FrontClient { Name = "Иван", Surname = "Петров", CardNumber = "42" };
            // The first phone isn't the main one, so the expected phone shows that the main flag
            // decides.
            guest.Phones.Add(new Phone { Value = "+70000000001" });
            guest.Phones.Add(new Phone { Value = "+70000000002", IsMain = true });
            _host.Clients.Add(guest);
            _order.CustomerIds.Add(guest.Id);

            var client = Open().Client;

            // The expected greeting is the default greeting text followed by the client's name and
            // surname.
            Assert.Equal("Добро пожаловать, Иван Петров!", _service.GuestScreenContext.GreetingText);
            Assert.Equal("+70000000002", client.PhoneNumber);
        }

        [Fact]
        public void LeavingOrderOrOpeningDeliveryClearsContext()
        {
            Open();
            _host.ShowScreen(new MainScreen());
            Assert.False(_service.GuestScreenContext.OrderOpened);
            Assert.Null(_service.GuestScreenContext.Order);

            Open();
            Assert.True(_service.GuestScreenContext.OrderOpened);
            // A delivery order on the pay screen should give no order, and the greeting should
            // drop the name.
            Assert.Null(Open(new DeliveryOrder(), pay: true));
            Assert.Equal("Добро пожаловать!", _service.GuestScreenContext.GreetingText);

            // контекст очищен на экране оплаты, а ошибка подписчика только попадает в лог
            Open();
            // The test fails if ShowScreen below throws, so this subscriber's exception must not
            // reach the host's call.
            _service.ContextChanged.Subscribe(context => throw new InvalidOperationException());
            _host.ShowScreen(new MainScreen());
            Assert.Null(_service.GuestScreenContext.Order);
        }

        [Fact]
        public void OrderChangesAreSentOnlyWhenContextChanged()
        {
            Open();
            Open();
            _host.ChangeOrder(_order);
            // Order changes are expected to arrive with a delay, so the test waits before
            // counting.
            Thread.Sleep(700);
            // Showing the same unchanged order twice and publishing an unchanged order should
            // together give one send.
            Assert.Single(_sent);

            // The new item makes the context differ, so this order change should be published.
            _order.Items.Add(new OrderProductItem { Product = new Product("Чай"), Price = 50 });
            _host.ChangeOrder(_order);
            Thread.Sleep(700);
            Assert.Equal(2, _sent.Count);
            Assert.Equal("Чай", _service.GuestScreenContext.Order.OrderItems[0].Primary.Name);
        }

        [Fact]
        public void AfterPayScreenWaitsForOrderToCloseBeforeClearing()
        {
            Open(pay: true);
            _order.Status = OrderStatus.Closed;
            _host.ChangeOrder(_order);
            _host.ShowScreen(new MainScreen());

            // Checked right away without a sleep: the pay screen, the closed order and the cleared
            // context should all be sent by the time ShowScreen returns.
            Assert.Equal(3, _sent.Count);
            // Json.NET writes enums as numbers by default, and Closed is the third member of
            // OrderStatus, so it appears as 2.
            Assert.Contains("\"Status\":2", _sent[1]);
            Assert.Contains("\"Order\":null", _sent[2]);
        }
    }
}
