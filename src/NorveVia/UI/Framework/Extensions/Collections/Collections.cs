/*
 * Adds items one at a time; if an Add throws, the items added before it stay.
 */
using System.Collections.Generic;

namespace NorveVia.UI.Framework.Extensions.Collections;

public static class Collections
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
