/*
 * Window that waits for a NewPay payment. Generator fills in the sum and builds the model, view
 * model and view through MvvmFactory.CreateWindow. On closing, a close that the model did not
 * start becomes a payment cancel; then the model and view model are disposed and the data context
 * is cleared.
 */
using System;
using System.Windows;
using Plugin.App.Wpf.Models;
using Plugin.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for WaitPaymentPopupView.xaml
    /// </summary>
    public partial class WaitPaymentPopupView : Window
    {
        public new WaitPaymentPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as WaitPaymentPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        public WaitPaymentPopupView()
        {
            this.InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Окно закрыли вручную - отмена с возвратом
            if (DataContext?.Model?.IsClosing == false)
            {
                // IsClosing false means the model did not start this close. A missing data context
                // or model gives null, which is not false, so the cancel is skipped.
                DataContext.Model.OnPaymentCancel();
            }
            // The model is disposed first because disposing the view model clears its Model
            // reference, after which the model could no longer be reached.
            DataContext?.Model?.Dispose();
            DataContext?.Dispose();
            DataContext = null;
        }

        public static Window Generator(IOrder order, decimal paymentSum, IPointOfSale pointOfSale, IOperationService operation, IViewManager viewManager, Action onCancel, Action<decimal, string> onOnline, Action<decimal, string> onOffline)
        {
            var view = new WaitPaymentPopupView();
            // N2 uses the current culture with two decimals; for example, 1500 shows as 1 500,00
            // under a Russian culture.
            view.SumText.Text = $"К оплате: {paymentSum:N2} ₽";
            var model = new WaitPaymentPopupModel(order, paymentSum, pointOfSale, operation, viewManager, onCancel, onOnline, onOffline);
            var viewModel = new WaitPaymentPopupViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
