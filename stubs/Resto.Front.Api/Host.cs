// Стенд-ин хоста iiko Front: его простые объекты (заказы, позиции, гости, экраны) и сам хост,
// который сообщает плагину о смене экрана кассира (ScreenChanged) и об изменении заказа (OrderChanged).
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;

namespace Resto.Front.Api.Host
{
    public class FrontHost : INotificationService, IOperationService
    {
        private readonly Subject<IScreen> _screenChanged = new Subject<IScreen>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();

        public IObservable<IScreen> ScreenChanged => _screenChanged;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public List<FrontClient> Clients { get; } = new List<FrontClient>();

        public IClient TryGetClientById(Guid clientId) => Clients.Find(client => client.Id == clientId);

        public void ShowScreen(IScreen screen) => _screenChanged.OnNext(screen);

        public void ChangeOrder(IOrder order) => _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
    }

    public class MainScreen : IScreen
    {
    }

    public class OrderEditScreen : IScreenWithOrder
    {
        public IOrder Order { get; set; }
    }

    public class OrderPayScreen : OrderEditScreen, IOrderPayScreen
    {
    }

    public class FrontOrder : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<IOrderItem> Items { get; } = new List<IOrderItem>();
        public List<IDiscountItem> AppliedDiscounts { get; } = new List<IDiscountItem>();
        public List<Guid> CustomerIds { get; } = new List<Guid>();
        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IDiscountItem> IOrder.AppliedDiscounts => AppliedDiscounts;
        IReadOnlyList<Guid> IOrder.CustomerIds => CustomerIds;
    }

    public class FrontClient : IClient
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Surname { get; set; }
        public string CardNumber { get; set; }
        public List<IPhone> Phones { get; } = new List<IPhone>();
        IReadOnlyList<IPhone> IClient.Phones => Phones;
    }

    public class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public class Discount : IDiscountItem
    {
        public decimal DiscountSum { get; set; }
    }

    public class Product : IProduct
    {
        public Product(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; } = 1;
    }

    public class OrderProductItem : OrderModifierItem, IOrderProductItem
    {
        public List<IOrderModifierItem> AssignedModifiers { get; } = new List<IOrderModifierItem>();
        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => AssignedModifiers;
    }

    public class OrderServiceItem : IOrderServiceItem
    {
        public bool Deleted { get; set; }
        public IProduct Service { get; set; }
        public decimal Price { get; set; }
    }

    public class CompoundComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public List<IOrderModifierItem> Modifiers { get; } = new List<IOrderModifierItem>();
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItemComponent.Modifiers => Modifiers;
    }

    public class OrderCompoundItem : IOrderCompoundItem
    {
        public bool Deleted { get; set; }
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public List<IOrderModifierItem> CommonModifiers { get; } = new List<IOrderModifierItem>();
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
    }
}
