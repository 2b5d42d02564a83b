/*
 * Adds asynchronous execution on top of DbUtil using Begin and End methods that concrete
 * subclasses supply as delegates. Each call still runs through ExecuteCore, so the execution
 * manager prepares the command, but the lambda only starts execution and returns a pending
 * DbAsyncResult at once. A small context object carries the mapper, the result and the End
 * delegate; its OnExecution becomes the provider's callback, and when invoked it passes a delegate
 * that calls End (and, for readers, the mapper) to DbAsyncResult.Complete.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom,Version=2,0

using System;
using System.Data.Common;
using System.Data;

namespace DbIdiom
{
    public abstract class DbUtilAsync<TConnection, TCommand, TParameter, TDataReader>
        : DbUtil<TConnection, TCommand, TParameter, TDataReader>
        where TConnection : DbConnection
        where TCommand : DbCommand, new()
        where TParameter : DbParameter
        where TDataReader : DbDataReader
    {

        public DbUtilAsync(TConnection connection)
            : base(connection)
        { }
        
        /// <summary>
        /// Subclasses implement this by calling ExecuteAsyncCore with their provider's
        /// BeginExecuteReader and EndExecuteReader.
        /// </summary>
        public abstract DbAsyncResult<T> ExecuteAsync<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper, Action<T> resultCallback);
        /// <summary>
        /// Passes a null result callback.
        /// </summary>
        public DbAsyncResult<T> ExecuteAsync<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper)
        { return this.ExecuteAsync(argument, mapper, default(Action<T>)); }
    
        public abstract DbAsyncResult<T> ExecuteAsync<T>(CommandBehavior commandBehavior, DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper, Action<T> resultCallback);
        public DbAsyncResult<T> ExecuteAsync<T>(CommandBehavior commandBehavior, DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper)
        { return this.ExecuteAsync(commandBehavior, argument, mapper, default(Action<T>)); }
        
        /// <summary>
        /// Same as the overload below with CommandBehavior.Default.
        /// </summary>
        protected DbAsyncResult<T> ExecuteAsyncCore<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper, Func<AsyncCallback, object, CommandBehavior, IAsyncResult> beginExecuteReader, Func<IAsyncResult, TDataReader> endExecuteReader, Action<T> resultCallback)
        { return this.ExecuteAsyncCore(CommandBehavior.Default, argument, mapper, beginExecuteReader, endExecuteReader, resultCallback); }
        
        protected DbAsyncResult<T> ExecuteAsyncCore<T>(CommandBehavior commandBehavior, DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper, Func<AsyncCallback, object, CommandBehavior, IAsyncResult> beginExecuteReader, Func<IAsyncResult, TDataReader> endExecuteReader, Action<T> resultCallback)
        { return this.ExecuteCore(argument, 
            cmd =>
            {
                // The result callback is set on the result before execution is begun, ahead of any
                // completion.
                var result = new DbAsyncResult<T>() { ResultCallback = resultCallback };
                AsyncDataReader<T> ctx = new AsyncDataReader<T>(mapper, result, endExecuteReader);

                // ctx.OnExecution is handed over as the AsyncCallback and ctx itself as the state
                // object, along with the requested command behavior.
                result.AsyncResult = beginExecuteReader(ctx.OnExecution, ctx, commandBehavior);

                // The result is returned while the command may still be running; its value becomes
                // available only through Complete in the context's OnExecution.
                return result; } ); }

        public abstract DbAsyncResult<int> ExecuteAsync(DbExecuteCommand<TCommand, TParameter> argument);

        /// <summary>
        /// Unlike the reader overloads, this path takes no result callback, so the DbAsyncResult is
        /// created without one.
        /// </summary>
        protected DbAsyncResult<int> ExecuteAsyncCore(DbExecuteCommand<TCommand, TParameter> argument, Func<AsyncCallback, object, IAsyncResult> beginExecuteNonQuery, Func<IAsyncResult, int> endExecuteNonQuery)
        { return this.ExecuteCore(argument,
            cmd =>
            {
                var result = new DbAsyncResult<int>();
                AsyncNonQuery ctx = new AsyncNonQuery(result, endExecuteNonQuery);

                // Same pattern as the reader path: OnExecution is the callback and ctx is the
                // state object.
                result.AsyncResult = beginExecuteNonQuery(ctx.OnExecution, ctx);

                return result; } ); }

        #region [ Helpers ]

        /// <summary>
        /// Completion context for reader executions; it keeps everything OnExecution needs, since
        /// the callback receives only the IAsyncResult.
        /// </summary>
        private sealed class AsyncDataReader<T>
        {
            private Func<TDataReader, T> Mapper_;
            private DbAsyncResult<T> Result_;
            private Func<IAsyncResult, TDataReader> EndExecuteReader_;
            
            public AsyncDataReader(Func<TDataReader, T> mapper, DbAsyncResult<T> result, Func<IAsyncResult, TDataReader> endExecuteReader)
            {
                this.Mapper_ = mapper;
                this.Result_ = result;
                this.EndExecuteReader_ = endExecuteReader;
            }
            
            public void OnExecution(IAsyncResult async_result)
            { 
                // End and the mapping both happen inside the delegate given to Complete, so they
                // run only when Complete invokes it.
                this.Result_.Complete(() => {
                using (var reader = this.EndExecuteReader_(async_result) as TDataReader)
                { 
                    // Matches the synchronous rule: no rows gives default(T) without calling the
                    // mapper, and the reader is disposed once the mapper returns.
                    return reader.HasRows ? this.Mapper_(reader) : default(T); } }); }
        }
        
        private sealed class AsyncNonQuery
        {
            private DbAsyncResult<int> Result_;
            private Func<IAsyncResult, int> EndExecuteNonQuery_;
            
            public AsyncNonQuery(DbAsyncResult<int> result, Func<IAsyncResult, int> endExecuteNonQuery)
            {
                this.Result_ = result;
                this.EndExecuteNonQuery_ = endExecuteNonQuery;
            }
            
            /// <summary>
            /// The delegate given to Complete calls End to obtain the affected-row count.
            /// </summary>
            public void OnExecution(IAsyncResult async_result)
            { this.Result_.Complete(() => this.EndExecuteNonQuery_(async_result)); }
        }
        #endregion
    }
}
#endregion
