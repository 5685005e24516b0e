/*
 * Adds a front-end button that opens the POS selection window, and tears down that window's thread
 * on dispose.
 */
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
        private Thread _windowThread;
        private Window _window;

        public ButtonPosSettingHandler()
        {
            PluginContext.Integration.AddButton(new Button("Выбор кассы", ShowPosSetting));
        }

        private void ShowPosSetting(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            // WPF windows need an STA thread, so the window is built and shown on a new thread.
            // The apartment state has to be set before Start.
            _windowThread = new Thread(() =>
            {
                _window = MvvmFactory.CreateWindow(
                    new SettingPosModel(viewManager, PluginContext.Logger, PluginContext.PosRestClient),
                    new SettingPosViewModel(),
                    new SettingPosView());
                _window.ShowDialog();
            });

            _windowThread.TrySetApartmentState(ApartmentState.STA);
            _windowThread.Start();
            // Join blocks the button callback until the dialog is closed.
            _windowThread.Join();
        }

        public void Dispose()
        {
            // Only a thread whose state is exactly Running is aborted, while the window reference
            // is cleared in every case.
            if (_windowThread?.ThreadState == ThreadState.Running)
            {
                _windowThread.Abort();
                _windowThread = null;
            }

            _window = null;
            GC.SuppressFinalize(this);
        }
    }
}
