/*
 * Binds the generic database utility to OLE DB types; Create builds it around a new, unopened
 * connection made from the connection string.
 */
using System.Data.OleDb;

using DbIdiom.OleDb.Extensions;

namespace DbIdiom.OleDb
{
	public sealed class OleDbUtil : DbUtil<OleDbConnection, OleDbCommand, OleDbParameter, OleDbDataReader>
	{
		#region Constructors

		public OleDbUtil(OleDbConnection connection) : base(connection)
		{
		}

		#endregion

		#region Static serveice methods

		public static OleDbUtil Create(string connectionString)
		{
			return new OleDbUtil(new OleDbConnection(connectionString));
		}

		#endregion
	}
}
