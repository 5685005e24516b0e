/*
 * Helpers on the iiko operation service for authenticating with the plugin PIN and printing markup
 * on the document printer. They also replace an order's FPS external payment. AddFpsPaymentType
 * chains the others: it authenticates, finds the payment type and removes matching payments in one
 * edit session. It then adds a payment for the unpaid remainder and submits with the credentials
 * it got first.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class OperationServiceExtensions
    {
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                return operationService.AuthenticateByPin(Consts.IikoUserPin);
            }
            catch (AuthenticationException)
            {
                // A failed PIN login is logged as a warning and rethrown unchanged, so callers
                // still receive the AuthenticationException.
                PluginContext.Logger.Warning("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        public static void Print(this IOperationService operationService, XElement element)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            // The printer lookup sits outside the try, so only failures while building or printing
            // the document are caught below.
            var printer = operationService.TryGetDocumentPrinter();
            try
            {
                var document = new Document
                {
                    Markup = element,
                };
                operationService.Print(printer, document);
                PluginContext.Logger.Information("Document print: {@DocumentMarkup}", document.Markup);
            }
            catch (Exception e)
            {
                // Print errors do not propagate. They are logged and shown to the user as an error
                // message for ten seconds under the plugin name.
                PluginContext.Logger.Information("Печать чека не доступна из-за ошибки. Ошибка: {Error}", e.Message);
                operationService.AddErrorMessage
                (
                    $"Печать чека не доступна из-за ошибки. Ошибка: {e.Message}",
                    Consts.PluginName,
                    TimeSpan.FromSeconds(10)
                );
            }
        }

        public static void Print(this IOperationService operationService, string text)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            // Plain text is wrapped in two nested left elements and then sent through the markup
            // overload.
            var element = new XElement("left", new XElement("left", text));

            Print(operationService, element);
        }

        public static IPaymentType GetFpsPaymentType(this IOperationService operationService)
        {
            if (operationService != null)
            {
                // Matches external payment types whose name contains the FPS type name, compared
                // case-sensitively. First throws InvalidOperationException when none match, and
                // the first one in service order wins when several do.
                return operationService
                    .GetPaymentTypes()
                    .Where(i => i.Kind == PaymentTypeKind.External)
                    .Where(i => i.Name.Contains(Consts.FpsTypeName))
                    .First();
            }
            throw new ArgumentNullException(nameof(operationService));
        }

        public static void AddFpsPaymentType(this IOperationService operationService, IOrder order, object customData)
        {
            // Credentials are fetched first, so a bad PIN or a null service throws before any edit
            // session is created.
            var credentials = operationService.GetCredentials();
            var paymentType = operationService.GetFpsPaymentType();
            var paymentData = new ExternalPaymentItemAdditionalData
            {
                CustomData = customData.ToJson()
            };
            var session = operationService.CreateEditSession();
            // Delete non-preliminary Fps payments and zero-sum payments
            order
                .Payments
                .Where(payment => !payment.IsPrepay)
                .Where(payment => payment.Type.Id == paymentType.Id || payment.Sum == decimal.Zero)
                .ToList()
                .ForEach(payment => session.DeletePaymentItem(payment, order));
            // Calculate the sum that can be processed by the external payment
            var paymentSum = order.ResultSum - order.ProcessedPaymentsSum;
            // Add the external payment
            session.AddPaymentItem(paymentSum, paymentData, paymentType, order);
            // Submit changes
            operationService.SubmitChanges(credentials, session);
        }
    }
}
