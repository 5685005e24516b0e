/*
 * Base for the WPF popup models: it raises PropertyChanged for bindings, keeps a back link to its
 * view model and offers a Run hook.
 */
using System;
using System.ComponentModel;
using Plugin.App.Wpf.ViewModels;

namespace Plugin.App.Wpf.Models
{
    public abstract class BaseModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// BaseViewModel.SetModel sets this; models reach their window through it.
        /// </summary>
        public BaseViewModel ViewModel { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Вызывается MvvmFactory, когда модель связана с окном
        /// </summary>
        public virtual void Run()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dropping the handlers and the view model link means no binding is called and no
                // view model is reachable after disposal.
                PropertyChanged = null;
                ViewModel = null;
            }
        }
    }
}
