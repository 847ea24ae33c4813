using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElleLix.DataStore.Consumer.V3;

namespace System.Collections.Generic
{
	/// <summary>
	/// Provides a set of utility extensions over the <see cref="System.Collections"/>.
	/// </summary>
	internal static class CollectionExtensions
	{
		/// <summary>
		/// removes the specified entry from the source collection
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">An <see cref="IEnumerable{T}"/> to remove specified entry from.</param>
		/// <param name="element">The element to exclude from the source.</param>
		/// <returns>
		/// An <see cref="IEnumerable{T}"/> that excludes every occurrence of element from the input sequence otherwise
		/// returns an empty enumerable if source is empty.
		/// </returns>
		public static IEnumerable<TSource> Exclude<TSource>(
			this IEnumerable<TSource> source, TSource element)
			where TSource : class
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// With the class constraint, != compares references and does not call Equals. An
			// element that is equal but is a different instance is kept. The filter is deferred,
			// so source is read each time the result is enumerated.
			return source.Where(i => i != element);
		}

		/// <summary>
		/// Determines whether this instance contains no elements.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">An <see cref="IEnumerable{T}"/> whose elements to check for emptiness.</param>
		/// <returns>
		/// 	<b>true</b> if the source sequence is empty otherwise, <b>false</b>.
		/// </returns>
		public static bool IsEmpty<TSource>(
			this IEnumerable<TSource> source)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// A collection's Count answers without enumerating. Other sequences are checked with
			// Any, which reads at most one element.
			var collectionSource = source as ICollection<TSource>;
			if (collectionSource != null)
			{
				return collectionSource.Count == 0;
			}

			return !source.Any();
		}

		/// <summary>
		/// check all the object equals to the first one
		/// </summary>
		/// <typeparam name="TSource">The type of the element of <paramref name="source"/>.</typeparam>
		/// <param name="source">An <see cref="IEnumerable{T}"/> to check equality for.</param>
		/// <returns><c>True</c> if all equal; <c>False</c> otherwise.</returns>
		public static bool AllEqual<TSource>(
			 this IEnumerable<TSource> source)
		{
			return source.AllEqual(EqualityComparer<TSource>.Default);
		}

		/// <summary>
		/// check all the object equals to the first one
		/// </summary>
		/// <typeparam name="TSource">The type of the element of <paramref name="source"/>.</typeparam>
		/// <param name="source">An <see cref="IEnumerable{T}"/> to check equality for.</param>
		/// <param name="comparer">An <see cref="IEqualityComparer{T}"/> to compare each element to check if are equal.</param>
		/// <returns><c>True</c> if all equal; <c>False</c> otherwise.</returns>
		public static bool AllEqual<TSource>(
			this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");
			ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

			using (var sourceEnumerator = source.GetEnumerator())
			{
				// An empty sequence counts as all equal. A single element is also all equal,
				// because the loop below never runs.
				if (!sourceEnumerator.MoveNext())
				{
					return true;
				}

				// Every later element is compared only against the first one, so the result
				// depends on the comparer being transitive.
				var firstElement = sourceEnumerator.Current;
				while (sourceEnumerator.MoveNext())
				{
					if (!comparer.Equals(sourceEnumerator.Current, firstElement))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Wrap a copy of the specified enumeration as a <see cref="ReadOnlyCollection{T}"/>.
		/// </summary>
		/// <typeparam name="TSource">The type of elements contained within the source enumerable.</typeparam>
		/// <param name="source">The source enumeration to wrap as a <see cref="ReadOnlyCollection{T}"/>.</param>
		/// <returns>An in-memory snapshot of the source enumeration exposed as a <see cref="ReadOnlyCollection{T}"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
		public static ReadOnlyCollection<TSource> ToReadOnlyCollection<TSource>(this IEnumerable<TSource> source)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// ToList copies the elements immediately, so later changes to source do not show
			// through the returned collection.
			return new ReadOnlyCollection<TSource>(source.ToList());
		}

		/// <summary>
		/// Combines each element of the first sequence with the element at the same position
		/// in the other sequence.
		/// </summary>
		/// <typeparam name="TFirst">The type of entries contained in first enumerable</typeparam>
		/// <typeparam name="TSecond">The type of entreis contained in second enumerable</typeparam>
		/// <param name="first">The first sequence to join.</param>
		/// <param name="second">The second sequence to join.</param>
		/// <returns>
		/// An <see cref="IEnumerable{T}"/> that contains the joined elements of the two input enumerables.
		/// </returns>
		public static IEnumerable<Tuple<TFirst, TSecond>> Zip<TFirst, TSecond>(
			this IEnumerable<TFirst> first, IEnumerable<TSecond> second)
		{
			ThrowHelper.ThrowIfArgumentNull(first, "first");
			ThrowHelper.ThrowIfArgumentNull(second, "second");

			// This calls the framework's Enumerable.Zip with Tuple.Create as the result selector.
			// Pairing stops when the shorter sequence ends, so for 3 and 5 elements, 3 tuples are
			// produced.
			return first.Zip(second, Tuple.Create);
		}

		/// <summary>
		/// Returns the minimal element of the given sequence, using the default comparer.
		/// </summary>
		/// <typeparam name="TSource">The type of elements of <paramref name="source"/>.</typeparam>
		/// <typeparam name="TValue">The type of the value that will be used to compare elements.</typeparam>
		/// <param name="source">A sequence of values to determine the minimum value of.</param>
		/// <param name="selector">A what to use to get the comparable value from an element.</param>
		/// <returns>The element with the minimal value.</returns>
		public static TSource MinBy<TSource, TValue>(
			this IEnumerable<TSource> source, Func<TSource, TValue> selector)
		{
			return source.MinBy(selector, Comparer<TValue>.Default);
		}

		/// <summary>
		/// Returns the minimal element of the given sequence, based on
		/// the given projection.
		/// </summary>
		/// <remarks>
		/// If more than one element has the minimal projected value, the first
		/// one encountered will be returned. This overload uses the specified comparer
		/// for the projected type. This operator uses immediate execution, but
		/// only buffers a single result (the current minimal element).
		/// </remarks>
		/// <typeparam name="TSource">Type of the source sequence</typeparam>
		/// <typeparam name="TValue">Type of the projected element</typeparam>
		/// <param name="source">Source sequence</param>
		/// <param name="selector">Selector to use to pick the results to compare</param>
		/// <param name="comparer">The comparer used to compare the values.</param>
		/// <returns>The minimal element, according to the projection.</returns>
		public static TSource MinBy<TSource, TValue>(
			this IEnumerable<TSource> source, Func<TSource, TValue> selector, IComparer<TValue> comparer)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");
			ThrowHelper.ThrowIfArgumentNull(selector, "valueSelector");
			ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

			using (var sourceIterator = source.GetEnumerator())
			{
				// An empty sequence returns default(TSource), which is null for reference types.
				// The caller cannot tell this apart from a null element that happened to be the
				// minimum.
				if (!sourceIterator.MoveNext())
				{
					return default(TSource);
				}

				var min = sourceIterator.Current;
				// The selector runs exactly once per element, and the current minimum's key is
				// cached rather than recomputed.
				var minKey = selector(min);
				while (sourceIterator.MoveNext())
				{
					var candidate = selector(sourceIterator.Current);
					// A strict less-than keeps the earliest element on ties. For keys 3, 1, 1 the
					// second element is returned.
					if (comparer.Compare(candidate, minKey) < 0)
					{
						minKey = candidate;
						min = sourceIterator.Current;
					}
				}
				return min;
			}
		}

		/// <summary>
		/// Returns the large element of the given sequence, based on
		/// the given projection.
		/// </summary>
		/// <remarks>
		/// If more than one element has the maximum projected value, the first
		/// one encountered will be returned. This overload uses the default comparer
		/// for the projected type. This operator uses immediate execution, but
		/// only buffers a single result (the current maximum element).
		/// </remarks>
		/// <typeparam name="TSource">Type of the source sequence</typeparam>
		/// <typeparam name="TValue">Type of the projected element</typeparam>
		/// <param name="source">Source sequence</param>
		/// <param name="selector">Selector to use to pick the results to compare</param>
		/// <returns>The maximum element, according to the projection.</returns>
		public static TSource MaxBy<TSource, TValue>(
			this IEnumerable<TSource> source, Func<TSource, TValue> selector)
		{
			return source.MaxBy(selector, Comparer<TValue>.Default);
		}

		/// <summary>
		/// Returns the maximum element of the given sequence, based on
		/// the given projection.
		/// </summary>
		/// <remarks>
		/// If more than one element has the maximum projected value, the first
		/// one encountered will be returned. This overload uses the specified comparer
		/// for the projected type. This operator uses immediate execution, but
		/// only buffers a single result (the current maximum element).
		/// </remarks>
		/// <typeparam name="TSource">Type of the source sequence</typeparam>
		/// <typeparam name="TValue">Type of the projected element</typeparam>
		/// <param name="source">Source sequence</param>
		/// <param name="selector">Selector to use to pick the results to compare</param>
		/// <param name="comparer">The comparer used to compare the values.</param>
		/// <returns>The maximum element, according to the projection.</returns>
		public static TSource MaxBy<TSource, TValue>(
			this IEnumerable<TSource> source, Func<TSource, TValue> selector, IComparer<TValue> comparer)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");
			ThrowHelper.ThrowIfArgumentNull(selector, "valueSelector");
			ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

			using (var sourceIterator = source.GetEnumerator())
			{
				// An empty sequence returns default(TSource), the same as MinBy.
				if (!sourceIterator.MoveNext())
				{
					return default(TSource);
				}

				var max = sourceIterator.Current;
				var maxKey = selector(max);
				while (sourceIterator.MoveNext())
				{
					var candidate = selector(sourceIterator.Current);
					// A strict greater-than keeps the earliest element on ties. For keys 5, 7, 7
					// the second element is returned.
					if (comparer.Compare(candidate, maxKey) > 0)
					{
						maxKey = candidate;
						max = sourceIterator.Current;
					}
				}
				return max;
			}
		}

		/// <summary>
		/// Appends a value to the end of the sequence.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">A sequence of values.</param>
		/// <param name="value">The value to append to source.</param>
		/// <returns>A new sequence that appends the specified value to the existing sequence.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
		public static IEnumerable<TSource> Append<TSource>(this IEnumerable<TSource> source, TSource value)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// The argument check lives here and the iteration lives in AppendImpl so that a null
			// source throws when Append is called. If this method held the yield itself, the check
			// would not run until the first MoveNext.
			return AppendImpl(source, value);
		}

		/// <summary>
		/// Appends a sequence to the end of the source sequence.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="sourceCollection"/>.</typeparam>
		/// <param name="sourceCollection">A sequence of values.</param>
		/// <param name="tailCollection">A sequence of values to append to source.</param>
		/// <returns>A new sequence that appends the tail enumeration to the existing sequence.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceCollection"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="tailCollection"/> is null.</exception>
		public static IEnumerable<TSource> AppendAll<TSource>(
			this IEnumerable<TSource> sourceCollection, IEnumerable<TSource> tailCollection)
		{
			ThrowHelper.ThrowIfArgumentNull(sourceCollection, "sourceCollection");
			ThrowHelper.ThrowIfArgumentNull(tailCollection, "tailCollection");

			// The source is read in full before the tail, and both are read lazily on each
			// enumeration of the result.
			foreach (var value in sourceCollection)
			{
				yield return value;
			}

			foreach (var value in tailCollection)
			{
				yield return value;
			}
		}

		/// <summary>
		/// Prepends a value to the start of the sequence.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">A sequence of values.</param> 
		/// <param name="value">The value to prepend to source.</param>
		/// <returns>A new sequence that prepends the specified value to the existing sequence.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
		public static IEnumerable<TSource> Prepend<TSource>(this IEnumerable<TSource> source, TSource value)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// Split from PrependImpl for the same reason as Append: the null check runs on the
			// call, not when the result is first enumerated.
			return PrependImpl(source, value);
		}

		/// <summary>
		/// Prepends a sequence to the start of the source sequence.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="sourceCollection"/>.</typeparam>
		/// <param name="sourceCollection">A sequence of values.</param>
		/// <param name="headCollection">The sequence to prepend to source.</param>
		/// <returns>A new sequence that prepends the head Enumeration to the existing sequence.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceCollection"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="headCollection"/> is null.</exception>
		public static IEnumerable<TSource> PrependAll<TSource>(
			this IEnumerable<TSource> sourceCollection, IEnumerable<TSource> headCollection)
		{
			ThrowHelper.ThrowIfArgumentNull(sourceCollection, "sourceCollection");
			ThrowHelper.ThrowIfArgumentNull(headCollection, "headCollection");

			// The head is yielded before the source, so the result starts with the head's
			// elements.
			foreach (var value in headCollection)
			{
				yield return value;
			}

			foreach (var value in sourceCollection)
			{
				yield return value;
			}
		}

		/// <summary>
		/// Add range of element to a sepcified collection.
		/// </summary>
		/// <typeparam name="T">Type of the elements of <see cref="ICollection{T}"/>.</typeparam>
		/// <param name="target">An implementation of <see cref="ICollection{T}"/> that accept adding element.</param>
		/// <param name="source">The entries which is to add to the <paramref name="target"/>.</param>
		public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			ThrowHelper.ThrowIfArgumentNull(target, "target");
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// Elements are added one at a time. If Add throws partway, the elements added so far
			// stay in target.
			foreach (T element in source)
			{
				target.Add(element);
			}
		}

		/// <summary>
		/// Remove Range.
		/// </summary>
		/// <typeparam name="T">Type of the elements of <see cref="ICollection{T}"/>.</typeparam>
		/// <param name="target">An implementation of <see cref="ICollection{T}"/> that accept removing element.</param>
		/// <param name="source">The entries which is to remove from the <paramref name="target"/>.</param>
		public static void RemoveRange<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			ThrowHelper.ThrowIfArgumentNull(target, "target");
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// Each entry removes at most one matching occurrence from target, as
			// ICollection.Remove does. Entries that are not found are ignored.
			foreach (T element in source)
			{
				target.Remove(element);
			}
		}

		/// <summary>
		/// Move the item in specified collection from old index to new index
		/// </summary>
		/// <typeparam name="T">Type of item in the collection</typeparam>
		/// <param name="source">collection</param>
		/// <param name="oldIndex">Old index</param>
		/// <param name="newIndex">New index</param>
		public static void Move<T>(this IList<T> source, int oldIndex, int newIndex)
		{
			ThrowHelper.ThrowIfArgumentNull(source, "source");

			// An ObservableCollection is moved through its own Move so that listeners get a single
			// Move notification. Removing and inserting would raise a Remove and then an Add.
			var observableCollection = source as ObservableCollection<T>;
			if (observableCollection != null)
			{
				observableCollection.Move(oldIndex, newIndex);
				return;
			}

			// newIndex is applied after the element has been removed, so it counts positions in
			// the shortened list. For example, moving from 0 to 2 in [a, b, c, d] removes a to get
			// [b, c, d], then inserts it at 2 to give [b, c, a, d].
			T element = source[oldIndex];
			source.RemoveAt(oldIndex);
			source.Insert(newIndex, element);
		}

		/// <summary>
		/// Perform the actual Append.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">A sequence of values.</param>
		/// <param name="value">The value to append to source.</param>
		/// <returns>A new sequence that appends the specified value to the existing sequence.</returns>
		private static IEnumerable<TSource> AppendImpl<TSource>(IEnumerable<TSource> source, TSource value)
		{
			foreach (var element in source)
			{
				yield return element;
			}

			// The value is produced after source is exhausted, so it appears even when source is
			// empty.
			yield return value;
		}

		/// <summary>
		/// Perform the actual prepend
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
		/// <param name="source">A sequence of values.</param> 
		/// <param name="value">The value to prepend to source.</param>
		/// <returns>A new sequence that prepends the specified value to the existing sequence.</returns>
		private static IEnumerable<TSource> PrependImpl<TSource>(IEnumerable<TSource> source, TSource value)
		{
			// The value is produced before source is touched, so it appears even when source is
			// empty.
			yield return value;

			foreach (var element in source)
			{
				yield return element;
			}
		}
	}
}
