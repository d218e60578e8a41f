using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AlveRen.WPF
{
    /// <summary>
    /// Derive from ObservableCollection<T>,
    /// This  Hooks all INotifyPropertyChanged events of every member of collection
    /// and sends a Reset Notify Collection Changed when any one of them fires.
    /// </summary>
    /// 
    public class TrulyObservableCollection<T> : ObservableCollection<T>
       where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
            : base()
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(TrulyObservableCollection_CollectionChanged);
        }

        /// <summary>
        /// Keeps a PropertyChanged handler on every member so item edits reach collection
        /// listeners. Clear raises Reset with no OldItems, so ClearItems unhooks them first.
        /// </summary>
        private void TrulyObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                }
            }
        }

        protected override void ClearItems()
        {
            foreach (T item in this) item.PropertyChanged -= item_PropertyChanged;
            base.ClearItems();
        }

        /// <summary>
        /// Any member property change is reported as a Reset, so bound views rebuild the whole
        /// list.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyCollectionChangedEventArgs a =
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(a);
        }
    }
}
