/*
 * Extension that pairs each element of a sequence with its zero-based position, counted lazily as
 * enumeration proceeds.
 */
namespace AtmosDataIO;
using System;
using System.Collections.Generic;

public static class NetHelpers
{
    
    public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> source)
    {
        int index = 0;
        foreach (T item in source)
        {
            yield return (item, index++);
        }
    }
}
