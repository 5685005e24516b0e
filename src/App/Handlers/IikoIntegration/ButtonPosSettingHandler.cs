using System;
using System.Threading;
using System.Windows;
using Plugin.App.Wpf;
using Plugin.App.Wpf.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Handlers.IikoIntegration
{
    public class ButtonPosSettingHandler : IDisposable
    {
        private Thread _wmThread;
        private Window _window;

        public ButtonPosSettingHandler()
        {
            PluginContext.Integration.AddButton(new Button("Выбор кассы", ShowPosSetting));
        }

        private void ShowPosSetting(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            _wmThread = new Thread(() =>
            {
                _window = MvvmFactory.CreateWindow(
                    new SettingPosModel(viewManager, PluginContext.Logger, PluginContext.PosRestClient),
                    new SettingPosViewModel(),
                    new SettingPosView());
                _window.ShowDialog();
            });

            _wmThread.TrySetApartmentState(ApartmentState.STA);
            _wmThread.Start();
            _wmThread.Join();
        }

        public void Dispose()
        {
            if (_wmThread?.ThreadState == ThreadState.Running)
            {
                _wmThread?.Abort();
                _wmThread = null;
            }

            _window = null;
            GC.SuppressFinalize(this);
        }
    }
}
