/*
 * Runs the DbIdiom ODBC helpers against a live PostgreSQL database reached through an ODBC driver.
 * Most tests get a fresh OdbcDbUtil from Util, which runs the setup statements under a per-command
 * connection scope. That scope is disposed before the util is returned, so each test then opens
 * its own scope for its checks. Tables are dropped and recreated by name on every run, so no test
 * depends on rows left behind by an earlier run. Two tests leave scopes unreferenced and force a
 * garbage collection, to check that finalizers leave the live connection and transaction alone.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

using DbIdiom.Odbc;
using DbIdiom.Odbc.Extensions;
using Xunit;

namespace DbIdiom.Tests
{
	/// <summary>
	/// Jobs 1-8 through the ODBC provider, against PostgreSQL through unixODBC and psqlodbc.
	/// </summary>
	public class OdbcTests
	{
		/// <summary>
		/// When DBIDIOM_ODBC is set, it replaces the local default, so the same tests can run
		/// against another server or driver.
		/// </summary>
		static readonly string ConnectionString = Environment.GetEnvironmentVariable("DBIDIOM_ODBC")
			?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=dbidiom;Uid=dbidiom;Pwd=dbidiom;";

		/// <summary>
		/// Every query in these tests puts the int column n first, so this one mapper serves them
		/// all.
		/// </summary>
		static readonly Func<System.Data.Odbc.OdbcDataReader, int> ReadN = r => r.GetInt32(0);

		static OdbcDbUtil Util(params string[] setup)
		{
			OdbcDbUtil util = OdbcDbUtil.Create(ConnectionString);

			// With the per-command behavior, each setup statement opens and closes the connection
			// itself.
			using (util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution))
			{
				foreach (string sql in setup)
				{
					util.Execute(sql.AsOdbcText());
				}
			}

			return util;
		}

		static OdbcDbUtil UtilWithRows(string table)
		{
			// The table always starts with exactly the rows 1 to 5, and the counts and sums below
			// are worked from them.
			return Util($"DROP TABLE IF EXISTS {table}", $"CREATE TABLE {table} (n int)",
				$"INSERT INTO {table} VALUES (1), (2), (3), (4), (5)");
		}

		[Fact]
		public void QueryRowsThroughMapperAndDefaultWhenNone()
		{
			OdbcDbUtil util = UtilWithRows("odbc_rows");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// ODBC binds the ? by position. Rows above 3 are 4 and 5, and ORDER BY fixes their
				// order.
				var rows = util.Execute("SELECT n FROM odbc_rows WHERE n > ? ORDER BY n".AsOdbcText("n".AsOdbcParameter(3)),
					OdbcDataReaderMethods.TakeAll(ReadN));
				Assert.Equal(new[] { 4, 5 }, rows);

				var none = util.Execute(CommandBehavior.SingleResult, OdbcExecuteCommand.AsText("SELECT n FROM odbc_rows WHERE n > 9"),
					OdbcDataReaderMethods.TakeAll(ReadN));
				// When no row matches, TakeAll gives null rather than an empty sequence.
				Assert.Null(none);
			}
		}

		[Fact]
		public void ScalarAndRowCountWithParameters()
		{
			OdbcDbUtil util = UtilWithRows("odbc_count");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.DeferredOpenConnectionAndKeepAlive))
			{
				// Rows n >= 4 are 4 and 5, so 2 rows change, to 40 and 50. The sum is then 1 + 2 +
				// 3 + 40 + 50 = 96.
				int updated = util.Execute("UPDATE odbc_count SET n = n * ? WHERE n >= ?".AsOdbcText("m".AsOdbcParameter(10), "f".AsOdbcParameter(4)));
				Assert.Equal(2, updated);
				Assert.Equal(96L, util.Execute<long>("SELECT sum(n) FROM odbc_count".AsOdbcText()));
				// A NULL value or no row gives default(T), as a query with no rows does.
				Assert.Equal(0L, util.Execute<long>("SELECT sum(n) FROM odbc_count WHERE n > 99".AsOdbcText()));
				// No row matches, so the scalar read falls back to default(int), which is 0.
				Assert.Equal(0, util.Execute<int>("SELECT n FROM odbc_count WHERE n > 99".AsOdbcText()));
			}
		}

		[Fact]
		public void StoredProcedureThroughCallSyntax()
		{
			OdbcDbUtil util = Util("CREATE OR REPLACE FUNCTION odbc_twice(x int) RETURNS int AS 'SELECT x * 2' LANGUAGE sql");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// The ODBC call escape text is passed as written. Only the command type changes,
				// to StoredProcedure, and the function doubles 21 to 42.
				var command = "{ call odbc_twice(?) }".AsOdbcStoredProcedure("x".AsOdbcParameter(21));
				Assert.Equal(CommandType.StoredProcedure, command.Command.CommandType);
				Assert.Equal(42, util.Execute<int>(command));
			}
		}

		[Fact]
		public void TableDirectIsRefusedByTheProvider()
		{
			OdbcDbUtil util = UtilWithRows("odbc_direct");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// The ODBC command rejects CommandType.TableDirect, so this fails before any SQL
				// is sent.
				Assert.Throws<ArgumentOutOfRangeException>(() => util.Execute("odbc_direct".AsOdbcTableDirect(), OdbcDataReaderMethods.TakeAll(ReadN)));
			}
		}

		[Fact]
		public void TransactionCommitsOnCompleteAndRollsBackOtherwise()
		{
			OdbcDbUtil util = Util("DROP TABLE IF EXISTS odbc_tx", "CREATE TABLE odbc_tx (n int)");

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				using (DbTransactionScope tx = util.CreateDbTransactionScope())
				{
					util.Execute("INSERT INTO odbc_tx VALUES (1)".AsOdbcText());
					tx.Complete();
				}

				// This scope is disposed without Complete, so the insert of 2 is rolled back and
				// only 1 remains.
				using (util.CreateDbTransactionScope(IsolationLevel.Serializable))
				{
					util.Execute("INSERT INTO odbc_tx VALUES (2)".AsOdbcText());
				}

				Assert.Equal(new[] { 1 }, util.Execute("SELECT n FROM odbc_tx".AsOdbcText(), OdbcDataReaderMethods.TakeAll(ReadN)));
				// The created scope is never disposed, so only its finalizer can act on it.
				DropTransactionScope(util);
			}

			// The dropped scope's finalizer leaves alone the transaction that is running now.
			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			using (DbTransactionScope tx = util.CreateDbTransactionScope())
			{
				// The collection runs while a new transaction is open. A finalizer that touched
				// that transaction would make the insert or Complete fail.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				util.Execute("INSERT INTO odbc_tx VALUES (3)".AsOdbcText());
				tx.Complete();
			}
		}

		/// <summary>
		/// NoInlining keeps the dropped scope out of the caller's frame, so nothing references it
		/// when GC.Collect runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DropTransactionScope(OdbcDbUtil util) => util.CreateDbTransactionScope();

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DropConnectionScope(OdbcDbUtil util) => util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution);

		[Fact]
		public void ConnectionScopesOpenAndCloseAsTheirBehaviorSays()
		{
			OdbcDbUtil util = OdbcDbUtil.Create(ConnectionString);

			DbConnectionScope scope = util.GetConnectionScope();
			Assert.Equal(ConnectionState.Closed, scope.State);
			// A scope got with no behavior leaves the connection closed, and Execute does not open
			// it.
			Assert.Throws<InvalidOperationException>(() => util.Execute<int>(OdbcExecuteCommand.AsText("SELECT 1")));

			using (scope = util.GetConnectionScope(DbConnectionScopeBehavior.OpenClosePerCommandExecution))
			{
				Assert.Equal(1, util.Execute<int>(OdbcExecuteCommand.AsText("SELECT 1")));
				// With per-command behavior, the connection is closed again as soon as the command
				// ends.
				Assert.Equal(ConnectionState.Closed, scope.State);
			}

			using (scope = util.GetConnectionScope(DbConnectionScopeBehavior.DeferredOpenConnectionAndKeepAlive))
			{
				Assert.Equal(ConnectionState.Closed, scope.State);
				util.Execute<int>(OdbcExecuteCommand.AsText("SELECT 1"));
				// The deferred behavior opens on the first command and keeps the connection open
				// until the scope is disposed.
				Assert.Equal(ConnectionState.Open, scope.State);
			}
			Assert.Equal(ConnectionState.Closed, scope.State);

			DropConnectionScope(util);
			using (scope = util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// A dropped scope's finalizer neither closes the connection nor resets the behavior.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Assert.Equal(ConnectionState.Open, scope.State);
			}
			Assert.Equal(ConnectionState.Closed, scope.State);
			// Once the last scope is disposed, commands fail again as they did at the start, so
			// the dropped per-command scope left no behavior in place.
			Assert.Throws<InvalidOperationException>(() => util.Execute<int>(OdbcExecuteCommand.AsText("SELECT 1")));
		}

		[Fact]
		public void SkipAndTakeRules()
		{
			OdbcDbUtil util = UtilWithRows("odbc_skip");
			// Each call re-runs the same ordered query, so every mapper below sees the rows 1 to 5
			// from the start.
			Func<Func<System.Data.Odbc.OdbcDataReader, object>, object> run = mapper =>
				util.Execute("SELECT n FROM odbc_skip ORDER BY n".AsOdbcText(), mapper);

			using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
			{
				// Skipping 2 of 5 rows leaves 3, 4 and 5. Skipping 9 gives an empty sequence, not
				// the null that TakeAll gives when there are no rows.
				Assert.Equal(new[] { 3, 4, 5 }, run(OdbcDataReaderMethods.SkipAndTakeAll(2, ReadN)));
				Assert.Empty((System.Collections.Generic.IEnumerable<int>)run(OdbcDataReaderMethods.SkipAndTakeAll(9, ReadN)));
				// Skip 1 drops row 1, and take 2 keeps rows 2 and 3.
				Assert.Equal(new[] { 2, 3 }, run(OdbcDataReaderMethods.SkipAndTake(1, 2, ReadN)));
				Assert.Empty((System.Collections.Generic.IEnumerable<int>)run(OdbcDataReaderMethods.Take(0, ReadN)));
				// After row 1 is skipped, rows 2 and 3 pass n < 4 and row 4 stops the take.
				Assert.Equal(new[] { 2, 3 }, run(OdbcDataReaderMethods.SkipAndTakeWhile(1, (int n) => n < 4, ReadN)));
				// TakeWhile stops at the first rejected row, and that row is consumed.
				Assert.Equal(new[] { 1, 2, 4 }, run(r => OdbcDataReaderMethods.TakeWhile(r, n => n < 3, ReadN)
					.Concat(OdbcDataReaderMethods.Take(r, 1, ReadN)).ToArray()));
				Assert.Equal(1, run(r => OdbcDataReaderMethods.FirstOrDefault(r, ReadN)));
				// TakeAll drains the reader first. FirstOrDefault then gives 0, while First throws
				// InvalidOperationException.
				Assert.Equal(0, run(r => { OdbcDataReaderMethods.TakeAll(r, ReadN); return OdbcDataReaderMethods.FirstOrDefault(r, ReadN); }));
				Assert.Throws<InvalidOperationException>(() => run(r => { OdbcDataReaderMethods.TakeAll(r, ReadN); return OdbcDataReaderMethods.First(r, ReadN); }));
			}
		}
	}
}
