/*
 * A list-backed last-in-first-out stack that also allows removal by index, where index 0 is the
 * oldest pushed item.
 */
using System.Collections.Generic;

namespace ModulesLibrary.utils
{
    public class ExtendedStack<T>
    {
        private List<T> items = new List<T>();

        public int Count => items.Count;

        public void Push(T item)
        {
            items.Add(item);
        }

        /// <summary>
        /// On an empty stack returns default(T) instead of throwing.
        /// </summary>
        public T Pop()
        {
            if (items.Count > 0)
            {
                var lastItem = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                return lastItem;
            }

            return default(T);
        }

        public void RemoveAt(int itemAtPosition)
        {
            items.RemoveAt(itemAtPosition);
        }
    }
}
