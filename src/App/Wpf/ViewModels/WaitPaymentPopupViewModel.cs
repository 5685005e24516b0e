/*
 * Commands for the wait-payment window, forwarded to WaitPaymentPopupModel: cancel, check the
 * payment, and record a manual payment.
 */
using Plugin.App.Wpf.Models;

namespace Plugin.App.Wpf.ViewModels
{
    public class WaitPaymentPopupViewModel : BaseViewModel
    {
        public WaitPaymentPopupViewModel()
        {
            CancelCommand = new RelayCommand(_ => Model?.OnPaymentCancel());
            CheckPaymentCommand = new RelayCommand(_ => Model?.OnCheckPayment());
            // The manual-payment button completes the payment as offline.
            ManualPaymentCommand = new RelayCommand(_ => Model?.OnOfflinePaymentCompleted());
        }

        public new WaitPaymentPopupModel Model => base.Model as WaitPaymentPopupModel;

        public RelayCommand CancelCommand { get; }

        public RelayCommand CheckPaymentCommand { get; }

        public RelayCommand ManualPaymentCommand { get; }
    }
}
