// Creates a table, inserts a few rows in a transaction scope and prints them back through a
// skip/take mapper. The first argument is the ODBC connection string.
using System;
using DbIdiom;
using DbIdiom.Odbc;
using DbIdiom.Odbc.Extensions;

string connectionString = args.Length > 0 ? args[0]
	: "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=dbidiom;Uid=dbidiom;Pwd=dbidiom;";

OdbcDbUtil util = OdbcDbUtil.Create(connectionString);

using (util.GetConnectionScope(DbConnectionScopeBehavior.StartConnected))
{
	util.Execute("CREATE TABLE IF NOT EXISTS example_fruit (id int, name text)".AsOdbcText());
	util.Execute("DELETE FROM example_fruit".AsOdbcText());

	using (DbTransactionScope transaction = util.CreateDbTransactionScope())
	{
		string[] names = { "apple", "banana", "cherry", "damson" };
		for (int i = 0; i < names.Length; ++i)
		{
			util.Execute("INSERT INTO example_fruit VALUES (?, ?)".AsOdbcText("id".AsOdbcParameter(i + 1), "name".AsOdbcParameter(names[i])));
		}
		transaction.Complete();
	}

	var rows = util.Execute("SELECT id, name FROM example_fruit ORDER BY id".AsOdbcText(),
		OdbcDataReaderMethods.SkipAndTake(1, 2, reader => $"{reader.GetInt32(0)} {reader.GetString(1)}"));

	foreach (string row in rows)
	{
		Console.WriteLine(row);
	}
}
