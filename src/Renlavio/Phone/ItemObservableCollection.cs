/*
 * Keeps one PropertyChanged subscription per distinct item held. Every path that adds an item
 * calls Listen before the item is in the list, and every path that removes one calls StopListening
 * after it has left, so the Contains check in both sees only other copies of that item.
 */
namespace Renlavio.Phone
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// Observable collection that also raises ItemPropertyChanged when an item it holds raises
    /// PropertyChanged. Items that leave the collection are no longer listened to.
    /// </summary>
    public class ItemObservableCollection<T> : ObservableCollection<T>, INotifyItemPropertyChanged
        where T : INotifyPropertyChanged
    {
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>
        /// Adds the items with a single Reset notification instead of one per item.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            // Throws if a CollectionChanged handler is changing the collection. Items.Add bypasses
            // InsertItem, so the Count and Item[] notifications are raised here by hand, once for
            // the whole range.
            this.CheckReentrancy();
            foreach (T item in items)
            {
                // Listen runs before Add, so an item given twice in the range is subscribed once.
                this.Listen(item);
                this.Items.Add(item);
            }
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            this.Listen(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            // The new item is listened to before it is stored, and the old one is dropped only
            // afterwards, so putting the same item back at its own index keeps its single
            // subscription.
            this.Listen(item);
            base.SetItem(index, item);
            this.StopListening(old);
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            this.StopListening(old);
        }

        protected override void ClearItems()
        {
            // The copy is needed because after base.ClearItems the list is empty, so StopListening
            // unsubscribes every item; an item held twice is unsubscribed twice, which does
            // nothing the second time.
            List<T> old = new List<T>(this);
            base.ClearItems();
            foreach (T item in old)
            {
                this.StopListening(item);
            }
        }

        /// <summary>
        /// An item held twice is listened to once.
        /// </summary>
        private void Listen(T item)
        {
            if (item != null && !this.Contains(item))
            {
                item.PropertyChanged += this.Item_PropertyChanged;
            }
        }

        private void StopListening(T item)
        {
            if (item != null && !this.Contains(item))
            {
                item.PropertyChanged -= this.Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChangedEventHandler handler = this.ItemPropertyChanged;
            if (handler != null)
            {
                handler(this, new ItemPropertyChangedEventArgs(sender, e.PropertyName));
            }
        }
    }
}
