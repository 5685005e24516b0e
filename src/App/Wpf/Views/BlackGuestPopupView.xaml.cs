/*
 * Window with no view model of its own: once loaded, it restores a normal state and places itself
 * via LeftWindow on the screen that ScreenHelper returns for number 1.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.App.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for BlackGuestPopupView.xaml
    /// </summary>
    public partial class BlackGuestPopupView : Window
    {
        public BlackGuestPopupView()
        {
            this.InitializeComponent();
            this.Loaded += (sender, e) =>
            {
                this.WindowState = WindowState.Normal;
                this.LeftWindow(ScreenHelper.GetScreenWithNumber(1));
            };
        }

        /// <summary>
        /// Unlike the other popups, it builds no model or view model, so any DataContext must be
        /// set by the caller.
        /// </summary>
        internal static Window Generator()
        {
            var view = new BlackGuestPopupView();
            return view;
        }
    }
}
