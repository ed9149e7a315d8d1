/*
 * Extends an observable collection with bulk adds: items are appended straight to the wrapped
 * list, and one Reset notification follows instead of one change event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace medicine.Dialog
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, OnCollectionChanged drops every event. Both AddRange overloads set it around
        /// their loop and clear it before raising Reset.
        /// </summary>
        private bool _suppressNotification = false;

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null) return;

            _suppressNotification = true;
            foreach (var item in items)
            {
                this.Items.Add(item);
            }
            _suppressNotification = false;
            

            // Gửi 1 lần thông báo duy nhất sau khi đã xong
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            
        }
        public void AddRange(T[] array)
        {
            // Unlike the sequence overload, an empty array returns without raising Reset, while an
            // empty sequence still raises it.
            if (array == null || array.Length == 0) return;

            _suppressNotification = true;
            for (int i = 0; i < array.Length; i++)
            {
                this.Items.Add(array[i]);
            }
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }
    }
}
