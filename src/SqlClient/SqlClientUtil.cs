/*
 * Binds the asynchronous utility to SqlClient types; Create wraps a new, unopened SqlConnection
 * made from the connection string.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace DbIdiom.SqlClient
{
	public sealed partial class SqlClientUtil : DbUtilAsync<SqlConnection, SqlCommand, SqlParameter, SqlDataReader>
	{
		#region Constructors

		public SqlClientUtil(SqlConnection connection)
			: base(connection)
		{
		}

		#endregion

		public static SqlClientUtil Create(string connectionString)
		{
			return new SqlClientUtil(new SqlConnection(connectionString));
		}
	}
}
