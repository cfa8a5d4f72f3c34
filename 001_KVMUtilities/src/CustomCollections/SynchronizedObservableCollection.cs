using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.Utilities.CustomCollections
{
    /// <summary>
    /// An observable collection that worker threads may change while others read it: changes are
    /// made under a lock, and enumeration walks a snapshot taken under the same lock.
    /// </summary>
    public class SynchronizedObservableCollection<T> : ObservableCollection<T>, IEnumerable<T>
    {
        private readonly object _sync = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (_sync)
                base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (_sync)
                base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (_sync)
                base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            lock (_sync)
                base.ClearItems();
        }

        /// <summary>
        /// Enumerates a copy, so an Add on another thread does not break a running loop.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_sync)
                snapshot = Items.ToList();
            return snapshot.GetEnumerator();
        }
    }
}
