// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members the plug-in calls.
// iikoFront itself is not rebuilt; FrontHost.cs is a small in-memory host that plays its part.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IServiceProvider Services { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IEditSession
    {
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order);
        void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order);
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void AddErrorMessage(string message, string source, TimeSpan? timeout = null);
        void AddNotificationMessage(string message, string source, TimeSpan? timeout = null);
        IPrinterRef TryGetDocumentPrinter();
        void Print(IPrinterRef printer, Document document);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
    }

    // Платёжная система, которую iikoFront вызывает при оплате заказа её типом оплаты.
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        // Возвращается, если оплата принята; PaymentActionCancelledException, если нет.
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, IPointOfSale pointOfSale, IOperationService operations, IViewManager viewManager);
    }

    public interface INotificationService
    {
        // Кассир переходит к экрану оплаты; Cancel оставляет его на заказе.
        IObservable<(IOrder Order, IViewManager ViewManager, Action Cancel)> NavigatingToPaymentScreen { get; }
    }

    public interface IPluginIntegrationService
    {
        IDisposable AddButton(Button button);
        string GetDataStorageDirectoryPath();
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    public class PaymentActionCancelledException : Exception
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        bool ShowYesNoPopup(string title, string message);
    }

    public interface IReceiptPrinter
    {
    }

    public sealed class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter> action)
        {
            Caption = caption;
            Action = action;
        }

        public string Caption { get; }
        public Action<IViewManager, IReceiptPrinter> Action { get; }
    }
}
