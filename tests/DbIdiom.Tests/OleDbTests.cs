/*
 * Runs the OLE DB wrapper against a live database. Each test builds an OleDbUtil and opens a
 * connection scope with one of the DbConnectionScopeBehavior values. Within it, the tests check
 * reader queries, a scalar, a table-direct read, a stored procedure and a transaction that is
 * rolled back. Util first resets a table to the rows 1, 2 and 3.
 */
using System;
using System.Data;
using System.Data.OleDb;

using DbIdiom.OleDb;
using DbIdiom.OleDb.Extensions;
using Xunit;

namespace DbIdiom.Tests
{
	/// <summary>
	/// The OLE DB jobs, through stubs/OleDb off Windows, against PostgreSQL through ODBC.
	/// </summary>
	public class OleDbTests
	{
		/// <summary>
		/// The environment variable overrides the local default, so the same tests can run against
		/// another server.
		/// </summary>
		static readonly string ConnectionString = Environment.GetEnvironmentVariable("DBIDIOM_OLEDB")
			?? "Provider=MSDASQL;Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=dbidiom;Uid=dbidiom;Pwd=dbidiom;";

		static readonly Func<OleDbDataReader, int> ReadN = r => r.GetInt32(0);

		/// <summary>
		/// Drops and recreates the table so every test that calls this starts from the same three
		/// rows. The setup scope is disposed before the util is returned, so the caller opens its
		/// own scope.
		/// </summary>
		static OleDbUtil Util(string table)
		{
			OleDbUtil util = OleDbUtil.Create(ConnectionString);

			using (util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution))
			{
				util.Execute($"DROP TABLE IF EXISTS {table}".AsOleDbText());
				util.Execute(OleDbExecuteCommand.AsText($"CREATE TABLE {table} (n int)"));
				util.Execute($"INSERT INTO {table} VALUES (1), (2), (3)".AsOleDbText());
			}

			return util;
		}

		[Fact]
		public void QueryRowsWithParameterAndTableDirect()
		{
			OleDbUtil util = Util("oledb_rows");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.DeferredOpenConnectionAndKeepAlive))
			{
				Assert.Equal(new[] { 2, 3 }, util.Execute("SELECT n FROM oledb_rows WHERE n >= ? ORDER BY n".AsOleDbText("n".AsOleDbParameter(2)),
					OleDbDataReaderMethods.TakeAll(ReadN)));
				Assert.Equal(3L, util.Execute<long>("SELECT count(*) FROM oledb_rows".AsOleDbText()));
				// The table-direct read returns rows 1, 2 and 3 in stored order. SkipAndTakeWhile
				// skips 1, takes 2 and stops at 3 because 3 < 3 is false, giving { 2 }.
				Assert.Equal(new[] { 2 }, util.Execute("oledb_rows".AsOleDbTableDirect(),
					OleDbDataReaderMethods.SkipAndTakeWhile(1, (int n) => n < 3, ReadN)));
			}
		}

		[Fact]
		public void StoredProcedureByName()
		{
			OleDbUtil util = OleDbUtil.Create(ConnectionString);

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				util.Execute("CREATE OR REPLACE FUNCTION oledb_add(x int, y int) RETURNS int AS 'SELECT x + y' LANGUAGE sql".AsOleDbText());
				Assert.Equal(5, util.Execute<int>("oledb_add".AsOleDbStoredProcedure("x".AsOleDbParameter(2), "y".AsOleDbParameter(3))));
			}
		}

		[Fact]
		public void TransactionRollsBackWithoutComplete()
		{
			OleDbUtil util = Util("oledb_tx");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				using (util.CreateDbTransactionScope())
				{
					// The DELETE reports 3 rows, but the scope is disposed without Complete. The
					// test expects the rows back, so First still reads 1.
					Assert.Equal(3, util.Execute("DELETE FROM oledb_tx".AsOleDbText()));
				}

				Assert.Equal(1, util.Execute("SELECT n FROM oledb_tx ORDER BY n".AsOleDbText(), OleDbDataReaderMethods.First(ReadN)));
			}
		}
	}
}
