/*
 * Adds a WithIndex extension that lazily pairs each element with its zero-based position during
 * enumeration.
 */
namespace Read_Atmos {
    static class NetHelpers {
        public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> source) {
            int index = 0;
            foreach (var item in source) {
                yield return (item, index);
                index++;
            }
        }
    }
}
