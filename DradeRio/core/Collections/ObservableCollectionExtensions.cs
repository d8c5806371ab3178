using System.Collections.ObjectModel;

namespace DradeRio.core.Collections;

public static class ObservableCollectionExtensions
{
    /// <summary>
    /// Adds the items one by one; a null source throws.
    /// </summary>
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
            collection.Add(item);
    }
}
