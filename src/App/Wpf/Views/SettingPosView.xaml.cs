/*
 * Window driven by the shared RxWindowStatus.ChangeStateSubject: each false value closes it, and
 * each true value toggles it between normal and minimized. The subscription is held in a
 * CompositeDisposable that Dispose releases.
 */
using FpsRestClients.Models;
using Plugin.App.Helpers;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SettingPosView.xaml
    /// </summary>
    public partial class SettingPosView : Window, IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable(); 

        public SettingPosView()
        {
            InitializeComponent();
            _disposable.Add(RxWindowStatus.ChangeStateSubject.Subscribe(s => { WindowStatusChange(s); }));
        }

        private void WindowStatusChange(bool status)
        {
            // BeginInvoke queues the work on the window's own dispatcher thread, since the subject
            // may push values from a thread that does not own the window.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!status)
                {
                    Close();
                    return;
                }
                // A true value while Normal gives Minimized, and a second true gives Normal again;
                // a Maximized window also becomes Normal.
                this.WindowState = this.WindowState == WindowState.Normal ? WindowState.Minimized : WindowState.Normal;
            }));
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
