/*
 * Chooser commands that forward to the model. With no model, or a model of another type, Model is
 * null and the commands do nothing.
 */
using Plugin.App.Wpf.Models;

namespace Plugin.App.Wpf.ViewModels
{
    public class ChooserPopupViewModel : BaseViewModel
    {
        public ChooserPopupViewModel()
        {
            NewPayCommand = new RelayCommand(_ => Model?.SelectNewPay());
            OtherPayCommand = new RelayCommand(_ => Model?.SelectOtherPay());
            CancelCommand = new RelayCommand(_ => Model?.SelectCancel());
        }

        public new ChooserPopupModel Model => base.Model as ChooserPopupModel;

        public RelayCommand NewPayCommand { get; }

        public RelayCommand OtherPayCommand { get; }

        public RelayCommand CancelCommand { get; }
    }
}
