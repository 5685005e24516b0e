/*
 * Popup window that offers cancel, new payment and other payment choices through
 * ChooserPopupModel. Generator builds the window, model and view model and binds them through
 * MvvmFactory.CreateWindow, which also starts the model. On closing, a close the model did not
 * start itself is treated as a cancel. The model and view model are then disposed and the
 * DataContext is dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Models;
using Plugin.App.Helpers;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChooserPopupView.xaml
    /// </summary>
    public partial class ChooserPopupView : Window
    {
        /// <summary>
        /// Hides Window.DataContext behind a typed property; the getter yields null when the
        /// context is of any other type.
        /// </summary>
        public new ChooserPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as ChooserPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }
        public ChooserPopupView()
        {
            this.InitializeComponent();
            this.Loaded += (sender, e) =>
            {
                this.WindowState = WindowState.Normal;
                this.CenterWindow(ScreenHelper.GetPrimaryScreen());
            };
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Comparing with false keeps a null DataContext out of this branch, because the
            // null-conditional gives null rather than false.
            if (DataContext?.Model.IsClosing == false)
            {
                DataContext?.Model.SelectCancel();
            }
            DataContext.Model.Dispose();
            DataContext.Dispose();
            DataContext = null;
        }

        public static Window Generator(Action onCancel, Action onNewPay, Action onOtherPay)
        {
            var view = new ChooserPopupView();
            var model = new ChooserPopupModel(onCancel, onNewPay, onOtherPay);
            var viewModel = new ChooserPopupViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
