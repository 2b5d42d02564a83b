/*
 * Maps rows from a forward-only data reader into lists, passing each current row to a mapper that
 * the caller supplies. Skip moves past rows without mapping them. The skip-and-take methods run
 * Skip first and return an empty list if the reader runs out of rows while skipping. Each reading
 * method has a twin that takes no reader and returns a closure, so a read shape can be built once
 * and applied to a reader later. Results are always full lists, so the requested rows are all read
 * before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Common;

namespace DbIdiom
{
	sealed class DataReaderHelper<TDbReader>
		where TDbReader : DbDataReader
	{
		#region Read methods for concrete data reader

		#region SkipAndTakeUntil

		/// <summary>
		/// Returns false as soon as Read fails, so skipping 3 rows of a 2-row reader gives false.
		/// An n of zero or less reads nothing and returns true.
		/// </summary>
		bool Skip(TDbReader reader, int n)
		{
			for (int i = 0; i < n; ++i)
			{
				if (false == reader.Read())
				{
					return false;
				}
			}

			return true;
		}

		public IEnumerable<T> SkipAndTakeAll<T>(TDbReader reader, int skip, Func<TDbReader, T> mapper)
		{
			return Skip(reader, skip) ? TakeAll<T>(reader, mapper) : new List<T>();
		}

		public Func<TDbReader, IEnumerable<T>> SkipAndTakeAll<T>(int skip, Func<TDbReader, T> mapper)
		{
			return (reader) => { return SkipAndTakeAll<T>(reader, skip, mapper); };
		}

		public IEnumerable<T> SkipAndTake<T>(TDbReader reader, int skip, int n, Func<TDbReader, T> mapper)
		{
			return Skip(reader, skip) ? Take<T>(reader, n, mapper) : new List<T>();
		}

		public Func<TDbReader, IEnumerable<T>> SkipAndTake<T>(int skip, int n, Func<TDbReader, T> mapper)
		{
			return (reader) => { return SkipAndTake<T>(reader, skip, n, mapper); };
		}

		public IEnumerable<T> SkipAndTakeWhile<T>(TDbReader reader, int skip, Func<T, bool> predicate, Func<TDbReader, T> mapper)
		{
			return Skip(reader, skip) ? TakeWhile<T>(reader, predicate, mapper) : new List<T>();
		}

		public Func<TDbReader, IEnumerable<T>> SkipAndTakeWhile<T>(int skip, Func<T, bool> predicate, Func<TDbReader, T> mapper)
		{
			return (reader) => { return SkipAndTakeWhile<T>(reader, skip, predicate, mapper); };
		}

		#endregion

		#region TakeUntil

		public IEnumerable<T> TakeAll<T>(TDbReader reader, Func<TDbReader, T> mapper)
		{
			List<T> reads = new List<T>();

			while (reader.Read())
			{
				reads.Add(mapper(reader));
			}

			return reads;
		}

		public Func<TDbReader, IEnumerable<T>> TakeAll<T>(Func<TDbReader, T> mapper)
		{
			return (reader) => { return TakeAll<T>(reader, mapper); };
		}

		public IEnumerable<T> Take<T>(TDbReader reader, int n, Func<TDbReader, T> mapper)
		{
			List<T> reads = new List<T>();

			if (n > 0)
			{
				// The count is checked before Read, so with n = 2 on a 5-row reader exactly two
				// rows are read and the third is never consumed.
				for (int i = 0; i < n && reader.Read(); ++i)
				{
					reads.Add(mapper(reader));
				}
			}

			return reads;
		}

		public Func<TDbReader, IEnumerable<T>> Take<T>(int n, Func<TDbReader, T> mapper)
		{
			return (reader) => { return Take<T>(reader, n, mapper); };
		}

		public IEnumerable<T> TakeWhile<T>(TDbReader reader, Func<T, bool> predicate, Func<TDbReader, T> mapper)
		{
			List<T> reads = new List<T>();

			while (reader.Read())
			{
				T read = mapper(reader);

				// The first row that fails the predicate has already been read and mapped but is
				// dropped, so a later read on the same reader starts after it.
				if (false == predicate(read))
				{
					break;
				}

				reads.Add(read);
			}

			return reads;
		}

		public Func<TDbReader, IEnumerable<T>> TakeWhile<T>(Func<T, bool> predicate, Func<TDbReader, T> mapper)
		{
			return (reader) => { return TakeWhile<T>(reader, predicate, mapper); };
		}

		#endregion

		#region FirstOrDefault | First

		public T FirstOrDefault<T>(TDbReader reader, Func<TDbReader, T> mapper)
		{
			// Reads at most one row. On an empty reader this returns default(T).
			return Take<T>(reader, 1, mapper).FirstOrDefault();
		}

		public Func<TDbReader, T> FirstOrDefault<T>(Func<TDbReader, T> mapper)
		{
			return (reader) => { return FirstOrDefault<T>(reader, mapper); };
		}

		public T First<T>(TDbReader reader, Func<TDbReader, T> mapper)
		{
			// Enumerable.First throws InvalidOperationException when the reader had no row.
			return Take<T>(reader, 1, mapper).First();
		}

		public Func<TDbReader, T> First<T>(Func<TDbReader, T> mapper)
		{
			return (reader) => { return First<T>(reader, mapper); };
		}

		#endregion

		#endregion
	}
}
