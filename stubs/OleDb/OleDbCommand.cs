// Stands in for the Windows OLE DB provider stack off Windows: runs the command through ODBC,
// parameters staying positional "?". A stored procedure name runs as "{ call name(?, ...) }",
// and a table-direct table name returns that table's rows.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : DbCommand
	{
		public override string CommandText { get; set; }

		public override int CommandTimeout { get; set; } = 30;

		public override CommandType CommandType { get; set; } = CommandType.Text;

		public override UpdateRowSource UpdatedRowSource { get; set; }

		public override bool DesignTimeVisible { get; set; }

		protected override DbConnection DbConnection { get; set; }

		protected override DbTransaction DbTransaction { get; set; }

		protected override DbParameterCollection DbParameterCollection { get; } = new OleDbParameterCollection();

		public override void Cancel() => Odbc_?.Cancel();

		/// <summary>
		/// The body is empty, so nothing is prepared on the data source, unlike OleDbCommand, which
		/// prepares the command there.
		/// </summary>
		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter() => new OleDbParameter(null, null);

		public override int ExecuteNonQuery() => ToOdbc().ExecuteNonQuery();

		public override object ExecuteScalar() => ToOdbc().ExecuteScalar();

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new OleDbDataReader(ToOdbc().ExecuteReader(behavior));

		/// <summary>
		/// Builds the ODBC command that does the work.
		/// </summary>
		OdbcCommand ToOdbc()
		{
			List<DbParameter> parameters = ((OleDbParameterCollection)DbParameterCollection).Items;

			string text = CommandText;

			if (CommandType.StoredProcedure == CommandType)
			{
				text = $"{{ call {CommandText}({string.Join(", ", parameters.Select(p => "?"))}) }}";
			}
			else if (CommandType.TableDirect == CommandType)
			{
				text = $"SELECT * FROM {CommandText}";
			}

			Odbc_ = new OdbcCommand(text, ((OleDbConnection)DbConnection)?.Odbc, (OdbcTransaction)DbTransaction) { CommandTimeout = CommandTimeout };

			foreach (DbParameter parameter in parameters)
			{
				// Only name and value carry over. Direction, type and size are ignored, and no
				// output value is copied back, unlike OleDb, which supports output parameters.
				Odbc_.Parameters.Add(new OdbcParameter(parameter.ParameterName, parameter.Value));
			}

			return Odbc_;
		}

		OdbcCommand Odbc_;
	}

	/// <summary>
	/// The command's parameters, in the order they were added.
	/// </summary>
	sealed class OleDbParameterCollection : DbParameterCollection
	{
		internal List<DbParameter> Items { get; } = new List<DbParameter>();

		public override int Count => Items.Count;

		public override object SyncRoot => Items;

		public override int Add(object value)
		{
			Items.Add((DbParameter)value);
			return Items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
			{
				Add(value);
			}
		}

		public override void Clear() => Items.Clear();

		public override bool Contains(object value) => Items.Contains(value);

		public override bool Contains(string value) => -1 != IndexOf(value);

		public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);

		public override IEnumerator GetEnumerator() => Items.GetEnumerator();

		public override int IndexOf(object value) => Items.IndexOf((DbParameter)value);

		public override int IndexOf(string parameterName) => Items.FindIndex(p => p.ParameterName == parameterName);

		public override void Insert(int index, object value) => Items.Insert(index, (DbParameter)value);

		public override void Remove(object value) => Items.Remove((DbParameter)value);

		public override void RemoveAt(int index) => Items.RemoveAt(index);

		public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));

		protected override DbParameter GetParameter(int index) => Items[index];

		protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];

		protected override void SetParameter(int index, DbParameter value) => Items[index] = value;

		protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = value;
	}
}
