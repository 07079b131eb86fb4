/*
 * Base class for view models. It raises property change notifications, captures a dispatcher at
 * construction, and offers a CloseCommand that raises RequestClosing. It also implements the
 * dispose pattern with a protected override hook. CreateViewService listens to RequestClosing to
 * close the window, and it calls Dispose when the view unloads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenneNor.PublicUI.WPF.MVVM
{
    public abstract class ViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Taken from the running Application if one exists, otherwise from the constructing
        /// thread.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private ICommand closeCommand;
        private bool disposed;
        private string title;

        protected Dispatcher Dispatcher => dispatcher;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler RequestClosing;

        protected virtual void OnRequestClosing(EventArgs e)
        {
            var handler = RequestClosing;
            handler?.Invoke(this, e);
        }

        public void Dispose()
        {
            // The disposed flag makes repeat calls do nothing. It is set only after Dispose(true)
            // returns, so an override that throws leaves it false.
            if (!disposed)
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        ~ViewModel()
        {
            Dispose(disposing: false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public virtual ICommand CloseCommand
        {
            get
            {
                // Created once, on first read; the command parameter is ignored.
                if (closeCommand == null) closeCommand = new RelayCommand(x => CloseCommandInternal());
                return closeCommand;
            }
        }

        private void CloseCommandInternal()
        {
            OnRequestClosing(new EventArgs());
        }

        protected ViewModel()
            : this(string.Empty)
        {
        }

        protected ViewModel(string title)
        {
            if (Application.Current != null)
            {
                dispatcher = Application.Current.Dispatcher;
            }
            else
            {
                dispatcher = Dispatcher.CurrentDispatcher;
            }

            this.title = title;
        }

        protected bool IsDesignMode()
        {
            // Reads the default value of the design-mode property, so no element instance is
            // needed.
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }

        protected bool IsRuntimeMode()
        {
            return !IsDesignMode();
        }
    }
}
