// Stand-in for the maker's Awesome.Iiko.ViewSession: shows a plug-in window modally on an STA thread of
// its own, places windows on the POS screens.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Awesome.Iiko.ViewSession.Enums;
using Window = System.Windows.Window;

namespace Awesome.Iiko.ViewSession.Enums
{
    public enum ProcessAttachingType
    {
        // Каждое окно на своём STA-потоке.
        ThreadSpecific
    }
}

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
        Window CurrentView { get; }
        void ShowView(Func<Window> generator);
        void Close();
    }

    public class ViewSession : IViewSession
    {
        public ViewSession(ProcessAttachingType attachingType)
        {
            AttachingType = attachingType;
        }

        public ProcessAttachingType AttachingType { get; }

        public Window CurrentView { get; private set; }

        // Строит окно на новом STA-потоке, показывает его модально и возвращается, когда оно закрыто.
        public void ShowView(Func<Window> generator)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    CurrentView = generator();
                    CurrentView.ShowDialog();
                }
                finally
                {
                    CurrentView = null;
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        public void Close()
        {
            var view = CurrentView;
            view?.Dispatcher.Invoke(() => view.Close());
        }
    }
}

namespace Awesome.Iiko.ViewSession.Helpers
{
    public static class ScreenHelper
    {
        public static Screen GetScreenWithNumber(int number) =>
            Screen.AllScreens.Length > number ? Screen.AllScreens[number] : Screen.PrimaryScreen;

        public static Screen GetPrimaryScreen() => Screen.PrimaryScreen;

        public static Screen GetScreen(Func<Screen, bool> predicate) => Screen.AllScreens.FirstOrDefault(predicate);
    }

    public static class WindowExtensions
    {
        // Растягивает окно на рабочую область экрана.
        public static void LeftWindow(this Window window, Screen screen)
        {
            var area = screen.WorkingArea;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = area.Left;
            window.Top = area.Top;
            window.Width = area.Width;
            window.Height = area.Height;
        }

        public static void CenterWindow(this Window window, Screen screen)
        {
            var area = screen.WorkingArea;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
            window.Top = area.Top + (area.Height - window.ActualHeight) / 2;
        }
    }
}
