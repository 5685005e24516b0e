/*
 * Commands for the point-of-sale setting window.
 */
using Plugin.App.Wpf.Models;

namespace Plugin.App.Wpf.ViewModels
{
    public class SettingPosViewModel : BaseViewModel
    {
        public SettingPosViewModel()
        {
            // Select is enabled only when a POS is selected; with no model it is disabled, because
            // null != null is false.
            SelectCommand = new RelayCommand(_ => Model?.SelectPos(), _ => Model?.SelectedPos != null);
            CancelCommand = new RelayCommand(_ => Model?.Close());
        }

        public new SettingPosModel Model => base.Model as SettingPosModel;

        public RelayCommand SelectCommand { get; }

        public RelayCommand CancelCommand { get; }
    }
}
