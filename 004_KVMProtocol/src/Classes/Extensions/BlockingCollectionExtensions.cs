/*
 * Adds a Clear extension that empties a BlockingCollection by taking items one at a time until its
 * count reaches zero, throwing on a null collection.
 */
using System;
using System.Collections.Concurrent;

namespace KVM.Protocol.Classes.Extensions
{
    public static class BlockingCollectionExtensions
    {
        // Empty the collection.
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null) { throw new ArgumentNullException("blockingCollection"); }
            T item;
            while (blockingCollection.Count > 0)
            {
                // Taken items are discarded.
                blockingCollection.TryTake(out item);
            }
        }
    }
}
