// Stands in for the Windows OLE DB provider stack off Windows. Like the MSDASQL provider, which
// bridges OLE DB to ODBC drivers, it opens "Provider=MSDASQL;<ODBC connection string>" as an
// ODBC connection with the Provider part removed.
using System.Data.Common;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection
	{
		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		internal OdbcConnection Odbc { get; } = new OdbcConnection();

		public override string ConnectionString
		{
			get { return ConnectionString_; }
			set
			{
				ConnectionString_ = value;
				Odbc.ConnectionString = Regex.Replace(value ?? "", @"\bProvider\s*=[^;]*;?", "", RegexOptions.IgnoreCase);
			}
		}

		public override string Database => Odbc.Database;

		public override string DataSource => Odbc.DataSource;

		public override string ServerVersion => Odbc.ServerVersion;

		public override ConnectionState State => Odbc.State;

		public override void ChangeDatabase(string databaseName) => Odbc.ChangeDatabase(databaseName);

		public override void Open() => Odbc.Open();

		public override void Close() => Odbc.Close();

		/// <summary>
		/// The ODBC transaction itself is handed out; commands given it run inside it.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Odbc.BeginTransaction(isolationLevel);

		protected override DbCommand CreateDbCommand() => new OleDbCommand { Connection = this };

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Odbc.Dispose();
			}

			base.Dispose(disposing);
		}

		string ConnectionString_;
	}
}
