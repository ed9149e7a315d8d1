/*
 * Base class for bindable models: SetProperty stores a new value and raises PropertyChanged with
 * the caller's property name only when the value really changed, and OnPropertyChanged raises it
 * by name on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace medicine.MVVM.Model
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T field, T newValue,
            [CallerMemberName] string propertyName = null)
        {
            // Default equality is used, so setting an equal value raises nothing and returns
            // false.
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        public void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps it from becoming null between the check and the
            // call if a listener unsubscribes.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}
