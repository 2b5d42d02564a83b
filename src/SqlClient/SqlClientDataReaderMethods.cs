/*
 * Wraps one shared DataReaderHelper for SqlDataReader, offering each reader operation in two
 * forms. The immediate form processes a reader the caller passes now; the curried form returns a
 * Func that accepts the reader later. That Func matches the mapper parameter of DbUtil.Execute,
 * which returns default(T) for an empty result and disposes the reader once the mapper returns.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.SqlClient,Version=2,0

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace DbIdiom.SqlClient
{
    public static class SqlClientDataReaderMethods
    { 
        #region [ DataReader Helper ]
    
        /// <summary>
        /// Shared by every call; built once when the class is first used.
        /// </summary>
        private static DataReaderHelper<SqlDataReader> Helper_ = new DataReaderHelper<SqlDataReader>();
        
        /// <summary>
        /// Immediate form: the caller keeps ownership of the reader.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeAll<T>(SqlDataReader reader, int skip, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(reader, skip, mapper); }
        /// <summary>
        /// Returns Func&lt;SqlDataReader, IEnumerable&lt;T&gt;&gt;, so passing it to Execute makes
        /// Execute return IEnumerable&lt;T&gt;.
        /// </summary>
        public static Func<SqlDataReader, IEnumerable<T>> SkipAndTakeAll<T>(int skip, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTakeAll(skip, mapper); }
        
        /// <summary>
        /// skip and n are forwarded unchanged; this class checks neither.
        /// </summary>
        public static IEnumerable<T> SkipAndTake<T>(SqlDataReader reader, int skip, int n, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTake(reader, skip, n, mapper); }
        public static Func<SqlDataReader, IEnumerable<T>> SkipAndTake<T>(int skip, int n, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTake(skip, n, mapper); }
        
        /// <summary>
        /// The predicate is tested against mapped T values.
        /// </summary>
        public static IEnumerable<T> SkipAndTakeWhile<T>(SqlDataReader reader, int skip, Func<T, bool> predicate, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(reader, skip, predicate, mapper); }
        public static Func<SqlDataReader, IEnumerable<T>> SkipAndTakeWhile<T>(int skip, Func<T, bool> predicate, Func<SqlDataReader, T> mapper)
        { return Helper_.SkipAndTakeWhile(skip, predicate, mapper); }
        
        public static IEnumerable<T> TakeAll<T>(SqlDataReader reader, Func<SqlDataReader, T> mapper)
        { return Helper_.TakeAll(reader, mapper); }
        public static Func<SqlDataReader, IEnumerable<T>> TakeAll<T>(Func<SqlDataReader, T> mapper)
        { return Helper_.TakeAll(mapper); }
        
        /// <summary>
        /// n is forwarded as given.
        /// </summary>
        public static IEnumerable<T> Take<T>(SqlDataReader reader, int n, Func<SqlDataReader, T> mapper)
        { return Helper_.Take(reader, n, mapper); }
        public static Func<SqlDataReader, IEnumerable<T>> Take<T>(int n, Func<SqlDataReader, T> mapper)
        { return Helper_.Take(n, mapper); }
        
        public static IEnumerable<T> TakeWhile<T>(SqlDataReader reader, Func<T, bool> predicate, Func<SqlDataReader, T> mapper)
        { return Helper_.TakeWhile(reader, predicate, mapper); }
        public static Func<SqlDataReader, IEnumerable<T>> TakeWhile<T>(Func<T, bool> predicate, Func<SqlDataReader, T> mapper)
        { return Helper_.TakeWhile(predicate, mapper); }
        
        /// <summary>
        /// Through Execute, an empty result returns default(T) before this is ever called.
        /// </summary>
        public static T FirstOrDefault<T>(SqlDataReader reader, Func<SqlDataReader, T> mapper)
        { return Helper_.FirstOrDefault(reader, mapper); }
        public static Func<SqlDataReader, T> FirstOrDefault<T>(Func<SqlDataReader, T> mapper)
        { return Helper_.FirstOrDefault(mapper); }
        
        public static T First<T>(SqlDataReader reader, Func<SqlDataReader, T> mapper)
        { return Helper_.First(reader, mapper); }
        /// <summary>
        /// The returned Func produces a single mapped value and can be used as an Execute mapper.
        /// </summary>
        public static Func<SqlDataReader, T> First<T>(Func<SqlDataReader, T> mapper)
        { return Helper_.First(mapper); }
        #endregion
    }
}
#endregion
