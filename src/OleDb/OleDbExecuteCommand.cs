/*
 * Binds the generic command descriptor to OLE DB command and parameter types.
 */
using System.Data.OleDb;

namespace DbIdiom.OleDb
{
	public sealed class OleDbExecuteCommand : DbExecuteCommand
		<OleDbCommand
		,OleDbParameter>
	{
		#region Constructors

		public OleDbExecuteCommand()
			: base()
		{
		}

		#endregion
	}
}
