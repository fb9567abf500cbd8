// Stand-in for PELMEDEX.Windows.Controls.Patterns.Mvvm.ViewModelBase: the base of view models, with
// property change notification and disposal. It does not touch WPF.
using System;
using System.ComponentModel;

namespace PELMEDEX.Windows.Controls.Patterns.Mvvm
{
    /// <summary>
    /// Base class of view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Disposes the view model through <see cref="OnDispose"/>.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Releases what the view model holds; called by <see cref="Dispose"/>.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
