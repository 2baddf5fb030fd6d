using System.Collections.Generic;
using System.Linq;

namespace DorreZo.Utils
{
    static class ListExtension
    {
        /// <summary>
        /// Extension method to remove and return an item from a list.
        /// </summary>
        public static T PopAt<T>(this List<T> list, int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }
    }
}
