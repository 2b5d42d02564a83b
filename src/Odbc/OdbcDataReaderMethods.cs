/*
 * Exposes reader-processing operations for OdbcDataReader by forwarding each call to one shared
 * DataReaderHelper. Every operation comes in two forms: one acts on a reader passed in now, and
 * one returns a Func that takes the reader later. The second form matches the mapper parameter of
 * DbUtil.Execute, where the reader is disposed as soon as the mapper returns.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.Odbc,Version=2,0

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;

namespace DbIdiom.Odbc
{
    public static class OdbcDataReaderMethods
    { 
        #region [ DataReader Helper ]
    
        /// <summary>
        /// A single instance is created when the class is first used and is shared by every call
        /// and every thread.
        /// </summary>
        private static DataReaderHelper<OdbcDataReader> Helper_ = new DataReaderHelper<OdbcDataReader>();
        
        /// <summary>
        /// Acts directly on a reader the caller already holds.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeAll<T>(OdbcDataReader reader, int skip, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(reader, skip, mapper); }
        /// <summary>
        /// The returned Func fits Execute's mapper as Func&lt;OdbcDataReader,
        /// IEnumerable&lt;T&gt;&gt;, so Execute returns IEnumerable&lt;T&gt;.
        /// </summary>
        public static Func<OdbcDataReader, IEnumerable<T>> SkipAndTakeAll<T>(int skip, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(skip, mapper); }
        
        /// <summary>
        /// Takes both a skip count and a count n, forwarded unchanged.
        /// </summary>
        public static IEnumerable<T> SkipAndTake<T>(OdbcDataReader reader, int skip, int n, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTake(reader, skip, n, mapper); }
        public static Func<OdbcDataReader, IEnumerable<T>> SkipAndTake<T>(int skip, int n, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTake(skip, n, mapper); }
        
        /// <summary>
        /// The predicate is applied to mapped values of type T, not to the reader.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeWhile<T>(OdbcDataReader reader, int skip, Func<T, bool> predicate, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(reader, skip, predicate, mapper); }
        public static Func<OdbcDataReader, IEnumerable<T>> SkipAndTakeWhile<T>(int skip, Func<T, bool> predicate, Func<OdbcDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(skip, predicate, mapper); }
        
        public static IEnumerable<T> TakeAll<T>(OdbcDataReader reader, Func<OdbcDataReader, T> mapper)
        { return Helper_.TakeAll(reader, mapper); }
        public static Func<OdbcDataReader, IEnumerable<T>> TakeAll<T>(Func<OdbcDataReader, T> mapper)
        { return Helper_.TakeAll(mapper); }
        
        /// <summary>
        /// Forwards n unchanged; any range checking is left to the helper.
        /// </summary>
        public static IEnumerable<T> Take<T>(OdbcDataReader reader, int n, Func<OdbcDataReader, T> mapper)
        { return Helper_.Take(reader, n, mapper); }
        public static Func<OdbcDataReader, IEnumerable<T>> Take<T>(int n, Func<OdbcDataReader, T> mapper)
        { return Helper_.Take(n, mapper); }
        
        public static IEnumerable<T> TakeWhile<T>(OdbcDataReader reader, Func<T, bool> predicate, Func<OdbcDataReader, T> mapper)
        { return Helper_.TakeWhile(reader, predicate, mapper); }
        public static Func<OdbcDataReader, IEnumerable<T>> TakeWhile<T>(Func<T, bool> predicate, Func<OdbcDataReader, T> mapper)
        { return Helper_.TakeWhile(predicate, mapper); }
        
        /// <summary>
        /// As a mapper for Execute, an empty result never reaches this call, because Execute
        /// returns default(T) when there are no rows.
        /// </summary>
        public static T FirstOrDefault<T>(OdbcDataReader reader, Func<OdbcDataReader, T> mapper)
        { return Helper_.FirstOrDefault(reader, mapper); }
        public static Func<OdbcDataReader, T> FirstOrDefault<T>(Func<OdbcDataReader, T> mapper)
        { return Helper_.FirstOrDefault(mapper); }
        
        public static T First<T>(OdbcDataReader reader, Func<OdbcDataReader, T> mapper)
        { return Helper_.First(reader, mapper); }
        /// <summary>
        /// Returns a Func usable as an Execute mapper that yields a single T rather than a
        /// sequence.
        /// </summary>
        public static Func<OdbcDataReader, T> First<T>(Func<OdbcDataReader, T> mapper)
        { return Helper_.First(mapper); }
        #endregion
    }
}
#endregion
