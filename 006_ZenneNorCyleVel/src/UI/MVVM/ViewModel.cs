/*
 * Base for window view models, raising property-change notifications, holding a title and offering
 * a close command. The close command asks the view to close through RequestClosing. The dispatcher
 * is captured at construction: the application's if one exists, otherwise the constructing
 * thread's. Subclasses can use it to marshal work to that thread. Disposal follows the standard
 * pattern, in which subclasses override Dispose(bool) and the finalizer calls it with false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenneNor.CyleVel.UI.MVVM
{
    public abstract class ViewModel
        : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Fixed at construction; without an Application it belongs to the thread that built the
        /// view model.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        protected Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        #region Title
        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                // Notifies even when the new value equals the old one.
                title = value;
                OnPropertyChanged("Title");
            }
        }
        #endregion Title

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copied to a local, so a handler removed on another thread between the check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion PropertyChanged

        #region RequestClosing
        public event EventHandler RequestClosing;

        protected virtual void OnRequestClosing(EventArgs e)
        {
            var handler = RequestClosing;

            if ( handler != null )
            {
                handler(this, e);
            }
        }
        #endregion RequestClosing

        #region IDisposable
        /// <summary>Releases all resources.</summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls clean up only once, and SuppressFinalize stops
            // the finalizer from calling Dispose(false) afterwards.
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        /// <summary>Releases the resources.</summary>
        ~ViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Subclasses can overwrite if they have something to dispose.
        /// </summary>
        /// <param name="disposing"><c>false</c> if the GC for the object thread called and <c>true</c> if the was disposed manually.</param>
        /// <remarks>
        /// When paramerter is <c>false</c> you can only dispose unmanaged objects.
        /// When paramerter is <c>true</c> the object behind this view model can still be in uses by others and there for noy propper dispoed.
        /// Then you only dispose 'locally' allocated unmanaged objects.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        { }
        private bool disposed;
        #endregion IDisposable


        private ICommand closeCommand;

        public virtual ICommand CloseCommand
        {
            get
            {
                // Created on first read and reused, so every binding gets the same command
                // instance.
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand((x) => CloseCommandInternal());
                }

                return closeCommand;
            }
        }

        private void CloseCommandInternal()
        {
            OnRequestClosing(new EventArgs());
        }



        protected ViewModel() : this(string.Empty)
        { }

        protected ViewModel(string title)
        {
            if (Application.Current != null)
            {
                _dispatcher = Application.Current.Dispatcher;
            }
            else
            {
                _dispatcher = Dispatcher.CurrentDispatcher;
            }

            this.title = title;
        }

        protected bool IsDesignMode()
        {
            // Reads the default value of the design-mode property for DependencyObject, which the
            // WPF designer sets to true; at run time it stays false.
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }

        protected bool IsRuntimeMode()
        {
            return !IsDesignMode();
        }
    }
}
