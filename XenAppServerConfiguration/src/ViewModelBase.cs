using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Obrotro.GarbeVio.Tools.PresentationModel;
using Obrotro.GarbeVio.Tools.PresentationModel.Collections;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// The base view model
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// All property values live in this bag rather than in fields, so every change goes through
        /// its notification.
        /// </summary>
        private readonly ConcurrentPropertyBag _propertyBag;

        /// <summary>
        /// Initializes a new instance of the ViewModelBase class.
        /// </summary>
        protected ViewModelBase()
        {
            _propertyBag = new ConcurrentPropertyBag();

            // Bag notifications are forwarded first, so bindings see the new value before commands
            // are re-queried.
            _propertyBag.PropertyChanged += OnPropertyChanged;

            // Any property change asks WPF to re-evaluate CanExecute on all commands, so command
            // states follow the view model without each property raising that itself.
            _propertyBag.PropertyChanged += delegate { CommandManager.InvalidateRequerySuggested(); };
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting the property value
        /// </summary>
        /// <typeparam name="T">
        /// Type of the property to be set.
        /// </typeparam>
        /// <param name="name">
        /// Property name
        /// </param>
        /// <param name="value">
        /// The value to be set.
        /// </param>
        /// <returns>
        /// The result reported by the property bag.
        /// </returns>
        protected bool Set<T>(T value, [CallerMemberName] string name = null)
        {
            // The bag decides whether a change is reported. The returned flag is whatever it
            // reports, and callers can use it to skip dependent work.
            return _propertyBag.Set(name, value);
        }

        /// <summary>
        /// Retrieving the property value
        /// </summary>
        /// <typeparam name="T">
        /// Type of the property to get.
        /// </typeparam>
        /// <param name="name">
        /// Property name
        /// </param>
        /// <returns>
        /// Property value retrieved.
        /// </returns>
        protected T Get<T>([CallerMemberName] string name = null)
        {
            return _propertyBag.Get<T>(name);
        }

        /// <summary>
        /// property changed event handler
        /// </summary>
        /// <param name="propertyName">
        /// property name
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is raised with this view model as sender, the same as for changes
            // forwarded from the bag.
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// property changed event handler
        /// </summary>
        /// <param name="sender">
        /// the sender of the event
        /// </param>
        /// <param name="args">
        /// member variable of type PropertyChangedEventArgs
        /// </param>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (null != PropertyChanged)
            {
                // The sender passed in is ignored and replaced by this view model, so listeners
                // never receive the internal bag as sender.
                PropertyChanged(this, args);
            }
        }
    }
}
