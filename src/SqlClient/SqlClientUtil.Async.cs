/*
 * Adds asynchronous execution to the SqlClient utility. The reader and non-query overrides pass
 * the command's Begin and End pairs to shared helpers. The XML methods run ExecuteXmlReader either
 * synchronously or through BeginExecuteXmlReader. On the asynchronous XML path, a DbAsyncResult is
 * created first, and an AsyncXmlReader context holds the mapper, that result and the end delegate.
 * The context's OnExecution callback ends the call and stores the mapped value or the error, and
 * callers wait on the Result property.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace DbIdiom.SqlClient
{
	public partial class SqlClientUtil
	{
		#region DataReader Overrides

		public override DbAsyncResult<T> ExecuteAsync<T>(
			  DbExecuteCommand<SqlCommand, SqlParameter> argument
			, Func<SqlDataReader, T> mapper
			, Action<T> resultCallback)
		{
			SqlCommand command = argument.Command;

			// The Begin and End method groups are bound to this command instance, so the pair
			// starts and ends the reader for this command only.
			return ExecuteAsyncCore(
				  argument
				, mapper
				, command.BeginExecuteReader
				, command.EndExecuteReader
				, resultCallback);
		}

		public override DbAsyncResult<T> ExecuteAsync<T>(
			  CommandBehavior commandBehavior
			, DbExecuteCommand<SqlCommand, SqlParameter> argument
			, Func<SqlDataReader, T> mapper
			, Action<T> resultCallback)
		{
			SqlCommand command = argument.Command;

			return ExecuteAsyncCore(
				  commandBehavior
				, argument
				, mapper
				, command.BeginExecuteReader
				, command.EndExecuteReader
				, resultCallback);
		}

		public override DbAsyncResult<int> ExecuteAsync(
			DbExecuteCommand<SqlCommand, SqlParameter> argument)
		{
			SqlCommand command = argument.Command;

			return ExecuteAsyncCore(
				  argument
				, command.BeginExecuteNonQuery
				, command.EndExecuteNonQuery);
		}

		#endregion

		#region XmlReader with task support versions

		public T Execute<T>(
			  DbExecuteCommand<SqlCommand, SqlParameter> argument
			, Func<XmlReader, T> mapper)
		{
			return ExecuteCore(argument, (cmd) =>
			{
				// The reader is disposed once the mapper returns, so the mapper must consume it
				// fully and not return it.
				using (XmlReader reader = cmd.ExecuteXmlReader())
				{
					return mapper(reader);
				}
			});
		}

		public DbAsyncResult<T> ExecuteAsync<T>(
			  DbExecuteCommand<SqlCommand, SqlParameter> argument
			, Func<XmlReader, T> mapper)
		{
			return ExecuteAsync(argument, mapper, null);
		}

		public DbAsyncResult<T> ExecuteAsync<T>(
			  DbExecuteCommand<SqlCommand, SqlParameter> argument
			, Func<XmlReader, T> mapper
			, Action<T> resultCallback)
		{
			return ExecuteCore(argument, (cmd) =>
			{
				DbAsyncResult<T> result = new DbAsyncResult<T> { ResultCallback = resultCallback };

				AsyncXmlReader<T> ctx = new AsyncXmlReader<T>(mapper, result, cmd.EndExecuteXmlReader);

				// Begin gets the context's OnExecution as its completion callback; the
				// IAsyncResult it returns backs the result's wait handle and completion flags.
				result.AsyncResult = cmd.BeginExecuteXmlReader(ctx.OnExecution, ctx);

				return result;
			});
		}

		#endregion

		#region Data structures

		sealed class AsyncXmlReader<T>
		{
			public AsyncXmlReader(
				  Func<XmlReader, T> mapper
				, DbAsyncResult<T> result
				, Func<IAsyncResult, XmlReader> endExecuteXmlReader)
			{
				// Initialize fields

				Mapper_ = mapper;
				Result_ = result;
				EndExecuteXmlReader_ = endExecuteXmlReader;
			}

			#region XmlReader methods

			public void OnExecution(IAsyncResult async_result)
			{
				// If the end call or the mapper throws here, the error goes to the reader of
				// Result, not to the pool thread.
				Result_.Complete(() =>
				{
					// The XmlReader is disposed after mapping, as on the synchronous path.
					using (XmlReader reader = EndExecuteXmlReader_(async_result))
					{
						return Mapper_(reader);
					}
				});
			}

			#endregion

			#region Fields

			Func<XmlReader, T> Mapper_;

			DbAsyncResult<T> Result_;

			Func<IAsyncResult, XmlReader> EndExecuteXmlReader_;

			#endregion
		}

		#endregion
	}
}
