/*
 * An observable list of ListGroup sections for grouped list binding; the second constructor copies
 * the given groups in.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GUI.Helpers
{
    public class GroupedListSource<TKey, T> : ObservableCollection<ListGroup<TKey, T>>
    {
        public GroupedListSource()
        {
        }

        public GroupedListSource(IEnumerable<ListGroup<TKey, T>> items)
          : base(items)
        {
        }

    }
}
