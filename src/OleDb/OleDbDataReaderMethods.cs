/*
 * Gives OleDbDataReader the same reader operations as the ODBC and SqlClient classes by forwarding
 * every call to one shared DataReaderHelper. Each operation has an immediate form taking the
 * reader and a curried form returning a Func that takes it later. The curried form fits the mapper
 * parameter of DbUtil.Execute, which disposes the reader once the mapper returns.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.OleDb,Version=2,0

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

namespace DbIdiom.OleDb
{
    public static class OleDbDataReaderMethods
    { 
        #region [ DataReader Helper ]
    
        /// <summary>
        /// Created once when the class is first used and shared by all callers.
        /// </summary>
        private static DataReaderHelper<OleDbDataReader> Helper_ = new DataReaderHelper<OleDbDataReader>();
        
        /// <summary>
        /// Immediate form: the reader is supplied by the caller, who also owns its disposal.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeAll<T>(OleDbDataReader reader, int skip, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(reader, skip, mapper); }
        /// <summary>
        /// Returns Func&lt;OleDbDataReader, IEnumerable&lt;T&gt;&gt;, so it can be passed wherever
        /// a mapper producing a sequence is expected.
        /// </summary>
        public static Func<OleDbDataReader, IEnumerable<T>> SkipAndTakeAll<T>(int skip, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(skip, mapper); }
        
        /// <summary>
        /// Both skip and n are passed through without checks in this class.
        /// </summary>
        public static IEnumerable<T> SkipAndTake<T>(OleDbDataReader reader, int skip, int n, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTake(reader, skip, n, mapper); }
        public static Func<OleDbDataReader, IEnumerable<T>> SkipAndTake<T>(int skip, int n, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTake(skip, n, mapper); }
        
        /// <summary>
        /// The predicate sees each mapped T, not the reader.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeWhile<T>(OleDbDataReader reader, int skip, Func<T, bool> predicate, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(reader, skip, predicate, mapper); }
        public static Func<OleDbDataReader, IEnumerable<T>> SkipAndTakeWhile<T>(int skip, Func<T, bool> predicate, Func<OleDbDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(skip, predicate, mapper); }
        
        public static IEnumerable<T> TakeAll<T>(OleDbDataReader reader, Func<OleDbDataReader, T> mapper)
        { return Helper_.TakeAll(reader, mapper); }
        public static Func<OleDbDataReader, IEnumerable<T>> TakeAll<T>(Func<OleDbDataReader, T> mapper)
        { return Helper_.TakeAll(mapper); }
        
        /// <summary>
        /// Immediate form of Take; n is forwarded as given.
        /// </summary>
        public static IEnumerable<T> Take<T>(OleDbDataReader reader, int n, Func<OleDbDataReader, T> mapper)
        { return Helper_.Take(reader, n, mapper); }
        public static Func<OleDbDataReader, IEnumerable<T>> Take<T>(int n, Func<OleDbDataReader, T> mapper)
        { return Helper_.Take(n, mapper); }
        
        public static IEnumerable<T> TakeWhile<T>(OleDbDataReader reader, Func<T, bool> predicate, Func<OleDbDataReader, T> mapper)
        { return Helper_.TakeWhile(reader, predicate, mapper); }
        public static Func<OleDbDataReader, IEnumerable<T>> TakeWhile<T>(Func<T, bool> predicate, Func<OleDbDataReader, T> mapper)
        { return Helper_.TakeWhile(predicate, mapper); }
        
        /// <summary>
        /// When used as an Execute mapper, the no-row case is already answered with default(T)
        /// before this runs.
        /// </summary>
        public static T FirstOrDefault<T>(OleDbDataReader reader, Func<OleDbDataReader, T> mapper)
        { return Helper_.FirstOrDefault(reader, mapper); }
        public static Func<OleDbDataReader, T> FirstOrDefault<T>(Func<OleDbDataReader, T> mapper)
        { return Helper_.FirstOrDefault(mapper); }
        
        public static T First<T>(OleDbDataReader reader, Func<OleDbDataReader, T> mapper)
        { return Helper_.First(reader, mapper); }
        /// <summary>
        /// Curried First; the Func returns one mapped value rather than a sequence.
        /// </summary>
        public static Func<OleDbDataReader, T> First<T>(Func<OleDbDataReader, T> mapper)
        { return Helper_.First(mapper); }
        #endregion
    }
}
#endregion
