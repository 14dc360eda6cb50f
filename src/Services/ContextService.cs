/*
 * Builds the guest-screen context and publishes it through ContextChanged whenever its serialized
 * form changes. The context holds the greeting, the current screen name and a flattened copy of
 * the active order with its client, items, discount and loyalty. Screen-change notifications drive
 * the process. A screen holding a non-delivery order starts an order subscription, whose throttled
 * order events rebuild the context and whose loyalty events patch it. Other screens and delivery
 * orders drop that subscription and clear the order. ChangeContext rebuilds under a one-slot
 * semaphore, NotifyChanged suppresses duplicates by comparing JSON, and SendContext pushes the
 * current context to a terminal as a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LazyCache;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Serilog;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public class ContextService : IDisposable, IContextService
    {
        /// <summary>
        /// Quiet period for the order-change stream: a burst of changes to the same order yields
        /// one rebuild, 400 ms after the last change in the burst.
        /// </summary>
        private readonly TimeSpan _orderChangedThrottleValue = TimeSpan.FromMilliseconds(400);
        private readonly CompositeDisposable _subscription = new CompositeDisposable();
        /// <summary>
        /// One slot, so ChangeContext runs one rebuild at a time even though its callers (screen
        /// changes and subscription events) start it without awaiting.
        /// </summary>
        private readonly SemaphoreSlim _changeContextLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Values are pushed here by NotifyChanged; ContextChanged exposes it through AsObservable
        /// so outside code can subscribe but not push values.
        /// </summary>
        private readonly ISubject<GuestScreenContext> _contextChanged = new Subject<GuestScreenContext>();
        /// <summary>
        /// Upper bound for WaitOrderClosing, polled in 250 ms steps: 5 * 1000 / 250 = 20 checks.
        /// </summary>
        private const int OrderClosingWaitingTimeSec = 5;
        /// <summary>
        /// Cache key under which OnScreenChanged stores the latest screen type name and
        /// ChangeContext reads it back.
        /// </summary>
        private const string IikoCurrentScreenKey = "current-screen";

        private readonly Guid _terminalId;
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly ITerminalService _terminalService;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ILoyaltyService _loyaltyService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        private IDisposable _orderSubscription;
        /// <summary>
        /// JSON of the context last published, or of the initial context from the constructor;
        /// NotifyChanged publishes only when a new serialization differs from it.
        /// </summary>
        private string _lastContextJson;

        public IObservable<GuestScreenContext> ContextChanged => _contextChanged.AsObservable();
        public GuestScreenContext GuestScreenContext { get; private set; }

        public ContextService(RemoteConfigurationService<GuestScreenConfig> configurationService,
                              ITerminalService terminalService,
                              INotificationService notificationService, 
                              IDeviceService deviceService,
                              IOperationService operationService,
                              ILoyaltyService loyaltyService,
                              IAppCache appCache,
                              ILogger logger)
        {
            _terminalService = terminalService;
            _configurationService = configurationService;

            _notificationService = notificationService;
            _operationService = operationService;
            _loyaltyService = loyaltyService;
            _appCache = appCache;
            _logger = logger;

            // Screen changes are the entry point for all order tracking; this subscription lives
            // in _subscription until Dispose.
            _subscription.Add(_notificationService.ScreenChanged.Subscribe(OnScreenChanged));

            _terminalId = deviceService.TryGetDeviceGuid();
            GuestScreenContext = new GuestScreenContext
            {
                TerminalId = _terminalId
            };
            
            // Fills the greeting and images from config without a client name, so the context has
            // UI data before any order is opened.
            SetUiConstants(null);

            // Baseline snapshot: a NotifyChanged call that finds the context still equal to this
            // initial state publishes nothing unless forced.
            _lastContextJson = JsonConvert.SerializeObject(GuestScreenContext);
        }

        /// <summary>
        /// Sends the current context object as a "gs_update_context" task to the given terminal and
        /// component; the call is not awaited, so whatever CreateTaskAsync returns is discarded.
        /// </summary>
        public void SendContext(Guid terminalId, string componentKey) =>
            _terminalService.CreateTaskAsync(terminalId,
                                             componentKey,
                                             "gs_update_context",
                                             GuestScreenContext,priorityResendData:100);

        private void OnScreenChanged(IScreen screen)
        {
             // The concrete screen type name goes to the cache rather than straight into the
             // context; ChangeContext copies it into CurrentIikoScreen on its next run.
             var currentScreen = screen.GetType().Name;
            _appCache.Add(IikoCurrentScreenKey, currentScreen);

            _logger.Debug("Current Screen: {0}", currentScreen);

            // CurrentIikoScreen still holds the screen seen by the last ChangeContext, so this
            // asks whether an order in the context is being left from the pay screen (compared as
            // "OrderPayScreen", the interface name without its leading I) for a screen with no
            // order or a different one.
            if (GuestScreenContext.CurrentIikoScreen == nameof(IOrderPayScreen).Substring(1) && GuestScreenContext.Order != null &&
                (!(screen is IScreenWithOrder paymentScreen) || paymentScreen.Order.Id != GuestScreenContext.Order.Id))
            {
                // Blocks this screen-change handler for up to about 5 s, plus 2 s more once the
                // order shows as closed, before the subscription below is dropped or replaced.
                WaitOrderClosing();
            }

            if (screen is IScreenWithOrder screenWithOrder)
            {
                // Delivery orders are not shown: any active order subscription is dropped and the
                // context order cleared.
                if (screenWithOrder.Order is IDeliveryOrder)
                {
                    TryClearOrderSubscription();
                }
                else
                {
                    // Disposes any previous order subscription but leaves the context as is, so
                    // the guest screen is not blanked between orders; unless disposal threw, the
                    // field is null afterwards and a new subscription is built below on every
                    // order screen.
                    TryClearOrderSubscription(false);

                    if (_orderSubscription == null)
                    {
                        _logger.Information("Начата работа с заказом {Num}:{Id}", screenWithOrder.Order.Number, screenWithOrder.Order.Id);

                        // контекст инициируем пустым, дабы не показывать предыдущий заказ
                        InitializeOrder();
                        // When the semaphore is free WaitAsync completes synchronously and the
                        // rebuild normally finishes before this call returns; if it is busy the
                        // rebuild continues later, after the subscription below is set up.
                        ChangeContext(screenWithOrder.Order);

                        // Order events for this order id only, throttled, then merged as plain
                        // objects with loyalty events (neither filtered by order nor throttled)
                        // and dispatched by runtime type: orders rebuild the whole context,
                        // loyalty data only patches Order.Loyalty.
                        _orderSubscription = _notificationService.OrderChanged
                                                                 .Select(args => args.Entity)
                                                                 .Where(o => o.Id.Equals(screenWithOrder.Order.Id))
                                                                 .Throttle(_orderChangedThrottleValue)
                                                                 .Merge<object>(_loyaltyService.LoyaltyChanged)
                                                                 .Subscribe(evt =>
                                                                 {
                                                                     if (evt is IOrder order)
                                                                     {
                                                                         _logger.Debug("Сработало событие изменения заказа");
                                                                         ChangeContext(order);
                                                                     }
                                                                     else if (evt is LoyaltyData loyalty)
                                                                     {
                                                                         _logger.Debug("Сработало событие изменения лояльности");
                                                                         ChangeLoyaltyContext(loyalty);
                                                                     }
                                                                 });
                    }
                }
            }
            else
            {
                TryClearOrderSubscription();
            }
        }

        /// <summary>
        /// Polls the context order status every 250 ms and gives up after 20 checks if the order
        /// never closes; it reads GuestScreenContext.Order, so the caller must have checked that it
        /// is not null.
        /// </summary>
        private void WaitOrderClosing()
        {
            for (var i = 0; i < OrderClosingWaitingTimeSec * 1000 / 250; i++)
            {
                if (GuestScreenContext.Order.Status == OrderStatus.Closed)
                {
                    // нужно, чтобы отобразился экран с суммой заказа
                    Thread.Sleep(2000);

                    return;
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Replaces only the loyalty part of the current context order, without taking the
        /// semaphore or rebuilding items, then publishes if the JSON changed.
        /// </summary>
        private void ChangeLoyaltyContext(LoyaltyData loyalty)
        {
            GuestScreenContext.Order.Loyalty = loyalty;
            NotifyChanged();
        }

        /// <summary>
        /// Does nothing when no order subscription exists. With clearContext true it first rebuilds
        /// the context with no order (OrderOpened false, Order null) and then disposes; any
        /// exception is logged and swallowed.
        /// </summary>
        private void TryClearOrderSubscription(bool clearContext = true)
        {
            try
            {
                if (_orderSubscription != null)
                {
                    _logger.Information("Закончена работа с заказом, произошла отписка от контекста заказа");

                    if (clearContext)
                        ChangeContext(null);

                    _orderSubscription?.Dispose();
                    _orderSubscription = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Произошла ошибка: {ErMsg}", e.Message);
            }
        }

        /// <summary>
        /// Reads the configuration on each call so greeting text and images follow config changes.
        /// Example: GreetingText "Hello" with clientName "X Y" gives "Hello, X Y!", while null or
        /// whitespace gives "Hello!".
        /// </summary>
        private void SetUiConstants(string clientName)
        {
            var config = _configurationService.Get();
            var constants = config.UiConstants;
            
            // устанавливается здесь, а не в конструкторе, так как могут динамически меняться
            var greetingText = string.IsNullOrWhiteSpace(clientName)
                ? constants.GreetingText + "!"
                : constants.GreetingText + ", " + clientName + "!";
            
            GuestScreenContext.GreetingText = greetingText;
            
            GuestScreenContext.GreetingPromoImages = constants.GreetingPromoImages;
            GuestScreenContext.GreetingLogoImage = constants.GreetingLogoImage;
        }

        /// <summary>
        /// Rebuilds the whole context for the given order, or clears the order for null, then
        /// publishes it. As async void behind the semaphore, callers cannot observe completion and
        /// errors are only logged.
        /// </summary>
        private async void ChangeContext(IOrder order)
        {
            await _changeContextLock.WaitAsync();
            try
            {
                // Takes the screen name cached at the latest screen change; the pay-screen checks
                // here and in OnScreenChanged depend on it.
                GuestScreenContext.CurrentIikoScreen = _appCache.Get<string>(IikoCurrentScreenKey);
                // Resets the greeting to the no-name form; GetClientInfo in the initializer below
                // runs after this and puts the client name back when the order has a client.
                SetUiConstants(null);
                    
                if (order == null)
                {
                    GuestScreenContext.OrderOpened = false;
                    GuestScreenContext.Order = null;
                }
                else
                {
                    GuestScreenContext.OrderOpened = true;
                        
                    // A new Order is built on every run, so loyalty patched earlier by
                    // ChangeLoyaltyContext does not survive; only what GetLoyaltyContext returns
                    // now is kept.
                    GuestScreenContext.Order = new Order
                    {
                        Id = order.Id,
                        Number = order.Number,
                        OrderItems = GetItemsFromOrder(order),
                        DiscountAmount = GetDiscountAmount(order),
                        Client = GetClientInfo(order),
                        Loyalty = _loyaltyService.GetLoyaltyContext(order)
                    };

                    GuestScreenContext.Order.Status = order.Status;

                    // чтобы учесть действие программы лояльности, когда ждем заранее неизвестного применения скидки:
                    // (после проведения чеки плагин лояльности может применить скидку, но она еще не будет отражена в заказе)
                    if (GuestScreenContext.CurrentIikoScreen != nameof(IOrderPayScreen).Substring(1) &&
                        (GuestScreenContext.Order?.Loyalty?.ExceptedDiscount ?? 0) != 0)
                    {
                        // Outside the pay screen an expected loyalty discount is added on top of
                        // the applied ones. Example: applied discounts of 50 and ExceptedDiscount
                        // 20 show 70; on the pay screen the same order shows 50.
                        GuestScreenContext.Order.DiscountAmount += GuestScreenContext.Order.Loyalty.ExceptedDiscount;
                    }
                }

                NotifyChanged();
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "При получении контекста для заказа {Num}:{Id} произошла ошибка: {ErMsg}",
                    order?.Number, order?.Id, e.Message);
            }
            finally
            {
                // Released in finally so a failed rebuild does not block later ones.
                _changeContextLock.Release();
            }
        }

        private void InitializeOrder()
        {
            // Only fills a missing order with an empty client and loyalty; an existing context
            // order stays until ChangeContext replaces it.
            if (GuestScreenContext.Order == null)
            {
                GuestScreenContext.Order = new Order
                {
                    Client = new Client(),
                    Loyalty = new LoyaltyData()
                };
            }
        }

        private decimal GetDiscountAmount(IOrder order)
        {
            var discounts = order.AppliedDiscounts;
            if (discounts == null)
            {
                return 0m;
            }

            // Sum of DiscountSum over the applied discounts; an empty collection gives 0, as does
            // null above.
            return discounts.Sum(x => x.DiscountSum);
        }

        /// <summary>
        /// Public so other code can republish; force publishes even when the serialized context is
        /// unchanged.
        /// </summary>
        public void NotifyChanged(bool force = false)
        {
            // Comparison is by this string, not by reference, because the same mutable context
            // object is published every time.
            var currentContext = JsonConvert.SerializeObject(GuestScreenContext);

            // Если контекст не поменялся, то не отправляем его на фронт, кроме
            // случаев, когда нужна принудительная отправка
            if (_lastContextJson != currentContext || force)
            {
                // Subscribers receive the live context object rather than a copy, so later changes
                // are visible through the reference they hold.
                _contextChanged.OnNext(GuestScreenContext);
                _lastContextJson = currentContext;
            }
        }

        /// <summary>
        /// Returns null when the order has no customer or the lookup yields none. Rewrites the
        /// greeting with name and surname; if both are null the joined string is a single space,
        /// which SetUiConstants treats as no name.
        /// </summary>
        private Client GetClientInfo(IOrder order)
        {
            var client = GetClient(order);
            if (client == null)
            {
                return null;
            }

            SetUiConstants(client.Name + " " + client.Surname);

            // Phone is the value of the first phone marked IsMain, or null when there is none or
            // Phones is null.
            return new Client
            {
                Name = client.Name,
                Surname = client.Surname,
                CardNumber = client.CardNumber,
                PhoneNumber = client.Phones?.FirstOrDefault(x=>x.IsMain)?.Value
            };
        }

        private IClient GetClient(IOrder order)
        {
            // Only the first customer id is used; an order without customer ids gives the default
            // value and so no lookup.
            var customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
            {
                return null;
            }

            return _operationService.TryGetClientById(customerId);
        }

        private List<OrderItem> GetItemsFromOrder(IOrder order)
        {
            // Null items give a null list rather than an empty one. Deleted items are skipped and
            // the rest are mapped by runtime type; items of other types, or whose mapping throws,
            // become null and are filtered out.
            var items = order.Items;
            if (items == null)
            {
                return null;
            }

            return items.Where(item => !item.Deleted)
                        .Select(item =>
                         {
                             try
                             {
                                 switch (item)
                                 {
                                     case IOrderProductItem product:
                                         // Amount is cast to int, which truncates: 2.5 becomes 2
                                         // and 0.5 becomes 0.
                                         return new OrderItem
                                         {
                                             ItemType = OrderItemType.Product,
                                             Primary = new ProductItem
                                             {
                                                 Name = product.Product.Name,
                                                 Price = product.Price,
                                                 Quantity = (int)product.Amount
                                             },
                                             Modifiers = GetModifiers(product.AssignedModifiers)
                                         };

                                     // Services always show a quantity of 1.
                                     case IOrderServiceItem service:
                                         return new OrderItem
                                         {
                                             ItemType = OrderItemType.Service,
                                             Primary = new ProductItem
                                             {
                                                 Name = service.Service.Name,
                                                 Price = service.Price,
                                                 Quantity = 1
                                             }
                                         };

                                     // Missing primary or secondary components give a null name
                                     // and price 0 instead of throwing.
                                     case IOrderCompoundItem compound:
                                         return new OrderItem
                                         {
                                             ItemType = OrderItemType.Compound,
                                             Primary = new ProductItem
                                             {
                                                 Name = compound.PrimaryComponent?.Product?.Name,
                                                 Price = compound.PrimaryComponent?.Price ?? 0,
                                                 Quantity = 1,
                                                 Modifiers = GetModifiers(compound.PrimaryComponent?.Modifiers)
                                             },
                                             Secondary = new ProductItem
                                             {
                                                 Name = compound.SecondaryComponent?.Product?.Name,
                                                 Price = compound.SecondaryComponent?.Price ?? 0,
                                                 Quantity = 1,
                                                 Modifiers = GetModifiers(compound.SecondaryComponent?.Modifiers)
                                             },
                                             Modifiers = GetModifiers(compound.CommonModifiers)
                                         };
                                 }
                             }
                             catch (Exception e)
                             {
                                 // The failing item is logged with its structure and dropped, so
                                 // one bad position does not hide the rest of the order.
                                 _logger.Error(e, "Ошибка при обработке позиции {@Item}. Сообщение ошибки: {ErMsg}", item, e.Message);

                                 return null;
                             }

                             // Reached for item types that none of the cases match.
                             return null;
                         })
                        .Where(x => x != null)
                        .ToList();
        }

        private List<ModifierItem> GetModifiers(IReadOnlyList<IOrderModifierItem> modifiers)
        {
            // Null and empty lists both give null; a list in which every modifier is deleted gives
            // an empty list instead.
            if (modifiers == null)
            {
                return null;
            }

            if (modifiers.Count < 1)
            {
                return null;
            }

            // Quantity truncates the amount to int, as for products.
            return modifiers.Where(x => !x.Deleted)
                            .Select(x => new ModifierItem
                             {
                                 Name = x.Product?.Name,
                                 Price = x.Price,
                                 Quantity = (int)x.Amount
                             })
                            .ToList();
        }

        /// <summary>
        /// Disposes the screen-change subscription and any active order subscription.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
            _orderSubscription?.Dispose();
        }
    }
}
