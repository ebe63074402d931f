/*
 * An observable list of items with a Key for the group. Key stays default unless the key
 * constructor or setter supplies it, and changing it raises no change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GUI.Helpers
{
    public class ListGroup<TKey, T> : ObservableCollection<T>
    {
        public TKey Key { get; set; }

        public ListGroup()
        {
        }

        public ListGroup(IEnumerable<T> items)
          : base(items)
        {
        }

        public ListGroup(TKey key, IEnumerable<T> items)
          : base(items)
        {
            Key = key;
        }
    }
}
