/*
 * Data sent to the guest front as one context object: the terminal, greeting texts and images, the
 * cashier's current screen, an open-order flag and a flattened copy of the order. Each order line
 * becomes a type tag plus a primary product and an optional secondary product, each with a name, a
 * price, an integer quantity and modifiers. A client carries one phone number, and loyalty carries
 * one expected discount. The tests serialize these objects with Json.NET and look for text such as
 * "Status":2 and "Order":null, so renaming properties or reordering OrderStatus changes what the
 * guest front receives.
 */
using System;
using System.Collections.Generic;
using Plugin.App.Enums;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Models.GuestScreen
{
    /// <summary>
    /// Контекст гостевого экрана, который отправляется на гостевой фронт
    /// </summary>
    public class GuestScreenContext
    {
        public Guid TerminalId { get; set; }
        public string GreetingText { get; set; }
        public List<string> GreetingPromoImages { get; set; }
        public string GreetingLogoImage { get; set; }
        public string CurrentIikoScreen { get; set; }
        public bool OrderOpened { get; set; }
        /// <summary>
        /// The tests expect null here after leaving an order screen and for a delivery order.
        /// </summary>
        public Order Order { get; set; }
    }

    public class Order
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<OrderItem> OrderItems { get; set; }
        /// <summary>
        /// The tests expect applied discounts plus the expected loyalty discount here: 30 + 20 + 15
        /// = 65 on the edit screen, but only 50 on the pay screen.
        /// </summary>
        public decimal DiscountAmount { get; set; }
        public Client Client { get; set; }
        public LoyaltyData Loyalty { get; set; }
    }

    public class OrderItem
    {
        public OrderItemType ItemType { get; set; }
        public ProductItem Primary { get; set; }
        /// <summary>
        /// Holds the second part of a compound dish, which is where the tests read it.
        /// </summary>
        public ProductItem Secondary { get; set; }
        /// <summary>
        /// The tests read a dish's modifiers from this list and expect deleted modifiers to be
        /// missing from it.
        /// </summary>
        public List<ModifierItem> Modifiers { get; set; }
    }

    public class ProductItem
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public List<ModifierItem> Modifiers { get; set; }
    }

    public class ModifierItem
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
    }

    public class Client
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string CardNumber { get; set; }
        /// <summary>
        /// The tests expect the client's main phone here, not the first phone in the list.
        /// </summary>
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// Данные лояльности заказа от плагина лояльности
    /// </summary>
    public class LoyaltyData
    {
        /// <summary>
        /// Ожидаемая скидка, которую плагин лояльности применит после проведения чека
        /// </summary>
        public decimal ExceptedDiscount { get; set; }
    }
}
