// Стенд-ин объектов данных API iiko Front (Resto.Front.Api.Data.*): только читаемые плагином члены.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        string Name { get; }
        string Surname { get; }
        string CardNumber { get; }
        IReadOnlyList<IPhone> Phones { get; }
    }

    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IScreenWithOrder : IScreen
    {
        IOrder Order { get; }
    }

    public interface IOrderPayScreen : IScreenWithOrder
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface IDiscountItem
    {
        decimal DiscountSum { get; }
    }

    public interface IProduct
    {
        string Name { get; }
    }

    public interface IOrderItem
    {
        bool Deleted { get; }
    }

    public interface IOrderCookingItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Amount { get; }
    }

    public interface IOrderModifierItem : IOrderCookingItem
    {
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderItem
    {
        IProduct Service { get; }
        decimal Price { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }
}
