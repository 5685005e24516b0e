/*
 * Payment system for the NewPay payment type. Register hands a new instance to
 * RegisterPaymentSystem and returns its handle. Pay shows the wait popup and treats the payment as
 * done only if the popup's online or offline callback ran; otherwise it throws
 * PaymentActionCancelledException.
 */
using System;
using Plugin.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Plugin.App.Processors
{
    public class NewPayPaymentProcessor : IPaymentProcessor
    {
        public string PaymentSystemKey => Consts.FpsTypeKey;

        public string PaymentSystemName => Consts.FpsTypeName;

        public static IDisposable Register()
        {
            return PluginContext.Operations.RegisterPaymentSystem(new NewPayPaymentProcessor());
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, IPointOfSale pointOfSale, IOperationService operations, IViewManager viewManager)
        {
            // It starts false, so closing the popup without any callback counts as a cancel; each
            // callback overwrites it, and the last one wins.
            var paid = false;
            PluginContext.ViewController.ShowView(() => WaitPaymentPopupView.Generator(
                order, sum, pointOfSale, operations, viewManager,
                onCancel: () => paid = false,
                onOnline: (price, saleToken) => paid = true,
                onOffline: (price, saleToken) => paid = true));

            if (!paid)
            {
                throw new PaymentActionCancelledException();
            }
        }
    }
}
