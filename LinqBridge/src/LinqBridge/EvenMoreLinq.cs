using System.Linq;

namespace LinqBridge
{
    public static class EvenMoreLinq
    {
        /// <summary>
        /// Excepts every element from the tail.
        /// </summary>
        /// <param name="tail">The enumeration to except from.</param>
        /// <param name="element">The element to except.</param>
        /// <typeparam name="T">The element type of the enumeration.</typeparam>
        /// <returns>A new enumeration based on the <paramref name="tail" />, without the <paramref name="element" />.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="tail" /> is null.</exception>
        public static System.Collections.Generic.IEnumerable<T> Except<T> (this System.Collections.Generic.IEnumerable<T> tail, T element)
        {
            // The null check runs at call time, but the filtering is deferred, so the elements are
            // only read and compared when the result is enumerated.
            if (tail == null)
            {
                throw new System.ArgumentNullException("tail");
            }
            // Uses static object.Equals, so null elements match a null element, and each element's
            // own Equals override decides equality.
            return System.Linq.Enumerable.Where<T>(tail, (T el) => ! Equals(el, element));
        }

        /// <summary>
        /// Excepts every element from the tail.
        /// </summary>
        /// <param name="tail">The enumeration to except from.</param>
        /// <param name="func">The function to identify elements to remove.</param>
        /// <typeparam name="T">The element type of the enumeration.</typeparam>
        /// <returns>A new enumeration based on the <paramref name="tail" />, without the elements identified by <paramref name="func" />.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="tail" /> is null.</exception>
        public static System.Collections.Generic.IEnumerable<T> Except<T> (this System.Collections.Generic.IEnumerable<T> tail,
            System.Func<T, bool> func)
        {
            // A null func is not checked here; it only fails when the result is enumerated.
            if (tail == null)
            {
                throw new System.ArgumentNullException("tail");
            }
            return System.Linq.Enumerable.Where<T>(tail, (T el) => ! func(el));
        }

        /// <summary>
        /// Excepts the element from the tail at the specified index.
        /// </summary>
        /// <param name="tail">The enumeration to except from.</param>
        /// <param name="index">The index of the element to remove.</param>
        /// <typeparam name="T">The element type of the enumeration.</typeparam>
        /// <returns>
        /// A new enumeration based on the <paramref name="tail" />, without the element at <paramref name="index" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="tail" /> is null.</exception>
        public static System.Collections.Generic.IEnumerable<T> ExceptIndex<T> (this System.Collections.Generic.IEnumerable<T> tail,
            int index)
        {
            // Because this method is an iterator, this check runs only on the first MoveNext, not
            // when ExceptIndex is called.
            if (tail == null)
            {
                throw new System.ArgumentNullException("tail");
            }
            int i = 0;
            foreach (T item in tail)
            {
                int num;
                // Compares the index as it was before incrementing, so the first item is index 0.
                // A negative or out-of-range index removes nothing and passes every item through.
                i = (num = i) + 1;
                if (num != index)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Finds Index of element, using EqualityComparer's Default comparer
        /// </summary>
        /// <param name="enumerable">The enumerable to search within.</param>
        /// <param name="element">The element to find.</param>
        /// <typeparam name="T">Type of the enumerable and element.</typeparam>
        /// <returns>Index of the element, or -1 if not found.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="enumerable" /> is null.</exception>
        public static int IndexOf<T> (this System.Collections.Generic.IEnumerable<T> enumerable, T element)
        {
            if (enumerable == null)
            {
                throw new System.ArgumentNullException("enumerable");
            }
            // Counts from zero over the enumeration order, so on unordered sources the index is
            // only as stable as that order.
            int index = 0;
            foreach (T elem in enumerable)
            {
                // Unlike the element form of Except, this uses EqualityComparer<T>.Default, so
                // IEquatable<T> is used when T implements it.
                if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(elem, element))
                {
                    // Stops at the first match, so the source is read only up to that point; an
                    // empty source gives -1.
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Finds Index of element, using specified function
        /// </summary>
        /// <param name="enumerable">The enumerable to search within.</param>
        /// <param name="func">The function to compare elements to.</param>
        /// <typeparam name="T">Type of the enumerable and element.</typeparam>
        /// <returns>Index of the first element that satisfies the func, or -1 if not found.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="enumerable" /> is null.</exception>
        public static int IndexOf<T> (this System.Collections.Generic.IEnumerable<T> enumerable,
            System.Func<T, bool> func)
        {
            // A null func is not checked and only fails once there is an element to test.
            if (enumerable == null)
            {
                throw new System.ArgumentNullException("enumerable");
            }
            int index = 0;
            foreach (T elem in enumerable)
            {
                if (func(elem))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
