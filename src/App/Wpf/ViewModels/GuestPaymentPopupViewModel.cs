/*
 * Gives views the model typed as GuestPaymentPopupModel, or null for any other type.
 */
using Plugin.App.Wpf.Models;

namespace Plugin.App.Wpf.ViewModels
{
    public class GuestPaymentPopupViewModel : BaseViewModel
    {
        public new GuestPaymentPopupModel Model => base.Model as GuestPaymentPopupModel;
    }
}
