/*
 * Intercepts each move to the payment screen and lets the cashier choose NewPay, another payment,
 * or staying on the order. The constructor subscribes to the event and Dispose ends the
 * subscription. For an order that is not skipped, ShowChooser blanks any guest screen and shows
 * the chooser popup. The popup's callbacks only record a choice, and the recorded action runs
 * after the popup returns.
 */
using System;
using System.Threading.Tasks;
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.App.Extensions;
using Plugin.App.Wpf.Views;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Handlers.IikoNotifications
{
    public class NavigatingScreenEventsHandler : IDisposable
    {
        private readonly IDisposable _subscription;

        public NavigatingScreenEventsHandler()
        {
            _subscription = PluginContext.Notifications.NavigatingToPaymentScreen
                .Subscribe(e => OnNavigatingToPaymentScreen(e.Order, e.Cancel));
        }

        private static void OnNavigatingToPaymentScreen(IOrder order, Action cancel)
        {
            if (order.CanIgnored())
                return;

            // Окно закрыли без выбора - кассир остаётся на заказе
            var choice = cancel;
            // Each callback only replaces choice, so the last one called before ShowChooser
            // returns decides; a null choice lets navigation go on unchanged.
            ShowChooser(
                () => choice = cancel,
                () => choice = () => PluginContext.Operations.AddFpsPaymentType(order, new { order.Number }),
                () => choice = null);

            try
            {
                choice?.Invoke();
            }
            catch (Exception e)
            {
                PluginContext.Logger.Error(e, e.Message);
                PluginContext.Operations.AddErrorMessage($"Не удалось добавить оплату NewPay: {e.Message}", Consts.PluginName);
                // Any failure of the chosen action becomes a cancel, so the cashier stays on the
                // order.
                cancel();
            }
        }

        private static void ShowChooser(Action onCancel, Action onNewPay, Action onOtherPay)
        {
            var hasGuestScreen = ScreenHelper.GetScreen(screen => !screen.Primary) != null;
            if (hasGuestScreen)
            {
                // This runs on a pool thread, so this call does not wait on the guest popup before
                // showing the chooser.
                Task.Run(() => PluginContext.ViewControllerSecond.ShowView(BlackGuestPopupView.Generator));
            }

            try
            {
                PluginContext.ViewController.ShowView(() => ChooserPopupView.Generator(onCancel, onNewPay, onOtherPay));
            }
            finally
            {
                // The guest screen is closed in finally, so it is cleared even if the chooser
                // throws.
                if (hasGuestScreen)
                {
                    PluginContext.ViewControllerSecond.Close();
                }
            }
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
