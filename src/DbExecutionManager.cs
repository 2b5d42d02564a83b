/*
 * Attaches commands to one connection and applies the transaction and connection behavior that
 * scopes have linked before running caller code on the command. The Link and Unlink methods set
 * shared fields that every later Execute reads, so a scope has to link before executing and unlink
 * when it leaves. For the deferred and per-command behaviors, Execute opens a closed connection on
 * demand. It closes the connection afterwards only for the per-command behavior.
 */
using System;
using System.Data;

using DbConnection = System.Data.Common.DbConnection;
using DbTransaction = System.Data.Common.DbTransaction;

namespace DbIdiom
{
	class DbExecutionManager
		<TConnection
		,TCommand
		,TParameter>
		where TConnection : DbConnection
		where TCommand : System.Data.Common.DbCommand, new()
		where TParameter : System.Data.Common.DbParameter
	{
		#region Constructors

		public DbExecutionManager(TConnection connection)
		{
			Connection_ = connection;
		}

		#endregion

		#region Public methods for scope

		public DbConnection Connection
		{
			get
			{
				return Connection_;
			}
		}

		public void LinkTransaction(DbTransaction transaction)
		{
			CurrentTransaction_ = transaction;
		}

		public void UnlinkTransaction()
		{
			CurrentTransaction_ = null;
		}
		
		public void LinkConnectionBehavior(DbConnectionScopeBehavior behavior)
		{
			CurrentConnectionBehavior_ = behavior;
		}

		public void UnlinkConnectionBehavior()
		{
			// After this reset, Execute neither opens nor closes the connection and leaves that to
			// the caller.
			CurrentConnectionBehavior_ = DbConnectionScopeBehavior.StartDisconnected;
		}

		public T Execute<T>(DbExecuteCommand<TCommand, TParameter> argument, Func<TCommand, T> commandProcessing)
		{
			// Prepare for a command executing.

			TCommand command = argument.Command;

			TParameter[] parameters = argument.Parameters;

			command.Connection = this.Connection;

			if (null != parameters && parameters.Length > 0)
			{
				// AddRange appends to the command's collection each time Execute runs with this
				// argument.
				command.Parameters.AddRange(parameters);
			}

			if (null != CurrentTransaction_)
			{
				command.Transaction = CurrentTransaction_;
			}

			// Determine whether to open or close connection per a command.

			bool open_or_close_per_command = DbConnectionScopeBehavior.OpenClosePerCommandExecution == CurrentConnectionBehavior_;

			// Execute command.

			try
			{
				// Open connection if allowed to

				if (open_or_close_per_command || DbConnectionScopeBehavior.DeferredOpenConnectionAndKeepAlive == CurrentConnectionBehavior_)
				{
					if (ConnectionState.Closed == Connection_.State)
					{
						Connection_.Open();
					}
				}

				return commandProcessing(command);
			}
			finally
			{
				// Runs even when commandProcessing throws, but only under
				// OpenClosePerCommandExecution; the deferred behavior keeps the connection open.
				if (open_or_close_per_command && ConnectionState.Closed != Connection_.State)
				{
					Connection_.Close();
				}
			}
		}

		#endregion

		#region Fields

		TConnection Connection_;

		DbTransaction CurrentTransaction_;

		DbConnectionScopeBehavior CurrentConnectionBehavior_;

		#endregion
	}
}
