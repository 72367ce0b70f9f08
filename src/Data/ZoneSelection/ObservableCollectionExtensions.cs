using System.Collections.ObjectModel;

namespace CyteNix.Data.ZoneSelection
{
    /// <summary>
    /// The List members the zone view models use on their ObservableCollection of zones.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        public static int FindIndex<T>(this ObservableCollection<T> collection, Predicate<T> match)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (match(collection[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds the items one by one, so each raises its own Add event.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }
    }
}
