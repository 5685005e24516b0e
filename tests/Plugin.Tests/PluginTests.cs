/*
 * Tests drive the plug-in's parts against the in-memory iikoFront host and a local NewPay server.
 * xUnit builds a new instance for every test, so the constructor gives each test its own host,
 * data folder, server and saved config. It registers the plug-in's PIN and an External NewPay
 * payment type, then resets and initializes the plug-in module. Dispose stops the server and
 * deletes the folder. Install writes the host into the static PluginContext, so tests running side
 * by side would overwrite each other's host; the assembly attribute turns parallel runs off for
 * that reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FpsRestClients.Models;
using NewPayServer;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Handlers.IikoNotifications;
using Plugin.App.Helpers;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.App.Workers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    // Каждый тест: свой хост iikoFront в памяти, своя папка данных и свой сервер NewPay на свободном порту.
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// The same key is given to the NewPay server's list of POS entries and to the saved
        /// config, so the client and the server agree on which POS is used.
        /// </summary>
        private const string PosKey = "kassa-1";

        /// <summary>
        /// A new folder under the temp path, named by a GUID in N format (32 hex digits without
        /// dashes), so no two tests share config files; the FrontHost constructor creates it and
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly FrontHost _host = new FrontHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        /// <summary>
        /// Started on the port FreePort found unused, with one POS entry keyed by PosKey; its
        /// output goes to TextWriter.Null and is discarded.
        /// </summary>
        private readonly NewPayService _newPay = new NewPayService(FreePort(), new Dictionary<string, string> { [PosKey] = "Касса 1" }, TextWriter.Null);
        /// <summary>
        /// External kind matters: the failure test swaps in a Card-kind type with the same name,
        /// and AddFpsPaymentType then throws InvalidOperationException.
        /// </summary>
        private readonly PaymentType _newPayType = new PaymentType { Name = "NewPay", Kind = PaymentTypeKind.External };

        public PluginTests()
        {
            _newPay.Start();
            // The host's AuthenticateByPin throws AuthenticationException for any PIN missing from
            // this set, so the plug-in's PIN has to be present for its payment edits to be
            // submitted.
            _host.Pins.Add(Consts.IikoUserPin);
            _host.PaymentTypes.Add(_newPayType);
            // Install points the static Log, Operations, Services, Notifications and Integration
            // of PluginContext at this host; it runs before the config is saved and the module
            // initialized, so those steps find this test's host there.
            _host.Install();
            // Points the plug-in's client at this test's server by its URL, with a PosKey the
            // server knows.
            ConfigManager.FpsConfigSave(new FpsConfig { Server = _newPay.Url, ApiKey = "key", UserToken = "user", PosKey = PosKey });
            PluginContext.ResetModule();
            PluginContext.Initialize();
        }

        public void Dispose()
        {
            // The server is stopped first; Directory.Delete with true removes the data folder
            // together with any config written into it.
            _newPay.Dispose();
            Directory.Delete(_host.GetDataStorageDirectoryPath(), true);
        }

        // PluginPoint.Run целиком не грузится под Mono (ButtonPosSettingHandler держит окно WPF): его части по одной.
        [Fact]
        public void Start_IsRefusedWithoutLicence_PartsRegisterAndDisposeRemovesThem()
        {
            // EntryPoint asks for licence module 21016318 and the host holds no licences, so
            // LoadPlugin returns null; Single also checks that this refusal is the only line
            // logged so far.
            Assert.Null(_host.LoadPlugin(typeof(EntryPoint)));
            Assert.Contains("no licence for module 21016318", _host.LogLines.Single());

            // Register adds exactly one processor to the host, and disposing the returned handle
            // takes it out again, because the host's Keep pairs each add with a remove.
            var registration = NewPayPaymentProcessor.Register();
            var processor = Assert.Single(_host.PaymentSystems);
            Assert.Equal((Consts.FpsTypeKey, Consts.FpsTypeName), (processor.PaymentSystemKey, processor.PaymentSystemName));
            registration.Dispose();
            Assert.Empty(_host.PaymentSystems);

            // While the handler is alive, an order with a product of this name, which CanIgnored
            // accepts, still reaches the payment screen: NavigateToPaymentScreen returns false
            // only if a subscriber calls Cancel.
            using (new NavigatingScreenEventsHandler())
                Assert.True(_host.NavigateToPaymentScreen(OrderWith("Приятного аппетита"), null));

            // A value written by name is read back under the key path SOFTWARE\FpsPlugin, so both
            // calls must resolve to the same key.
            PluginContext.Registry.WriteRegistryValue("FpsPluginVersion", "1.1.0.641192509");
            Assert.Equal("1.1.0.641192509", PluginContext.Registry.ReadRegistryValue(@"SOFTWARE\FpsPlugin", "FpsPluginVersion"));
        }

        [Fact]
        public void PaymentClient_UsesConfigFromDataFolder_AndSaleIsSeenPaid()
        {
            // The client reaches this test's server because the constructor saved the server's URL
            // into the config.
            var client = PluginContext.PaymentRestClient;
            var sale = client.Create(150m, new List<OrderItem> { new OrderItem { Amount = 1, Price = 150m, Title = "Суп" } });
            Assert.Equal(FpsResponseCode.Ok, sale.Code);
            // A new sale reads as unpaid until the server marks it paid; the same check then
            // returns true.
            Assert.False(client.CheckPayment(sale.SaleToken).Result);

            _newPay.MarkPaid(sale.SaleToken);

            Assert.True(client.CheckPayment(sale.SaleToken).Result);
        }

        [Fact]
        public void Worker_ReturnsQueuedSale_AndKeepsRequestWhileServerIsDown()
        {
            var client = PluginContext.PaymentRestClient;
            var saleToken = client.Create(150m, new List<OrderItem>()).SaleToken;
            _newPay.MarkPaid(saleToken);
            var queue = PluginContext.NewPayRequestCacheQueue;
            // The Return for an already paid sale is only queued here; nothing is sent until the
            // worker's next pass.
            queue.Enqueue(new NewPayRequest { Type = NewPayRequestType.Return, SaleToken = saleToken });

            Workers.SendNewPayRequests();

            // The queue is empty after the pass, and a direct second Return now gets code 409 from
            // the server, which shows the queued one already reached it.
            Assert.False(queue.TryDequeue(out _));
            Assert.Equal(409, (int)client.Return(saleToken).CodeError);

            // With the server stopped, the queued Cancel cannot be sent; the worker keeps it, and
            // TryDequeue then finds it still there with its type intact.
            _newPay.Dispose();
            queue.Enqueue(new NewPayRequest { Type = NewPayRequestType.Cancel });
            Workers.SendNewPayRequests();

            Assert.True(queue.TryDequeue(out var kept));
            Assert.Equal(NewPayRequestType.Cancel, kept.Type);
        }

        [Fact]
        public void IikoSink_WritesEachLevelToIikoLog()
        {
            // IikoSink writes through PluginContext.Log, which the constructor pointed at the
            // host, so its lines land in LogLines with the host's INFO, WARN and ERROR prefixes.
            var logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();

            // Serilog renders the template before it reaches the sink, so the line holds 7 rather
            // than {Number}.
            logger.Information("Заказ {Number}", 7);
            logger.Warning("Нет связи");
            logger.Error(new InvalidOperationException("boom"), "Сбой");

            Assert.Equal(new[] { "INFO Заказ 7", "WARN Нет связи" }, _host.LogLines.Take(2));
            // The host's Error writes the message and then the exception, whose ToString starts
            // with its type and message, which gives this prefix.
            Assert.StartsWith("ERROR Сбой System.InvalidOperationException: boom", _host.LogLines[2]);
        }

        [Fact]
        public void AddFpsPaymentType_ReplacesNewPayAndZeroPayments_WithTheRestOfTheSum()
        {
            var cash = new PaymentType { Name = "Наличные", Kind = PaymentTypeKind.Cash };
            var prepay = new PaymentItem { IsPrepay = true, Type = _newPayType, Sum = 200m };
            var cashPayment = new PaymentItem { Type = cash, Sum = 100m };
            // Worked numbers: the order totals 1000, and 300 is processed, the prepay 200 plus the
            // cash 100. The plain NewPay 500 and the zero-sum cash item are removed, and one
            // NewPay payment of 1000 − 300 = 700 is added after the two kept ones. The stub never
            // recomputes ProcessedPaymentsSum, so the test sets it to match.
            var order = new Order { ResultSum = 1000m, ProcessedPaymentsSum = 300m };
            order.PaymentItems.AddRange(new[] { prepay, cashPayment, new PaymentItem { Type = _newPayType, Sum = 500m }, new PaymentItem { Type = cash } });

            PluginContext.Operations.AddFpsPaymentType(order, new { order.Number });

            Assert.Equal(3, order.Payments.Count);
            Assert.Same(prepay, order.Payments[0]);
            Assert.Same(cashPayment, order.Payments[1]);
            Assert.Equal((_newPayType, 700m), (order.Payments[2].Type, order.Payments[2].Sum));
        }

        [Fact]
        public void AddFpsPaymentType_FailsWithoutPluginUserOrExternalNewPayType()
        {
            var order = new Order { ResultSum = 100m };
            // With no PINs the plug-in's login fails, and the AuthenticationException comes out of
            // AddFpsPaymentType itself.
            _host.Pins.Clear();
            Assert.Throws<AuthenticationException>(() => PluginContext.Operations.AddFpsPaymentType(order, null));

            _host.Pins.Add(Consts.IikoUserPin);
            // Login works again, but the NewPay type is now Card kind instead of External, which
            // gives InvalidOperationException, and the order is left with no payments.
            _host.PaymentTypes[0] = new PaymentType { Name = "NewPay", Kind = PaymentTypeKind.Card };
            Assert.Throws<InvalidOperationException>(() => PluginContext.Operations.AddFpsPaymentType(order, null));
            Assert.Empty(order.Payments);
        }

        [Fact]
        public void CanIgnored_ByProductOrModifierNamedBonAppetit()
        {
            // Here the product name does not match; only the lower-case modifier name does, so the
            // check both ignores case and looks at modifiers.
            var withModifier = OrderWith("Суп");
            ((OrderProductItem)withModifier.Items[0]).Modifiers.Add(new OrderModifierItem { Product = new Product { Name = "приятного аппетита" } });

            Assert.True(OrderWith("Приятного аппетита").CanIgnored());
            Assert.True(withModifier.CanIgnored());
            Assert.False(OrderWith("Суп").CanIgnored());
        }

        [Fact]
        public void ConfigManager_WritesDefaultsWhenMissing_AndChosenPosKeyIsLoadedNextTime()
        {
            // With the config file removed, loading falls back to defaults, whose server address
            // is checked next.
            File.Delete(Path.Combine(_host.GetDataStorageDirectoryPath(), "FpsConfig.json"));
            var config = ConfigManager.FpsConfigLoad();
            Assert.Equal("http://127.0.0.1:5080/", config.Server);

            // The chosen PosKey is saved and read back, and MachineToken must come through the
            // same round trip unchanged.
            config.PosKey = "kassa-2";
            ConfigManager.FpsConfigSave(config);

            var loaded = ConfigManager.FpsConfigLoad();
            Assert.Equal(("kassa-2", config.MachineToken), (loaded.PosKey, loaded.MachineToken));
        }

        /// <summary>
        /// A one-line order: a single product item with the given name, Amount 1 by the stub's
        /// default and price 0, while the order's sums stay 0.
        /// </summary>
        private static Order OrderWith(string productName)
        {
            var order = new Order();
            order.OrderItems.Add(new OrderProductItem { Product = new Product { Name = productName } });
            return order;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose an unused loopback port; the listener is
            // stopped right away so the NewPay server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
