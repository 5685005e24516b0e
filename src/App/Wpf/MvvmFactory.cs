/*
 * Wires a model, view model and window together in a fixed order and starts the model, so callers
 * get a ready window from one call.
 */
using Plugin.App.Wpf.Models;
using Plugin.App.Wpf.ViewModels;
using System.Windows;

namespace Plugin.App.Wpf
{
    public static class MvvmFactory
    {
        public static Window CreateWindow<TWindow>(BaseModel model, BaseViewModel viewModel, TWindow view) where TWindow:Window
        {
            viewModel.SetModel(model);
            viewModel.Window = view;
            view.DataContext = viewModel;
            // The model is started only after the view model and the window have both been bound
            // to it.
            model.Run();
            return view;
        }
    }
}
