/*
 * Observable collection tagged with a key shared by its items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GalvaTia
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K GroupKey { get; private set; }
        public Grouping(K key, IEnumerable<T> items)
        {
            GroupKey = key;
            // Adds through Items, so no change events fire while filling.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
