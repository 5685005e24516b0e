// Stand-in for iikoFront itself: a small in-memory host that sets Resto.Front.Api.PluginContext and
// plays iikoFront's part for the example and the tests. It holds no licences, so it refuses every
// plug-in that asks for one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public sealed class FrontHost : ILog, IOperationService, INotificationService, IPluginIntegrationService, ILicensingService, IServiceProvider
    {
        private static readonly int[] Licences = new int[0];

        private readonly Subject<(IOrder Order, IViewManager ViewManager, Action Cancel)> _navigating =
            new Subject<(IOrder Order, IViewManager ViewManager, Action Cancel)>();
        private readonly string _dataStorageDirectoryPath;

        public FrontHost(string dataStorageDirectoryPath)
        {
            _dataStorageDirectoryPath = Directory.CreateDirectory(dataStorageDirectoryPath).FullName;
        }

        public List<string> LogLines { get; } = new List<string>();
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<string> NotificationMessages { get; } = new List<string>();
        public List<Document> PrintedDocuments { get; } = new List<Document>();
        public List<Button> Buttons { get; } = new List<Button>();
        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();
        public List<IPaymentType> PaymentTypes { get; } = new List<IPaymentType>();
        public HashSet<string> Pins { get; } = new HashSet<string>();
        public Restaurant Restaurant { get; } = new Restaurant { CompanyName = "Ресторан" };
        public Terminal Terminal { get; } = new Terminal { Name = "Касса" };
        public IPrinterRef DocumentPrinter { get; set; }

        public IObservable<(IOrder Order, IViewManager ViewManager, Action Cancel)> NavigatingToPaymentScreen => _navigating;

        public void Install()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Services = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        // Создаёт плагин, если у хоста есть лицензия на его модуль; иначе отказывает и возвращает null.
        public IFrontPlugin LoadPlugin(Type pluginType)
        {
            var licence = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>();
            if (licence != null && !Licences.Contains(licence.ModuleId))
            {
                Warn($"Plugin {pluginType.FullName} is not loaded: no licence for module {licence.ModuleId}.");
                return null;
            }

            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }

        // Кассир идёт к экрану оплаты; true, если переход не отменён.
        public bool NavigateToPaymentScreen(IOrder order, IViewManager viewManager)
        {
            var cancelled = false;
            _navigating.OnNext((order, viewManager, () => cancelled = true));
            return !cancelled;
        }

        public void Info(string message) => LogLines.Add("INFO " + message);

        public void Warn(string message) => LogLines.Add("WARN " + message);

        public void Error(string message, Exception exception) => LogLines.Add($"ERROR {message} {exception}");

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        public ICredentials AuthenticateByPin(string pin)
        {
            if (!Pins.Contains(pin))
                throw new AuthenticationException("Unknown pin.");
            return new Credentials();
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public IRestaurant GetHostRestaurant() => Restaurant;

        public ITerminal GetHostTerminal() => Terminal;

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>
        /// Changes queued by the edit session run only here, in the order they were added; each
        /// casts the order to this stub's Order, so any other IOrder implementation fails, whereas
        /// iikoFront applies a session to the orders it holds.
        /// </summary>
        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            if (!(credentials is Credentials))
                throw new AuthenticationException("Not authenticated.");
            ((EditSession)editSession).Changes.ForEach(change => change());
        }

        /// <summary>
        /// Source and timeout are ignored here and the message is only recorded in a list, whereas
        /// iikoFront shows it to the cashier on screen.
        /// </summary>
        public void AddErrorMessage(string message, string source, TimeSpan? timeout = null) => ErrorMessages.Add(message);

        public void AddNotificationMessage(string message, string source, TimeSpan? timeout = null) => NotificationMessages.Add(message);

        public IPrinterRef TryGetDocumentPrinter() => DocumentPrinter;

        /// <summary>
        /// Nothing reaches a printer: the document is only kept in PrintedDocuments, where
        /// iikoFront would print it.
        /// </summary>
        public void Print(IPrinterRef printer, Document document)
        {
            if (printer == null)
                throw new InvalidOperationException("No document printer.");
            PrintedDocuments.Add(document);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor) => Keep(PaymentSystems, paymentProcessor);

        public IDisposable AddButton(Button button) => Keep(Buttons, button);

        public string GetDataStorageDirectoryPath() => _dataStorageDirectoryPath;

        private static IDisposable Keep<T>(List<T> list, T item)
        {
            list.Add(item);
            return Disposable.Create(() => list.Remove(item));
        }

        private sealed class Credentials : ICredentials
        {
        }

        private sealed class EditSession : IEditSession
        {
            public List<Action> Changes { get; } = new List<Action>();

            public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order) =>
                Changes.Add(() => ((Order)order).PaymentItems.Remove(paymentItem));

            public void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order) =>
                Changes.Add(() => ((Order)order).PaymentItems.Add(new PaymentItem { Sum = sum, AdditionalData = additionalData, Type = paymentType }));
        }
    }
}
