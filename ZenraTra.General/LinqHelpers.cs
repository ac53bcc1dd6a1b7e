using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenraTra.General
{
    public static class LinqHelpers
    {
        /// <summary>
        /// For a non-nullable value type T the comparison with null is always false, so this never
        /// throws for such arguments.
        /// </summary>
        public static void ThrowIfNull<T>(this T arg, string sParamName)
        {
            if (arg == null)
                throw new ArgumentNullException(sParamName);
        }
        /// <summary>
        /// Annoyingly, None of Count, CopyTo(Array) nor ToArray() work on IEnumerable without further ado. Here's
        /// some code to at leat deal with ToArray in a tricksy way.
        /// </summary>
        public static T[] Convert<T>(this Array ar)
        {
            // OfType<T> silently drops elements that are not of type T, and also drops null
            // elements, so a shorter result means something was lost. Example: object[] { "a", 1 }
            // converted to string[] yields one element and throws.
            T[] atRet = ar.OfType<T>().ToArray();
            if (atRet.Length == ar.Length)
                return atRet;
            throw new ApplicationException("Array conversion failed (some element unconvertible)");
        }
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            ThrowIfNull(source, "source");
            ThrowIfNull(action, "action");
            foreach (T t in source)
                action(t);
        }
        public static void ForEachNonNull<T>(this IEnumerable<T> source, Action<T> action)
        {
            ThrowIfNull(source, "source");
            ThrowIfNull(action, "action");
            foreach (T t in source)
                if (t != null)
                    action(t);
        }
        /// <summary>
        /// This one adds a typed parameter so it's more useful with iterables. A typical call would be:
        ///      nodes.ForEach&lt;System.Xml.XmlNode&gt;(node => { do something with node });
        /// </summary>
        public static void ForEach<T>(this IEnumerable enumable, Action<T> action)
        {
            foreach (object obj in enumable)
            {
                // An element that is not a T throws InvalidCastException partway through, after
                // the action has already run on the earlier elements.
                T t = (T)obj;
                action(t);
            }
        }
        /// <summary>
        /// GetEnumerator is poorly named - we actually need IEnumerator.Reset() and IEnumerator.MoveNext() 
        /// to really get started. An alternative which is better named:
        /// </summary>
        public static void ForEach<T>(this IEnumerator enumable, Action<T> action)
        {
            // Reset first so that a partly consumed enumerator starts again from the beginning.
            // Enumerators produced by C# iterator methods throw NotSupportedException on Reset.
            enumable.Reset();
            while (enumable.MoveNext())
            {
                T t = (T)enumable.Current;
                action(t);
            }
        }

        public static T GetLast<T>(this List<T> lst)
        {
            // An empty list gives default(T), which cannot be told apart from a stored default
            // value such as null or 0.
            if (lst.Count < 1)
                return default(T);
            return lst[lst.Count - 1];
        }
        public static void RemoveLast<T>(this List<T> lst)
        {
            // Removing from an empty list does nothing rather than throwing.
            if (lst.Count < 1)
                return;
            lst.RemoveAt(lst.Count - 1);
        }
        /// <summary>
        /// Another style of counting:
        /// https://connect.microsoft.com/VisualStudio/feedback/details/203295/add-linq-count-lambda-summing-expression
        /// Here's a simpler version..
        /// </summary>
        public static int Tally<T>(this IEnumerable<T> iet, Predicate<T> test)
        {
            int cMatch = 0;
            foreach (T t in iet)
                if (test(t))
                    cMatch++;
            return cMatch;
        }
        /// <summary>
        /// Something annoyingly absent from generic dictionaries in general (and in .NET 4.0) is any 
        /// foreach-like way of looping through all the KeyValuePairs. Here they are...
        /// </summary>
        public static void ForEachKey<K, V>(this Dictionary<K, V> dict, Action<K> action)
        {
            // Adding or removing entries inside the action makes the next loop step throw
            // InvalidOperationException. The same applies to the other dictionary loops.
            foreach (K key in dict.Keys)
                action(key);
        }
        public static void ForEachValue<K, V>(this Dictionary<K, V> dict, Action<V> action)
        {
            foreach (V val in dict.Values)
                action(val);
        }
        public static void ForEachPair<K, V>(this Dictionary<K, V> dict, Action<K, V> action)
        {
            foreach (KeyValuePair<K, V> kvp in dict)
                action(kvp.Key, kvp.Value);
        }
        public static IEnumerable<KeyValuePair<K, V>> FindAll<K, V>(this Dictionary<K, V> dict,
                                                                    Predicate<KeyValuePair<K, V>> pred)
        {
            // Lazy: the predicate only runs as results are pulled, and each enumeration scans the
            // dictionary again.
            foreach (KeyValuePair<K, V> kvp in dict)
            {
                if (pred(kvp))
                    yield return kvp;
            }
        }
    }
}
