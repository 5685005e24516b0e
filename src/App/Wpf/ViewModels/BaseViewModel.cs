/*
 * Links a view model to its model and window; SetModel sets the link both ways.
 */
using System;
using System.Windows;
using Plugin.App.Wpf.Models;

namespace Plugin.App.Wpf.ViewModels
{
    public abstract class BaseViewModel : IDisposable
    {
        public BaseModel Model { get; private set; }

        public Window Window { get; set; }

        public void SetModel(BaseModel model)
        {
            Model = model;
            model.ViewModel = this;
        }

        public void Dispose()
        {
            // Only drops references; the model has to be disposed separately, as the wait-payment
            // window does.
            Model = null;
            Window = null;
        }
    }
}
