/*
 * Checks that the guest screen plugin, attached to a fake front host, writes one JSON update task
 * to standard output when an order edit screen is shown. It also checks that the example resource
 * service loads the "Light" theme from a fresh configuration store. Console output is captured in
 * a string writer while the plugin is alive, then restored in a finally block so later tests print
 * normally.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.App.Services;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Xunit;

namespace Plugin.App.Tests
{
    public class GuestScreenPluginTests
    {
        [Fact]
        public void OrderWithDishIsSentToGuestFront()
        {
            ConfigurationTests.FreshStore(true);
            var host = new FrontHost();
            // The same host serves as both notification and operation source, and both are set
            // before the plugin is constructed inside the using block.
            PluginContext.Notifications = host;
            PluginContext.Operations = host;
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                using (new GuestScreenPlugin())
                {
                    var order = new FrontOrder { Number = 3 };
                    // Amount 2 at price 350 is the value that must come back as Quantity 2 in the
                    // asserted payload.
                    order.Items.Add(new OrderProductItem { Product = new Product("Борщ"), Price = 350, Amount = 2 });
                    host.ShowScreen(new OrderEditScreen { Order = order });
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            // Exactly one captured line may start with "{"; any other lines are ignored, and zero
            // or two JSON lines make Single throw and fail the test.
            var task = JObject.Parse(output.ToString().Split('\n').Single(line => line.StartsWith("{")));
            Assert.Equal("gs_update_context", task["type"]);
            Assert.Equal("iiko-braleria-guest-screen", task["componentKey"]);
            Assert.Equal("Борщ", task["data"]["Order"]["OrderItems"][0]["Primary"]["Name"]);
            Assert.Equal(2, task["data"]["Order"]["OrderItems"][0]["Primary"]["Quantity"]);
        }

        [Fact]
        public void ExampleResourceServiceLoadsLightTheme()
        {
            Assert.Equal("Light", new ExampleResourceService(ConfigurationTests.FreshStore()).LoadedTheme);
        }
    }
}
