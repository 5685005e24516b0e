/*
 * Holds the three callbacks for the payment-type chooser and runs at most one of them.
 */
using System;

namespace Plugin.App.Wpf.Models
{
    public class ChooserPopupModel : BaseModel
    {
        private Action _onCancel;
        private Action _onNewPay;
        private Action _onOtherPay;

        public ChooserPopupModel(Action onCancel, Action onNewPay, Action onOtherPay)
        {
            _onCancel = onCancel;
            _onNewPay = onNewPay;
            _onOtherPay = onOtherPay;
        }

        public bool IsClosing { get; private set; }

        public void SelectNewPay() => Select(_onNewPay);

        public void SelectOtherPay() => Select(_onOtherPay);

        public void SelectCancel() => Select(_onCancel);

        // Выбор делается один раз; окно закрывается после обработчика события, в котором выбрали
        private void Select(Action action)
        {
            // After the first selection, any later click or command does nothing.
            if (IsClosing)
                return;

            IsClosing = true;
            action?.Invoke();

            var window = ViewModel?.Window;
            // BeginInvoke queues Close on the window's dispatcher, so the window closes after the
            // current handler returns; without a window, the callback still runs.
            window?.Dispatcher.BeginInvoke(new Action(window.Close));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the callbacks releases their captured state once the popup is done.
                _onCancel = null;
                _onNewPay = null;
                _onOtherPay = null;
            }

            base.Dispose(disposing);
        }
    }
}
