/*
 * Offers synchronous execution over one provider connection by routing every call through a single
 * DbExecutionManager built from that connection. Transaction and connection scopes register their
 * state with the manager and receive the manager's matching unlink method to hand back later. The
 * three public Execute forms differ only in how the command is run: a data reader passed to a
 * mapper, a scalar value, or a non-query row count. Subclasses fix the provider types, as
 * OdbcDbUtil does for ODBC.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom,Version=2,0

using System;
using System.Data.Common;
using System.Data;

namespace DbIdiom
{
    public abstract class DbUtil<TConnection, TCommand, TParameter, TDataReader>
        where TConnection : DbConnection
        where TCommand : DbCommand, new()
        where TParameter : DbParameter
        where TDataReader : DbDataReader
    {
    
        /// <summary>
        /// The only state the class keeps; every scope and every execution goes through this one
        /// manager and its connection.
        /// </summary>
        private DbExecutionManager<TConnection, TCommand, TParameter> ExecutionManager_;

        public DbUtil(TConnection connection)
        {
            this.ExecutionManager_ = new DbExecutionManager<TConnection, TCommand, TParameter>(connection);
        }
        
        #region [ Methods for creating DbTransactionScope ]
        
        /// <summary>
        /// The transaction is begun at once on the manager's connection, before the scope object is
        /// created.
        /// </summary>
        public DbTransactionScope CreateDbTransactionScope(IsolationLevel isolationLevel)
        { return this.CreateDbTransactionScopeCore(this.ExecutionManager_.Connection.BeginTransaction(isolationLevel)); }
        public DbTransactionScope CreateDbTransactionScope()
        { return this.CreateDbTransactionScopeCore(this.ExecutionManager_.Connection.BeginTransaction()); }
    
        protected DbTransactionScope CreateDbTransactionScopeCore(DbTransaction transaction)
        { 
            // The transaction is linked to the manager before the scope is returned, so executions
            // made while the scope is held can use it; the scope gets UnlinkTransaction to reverse
            // this.
            this.ExecutionManager_.LinkTransaction(transaction);
            return new DbTransactionManager(
                transaction, this.ExecutionManager_.UnlinkTransaction); 
        }
        
        #endregion
        
        #region [ Methods for preempting the definition of DbConnection behavior ]
        
        public DbConnectionScope GetConnectionScope(DbConnectionScopeBehavior behavior)
        { 
            // The chosen behavior is registered with the manager first, and
            // UnlinkConnectionBehavior is passed to the scope to remove it again.
            this.ExecutionManager_.LinkConnectionBehavior(behavior);
            return new DbConnectionManager(
                this.ExecutionManager_.Connection, behavior, this.ExecutionManager_.UnlinkConnectionBehavior);
        }
        /// <summary>
        /// Uses StartDisconnected and, unlike the overload above, calls no link method before
        /// creating the scope.
        /// </summary>
        public DbConnectionScope GetConnectionScope()
        { 
            return new DbConnectionManager(
                this.ExecutionManager_.Connection, DbConnectionScopeBehavior.StartDisconnected,
                this.ExecutionManager_.UnlinkConnectionBehavior); 
        }

        #endregion
        
        #region [ Methods for executing commands ]
        
        /// <summary>
        /// Protected hook through which every execution path runs, including the asynchronous ones
        /// in DbUtilAsync; the lambda receives the command after the manager has handled it.
        /// </summary>
        protected T ExecuteCore<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TCommand, T> commandProcessing)
        { return this.ExecutionManager_.Execute(argument, commandProcessing); }
    
        public T Execute<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper)
        { return this.Execute(CommandBehavior.Default, argument, mapper); }
        public T Execute<T>(CommandBehavior commandBehavior, DbExecuteCommand<TCommand, TParameter> argument, Func<TDataReader, T> mapper)
        { return this.ExecuteCore(argument,
            cmd => { 
                // The reader is disposed as soon as the lambda returns, so the mapper must finish
                // all reading before it returns.
                using (var reader = cmd.ExecuteReader(commandBehavior) as TDataReader) { 
                    // With no rows the mapper is never called and default(T) is returned, e.g.
                    // null for a reference type or 0 for int.
                    return reader.HasRows ? mapper(reader) : default(T); } }); }
        
        public T Execute<T>(DbExecuteCommand<TCommand, TParameter> argument)
        { return this.ExecuteCore(argument,
            (TCommand cmd) => {
                // A NULL value or no row gives default(T), as Execute with a mapper does for no rows.
                object value = cmd.ExecuteScalar();
                // The cast is an unboxing, so T must match the returned value's type exactly: a
                // boxed int 5 gives 5 for T of int but throws InvalidCastException for T of long.
                return null == value || value is DBNull ? default(T) : (T)value; }); }
        
        /// <summary>
        /// Returns the count reported by ExecuteNonQuery.
        /// </summary>
        public int Execute(DbExecuteCommand<TCommand, TParameter> argument)
        { return this.ExecuteCore(argument, (TCommand cmd) => cmd.ExecuteNonQuery()); }
        #endregion
    }
}

namespace DbIdiom.Odbc
{
    public sealed class OdbcDbUtil
        : DbUtil<System.Data.Odbc.OdbcConnection, System.Data.Odbc.OdbcCommand, System.Data.Odbc.OdbcParameter, System.Data.Odbc.OdbcDataReader>
    {
        public OdbcDbUtil(System.Data.Odbc.OdbcConnection connection) 
            : base(connection)
        { }
        
        #region [ Static methods ]
        
        public static OdbcDbUtil Create(string connectionString)
        {
            // The connection is only constructed from the string here; it is not opened by this
            // method.
            return new OdbcDbUtil(new System.Data.Odbc.OdbcConnection(connectionString));
        }
        #endregion
    }
}
#endregion
