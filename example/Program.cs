/*
 * Reads cashier commands line by line from standard input and replays them on a FrontHost as
 * screen changes and order changes, so the guest-screen plugin can run without the front. The host
 * is put into PluginContext before the plugin is built, because the plugin's constructor takes
 * PluginContext.Notifications and Operations from there. The order, pay and close commands show
 * screens. The other known commands change the current order in place, and then the host publishes
 * that order through ChangeOrder. At the end of input the program waits one second and then
 * disposes the plugin.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;

namespace Plugin.App.Example
{
    /// <summary>
    /// Делает то, что делает iiko Front: создает плагин и превращает команды кассира из стандартного ввода
    /// в смену экранов и изменения заказа
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var host = new FrontHost();
            // This must happen before GuestScreenPlugin is constructed, because the constructor
            // passes both PluginContext properties into ContextService.
            PluginContext.Notifications = host;
            PluginContext.Operations = host;

            // Disposing the plugin releases its worker, its context subscription, its context
            // service and its logger once the input runs out.
            using (new GuestScreenPlugin())
            {
                // Every command except order, pay and close uses this variable, so an order
                // command has to come first.
                FrontOrder order = null;
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Empty entries are dropped, so repeated spaces don't create empty words, and
                    // a blank line gives zero words and is skipped.
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }

                    // The invariant culture always reads a dot as the decimal separator, whatever
                    // the machine's locale. For example, in "item Tea 12.50 2", Number(2) is 12.50
                    // and Number(3) is 2. A missing or non-numeric word throws.
                    decimal Number(int index) => decimal.Parse(words[index], CultureInfo.InvariantCulture);
                    switch (words[0])
                    {
                        case "order":
                            // The cast to int truncates the fraction, so "order 7.9" gives number
                            // 7.
                            order = new FrontOrder { Number = (int)Number(1) };
                            host.ShowScreen(new OrderEditScreen { Order = order });
                            // The continue skips the ChangeOrder call at the end of the loop, so
                            // the new order reaches the plugin only through the screen change.
                            continue;
                        case "item":
                            // Format is "item Name Price Amount". The name is one word, because
                            // the line is split on spaces.
                            order.Items.Add(new OrderProductItem { Product = new Product(words[1]), Price = Number(2), Amount = Number(3) });
                            break;
                        case "modifier":
                            // The modifier goes onto the product item added most recently, and
                            // Last throws if the order has no product item yet.
                            order.Items.OfType<OrderProductItem>().Last().AssignedModifiers
                                 .Add(new OrderModifierItem { Product = new Product(words[1]), Price = Number(2), Amount = Number(3) });
                            break;
                        case "service":
                            // Format is "service Name Price". A service has no amount.
                            order.Items.Add(new OrderServiceItem { Service = new Product(words[1]), Price = Number(2) });
                            break;
                        case "compound":
                            // Format is "compound Name1 Price1 Name2 Price2". Neither component
                            // gets an amount.
                            order.Items.Add(new OrderCompoundItem
                            {
                                PrimaryComponent = new CompoundComponent { Product = new Product(words[1]), Price = Number(2) },
                                SecondaryComponent = new CompoundComponent { Product = new Product(words[3]), Price = Number(4) }
                            });
                            break;
                        case "discount":
                            order.AppliedDiscounts.Add(new Discount { DiscountSum = Number(1) });
                            break;
                        case "client":
                            // Format is "client Name Surname Card Phone", and that phone is marked
                            // as the main one.
                            var client = new FrontClient { Name = words[1], Surname = words[2], CardNumber = words[3] };
                            client.Phones.Add(new Phone { Value = words[4], IsMain = true });
                            // Adding the client to the host lets TryGetClientById resolve the id
                            // that the next line stores in the order.
                            host.Clients.Add(client);
                            order.CustomerIds.Add(client.Id);
                            break;
                        case "pay":
                            host.ShowScreen(new OrderPayScreen { Order = order });
                            continue;
                        case "close":
                            // The closed order is published before the main screen is shown, which
                            // is the sequence that
                            // AfterPayScreenWaitsForOrderToCloseBeforeClearing expects.
                            order.Status = OrderStatus.Closed;
                            host.ChangeOrder(order);
                            host.ShowScreen(new MainScreen());
                            continue;
                        default:
                            // An unknown command is only echoed back and changes nothing.
                            Console.WriteLine($"Неизвестная команда: {line}");
                            continue;
                    }

                    // Only commands that end with break reach this point, and those are the ones
                    // that changed the current order.
                    host.ChangeOrder(order);
                }

                // изменения заказа доходят до плагина с задержкой
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            return 0;
        }
    }
}
