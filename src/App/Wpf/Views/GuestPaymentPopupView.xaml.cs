/*
 * Popup window that shows a guest's payment details through GuestPaymentPopupModel: company name,
 * order number, creation time, price and QR link. Generator binds window, model and view model
 * through MvvmFactory.CreateWindow, which starts the model. The Loaded handler restores a normal
 * state and places the window via LeftWindow on screen number 1 from ScreenHelper. Closing
 * disposes the model, then the view model, then clears the DataContext.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.App.Helpers;
using Plugin.App.Wpf.Models;
using Plugin.App.Wpf.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for GuestPaymentPopupView.xaml
    /// </summary>
    public partial class GuestPaymentPopupView : Window
    {
        public new GuestPaymentPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as GuestPaymentPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        public GuestPaymentPopupView()
        {
            this.InitializeComponent();
            this.Loaded += (sender, e) =>
            {
                this.WindowState = WindowState.Normal;
                this.LeftWindow(ScreenHelper.GetScreenWithNumber(1));
            };
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The null-conditional calls turn closing a window that never got a view model, or
            // whose model is unset, into a no-op.
            DataContext?.Model?.Dispose();
            DataContext?.Dispose();
            // Clearing the context detaches the window's bindings from the view model that was
            // just disposed.
            DataContext = null;
        }

        public static Window Generator(string companyName, int orderNumber, DateTime createTime, decimal price, string qrLink)
        {
            var view = new GuestPaymentPopupView();
            var model = new GuestPaymentPopupModel(companyName, orderNumber, createTime, price, qrLink);
            var viewModel = new GuestPaymentPopupViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
