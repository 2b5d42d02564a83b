/*
 * Runs the SQL Server wrapper against a live database through SqlClientUtil. The tests cover
 * synchronous queries, scalars, row counts, stored procedures and transaction scopes, plus
 * asynchronous calls read through Result, wait handles and callbacks. They also cover XML results
 * and nullable column reads. Most tests call Util first, which resets a three-row table, then open
 * a connection scope with one of the DbConnectionScopeBehavior values. Errors from asynchronous
 * calls are expected to surface when Result is read, which AssertResultFails checks within a time
 * limit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DbIdiom.SqlClient;
using DbIdiom.SqlClient.Extensions;
using Xunit;

namespace DbIdiom.Tests
{
	/// <summary>
	/// The SQL Server jobs, against stubs/SqlServer, which hands the SQL on to PostgreSQL.
	/// </summary>
	public class SqlClientTests
	{
		static readonly string ConnectionString = Environment.GetEnvironmentVariable("DBIDIOM_SQLCLIENT")
			?? "Server=127.0.0.1,14330;Database=dbidiom;User Id=dbidiom;Password=dbidiom;";

		static readonly Func<SqlDataReader, int> ReadN = r => r.GetInt32(0);

		/// <summary>
		/// A failed asynchronous query throws its error from Result, within a bound wait.
		/// </summary>
		static void AssertResultFails<T>(DbAsyncResult<T> result)
		{
			// Result is read on a pool thread so that a call that blocks can be cut off by
			// WaitAsync after ten seconds, failing with a timeout instead of hanging the run.
			// GetResult makes the asynchronous assertion finish before the method returns.
			Assert.ThrowsAsync<SqlException>(() => Task.Run(() => result.Result).WaitAsync(TimeSpan.FromSeconds(10))).GetAwaiter().GetResult();
		}

		/// <summary>
		/// The rows are (1, NULL, 'one'), (2, 20, NULL) and (3, 30, 'three'), so later tests meet a
		/// null in m and in label.
		/// </summary>
		static SqlClientUtil Util(string table)
		{
			SqlClientUtil util = SqlClientUtil.Create(ConnectionString);

			using (util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution))
			{
				util.Execute($"DROP TABLE IF EXISTS {table}".AsSqlText());
				util.Execute(SqlClientExecuteCommand.AsText($"CREATE TABLE {table} (n int, m int, label text)"));
				util.Execute($"INSERT INTO {table} VALUES (1, NULL, 'one'), (2, 20, NULL), (3, 30, 'three')".AsSqlText());
			}

			return util;
		}

		[Fact]
		public void QueryRowsScalarAndRowCount()
		{
			SqlClientUtil util = Util("sql_rows");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.DeferredOpenConnectionAndKeepAlive))
			{
				// With n > 1 the rows are 2 and 3, and SkipAndTakeAll with 0 skips none of them.
				Assert.Equal(new[] { 2, 3 }, util.Execute("SELECT n FROM sql_rows WHERE n > @n ORDER BY n".AsSqlText("n".AsSqlParameter(1)),
					SqlClientDataReaderMethods.SkipAndTakeAll(0, ReadN)));
				// No label equals 'none', and the test expects TakeAll to give null rather than an
				// empty sequence when no row is read.
				Assert.Null(util.Execute("SELECT n FROM sql_rows WHERE label = @label".AsSqlText("label".AsSqlParameter("none")),
					SqlClientDataReaderMethods.TakeAll(ReadN)));
				Assert.Equal(3L, util.Execute<long>("SELECT count(*) FROM sql_rows".AsSqlText()));
				// m is null only in row 1, so rows 2 and 3 are updated and the count is 2.
				Assert.Equal(2, util.Execute("UPDATE sql_rows SET label = @label WHERE m IS NOT NULL".AsSqlText("label".AsSqlParameter("some"))));
			}
		}

		[Fact]
		public void StoredProcedureAndMissingTable()
		{
			SqlClientUtil util = SqlClientUtil.Create(ConnectionString);

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				util.Execute("CREATE OR REPLACE FUNCTION sql_add(x int, y int) RETURNS int AS 'SELECT x + y' LANGUAGE sql".AsSqlText());
				Assert.Equal(7, util.Execute<int>("sql_add".AsSqlStoredProcedure("x".AsSqlParameter(3), "y".AsSqlParameter(4))));

				// The error from the missing table must carry the table's name. The SELECT 1 that
				// follows shows the same scope still runs commands after the failure.
				SqlException error = Assert.Throws<SqlException>(() => util.Execute("SELECT n FROM sql_missing".AsSqlText(), ReadN));
				Assert.Contains("sql_missing", error.Message);
				Assert.Equal(1, util.Execute<int>("SELECT 1".AsSqlText()));
			}
		}

		[Fact]
		public void TransactionCommitsOnCompleteAndRollsBackOtherwise()
		{
			SqlClientUtil util = Util("sql_tx");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// This completed scope keeps its delete of row 1. The next scope is disposed
				// without Complete, so its full delete is undone and the count is 2.
				using (DbTransactionScope tx = util.CreateDbTransactionScope(IsolationLevel.ReadCommitted))
				{
					util.Execute("DELETE FROM sql_tx WHERE n = 1".AsSqlText());
					tx.Complete();
				}

				using (util.CreateDbTransactionScope())
				{
					util.Execute("DELETE FROM sql_tx".AsSqlText());
				}

				Assert.Equal(2L, util.Execute<long>("SELECT count(*) FROM sql_tx".AsSqlText()));
			}
		}

		[Fact]
		public void ExecuteAsyncWithCallbackResultAndNonQuery()
		{
			SqlClientUtil util = Util("sql_async");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				int[] called = null;
				ManualResetEventSlim callback = new ManualResetEventSlim();
				// The reader function builds the array, and the callback receives the same rows.
				// The event lets the test wait up to ten seconds for the callback, since it is
				// checked only after Result has returned.
				DbAsyncResult<int[]> rows = util.ExecuteAsync(CommandBehavior.Default, "SELECT n FROM sql_async WHERE n >= @n ORDER BY n".AsSqlText("n".AsSqlParameter(2)),
					r => SqlClientDataReaderMethods.TakeAll(r, ReadN).ToArray(), r => { called = r; callback.Set(); });
				Assert.Equal(new[] { 2, 3 }, rows.Result);
				Assert.True(callback.Wait(10000));
				Assert.Equal(new[] { 2, 3 }, called);
				Assert.True(rows.IsCompleted);

				// Rows 1 and 2 match n < 3, so 2 rows are deleted and only row 3 is left for
				// FirstOrDefault to read.
				DbAsyncResult<int> deleted = util.ExecuteAsync("DELETE FROM sql_async WHERE n < 3".AsSqlText());
				Assert.True(deleted.AsyncWaitHandle.WaitOne(10000));
				Assert.Equal(2, deleted.Result);
				Assert.Equal(3, util.ExecuteAsync("SELECT n FROM sql_async".AsSqlText(), SqlClientDataReaderMethods.FirstOrDefault(ReadN)).Result);

				AssertResultFails(util.ExecuteAsync("SELECT n FROM sql_missing".AsSqlText(), ReadN));
				AssertResultFails(util.ExecuteAsync("DELETE FROM sql_missing".AsSqlText()));
			}
		}

		[Fact]
		public void XmlResultNowAndAsynchronously()
		{
			SqlClientUtil util = Util("sql_xml");
			// ReadAllOuterXml is expected to end each element with a newline. n < 3 yields items 1
			// and 2, while the n < 2 call below yields item 1 only.
			string expected = "<item>1</item>" + Environment.NewLine + "<item>2</item>" + Environment.NewLine;

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				var query = "SELECT xmlelement(name item, n) FROM sql_xml WHERE n < @n ORDER BY n";
				Assert.Equal(expected, util.Execute(query.AsSqlText("n".AsSqlParameter(3)), SqlClientXmlReaderMethods.ReadAllOuterXml()));
				Assert.Equal(expected, util.ExecuteAsync(query.AsSqlText("n".AsSqlParameter(3)), SqlClientXmlReaderMethods.ReadAllOuterXml()).Result);

				string called = null;
				ManualResetEventSlim callback = new ManualResetEventSlim();
				util.ExecuteAsync(query.AsSqlText("n".AsSqlParameter(2)), SqlClientXmlReaderMethods.ReadAllOuterXml(), r => { called = r; callback.Set(); });
				Assert.True(callback.Wait(10000));
				Assert.Equal("<item>1</item>" + Environment.NewLine, called);

				AssertResultFails(util.ExecuteAsync("SELECT xmlelement(name item, n) FROM sql_missing".AsSqlText(), SqlClientXmlReaderMethods.ReadAllOuterXml()));
			}
		}

		[Fact]
		public void NullableReadsByIndexAndName()
		{
			SqlClientUtil util = Util("sql_null");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution))
			{
				// Index 1 and the name m read the same column, as do index 2 and label. Row 1 has
				// a null m, and row 2 a null label.
				var rows = util.Execute("SELECT n, m, label FROM sql_null WHERE n < 3 ORDER BY n".AsSqlText(),
					SqlClientDataReaderMethods.TakeAll(r => Tuple.Create(r.ReadNullable<int>(1), r.ReadNullable<int>("m"), r.ReadValue<string>(2), r.ReadValue<string>("label"))));
				Assert.Equal(new[] { Tuple.Create((int?)null, (int?)null, "one", "one"), Tuple.Create((int?)20, (int?)20, (string)null, (string)null) }, rows);
			}
		}
	}
}
