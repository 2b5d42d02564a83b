/*
 * Extension methods that turn a command string into an OLE DB command descriptor of
 * stored-procedure, text or table-direct type. They also turn a name into an OleDbParameter, so
 * calls can be written fluently on string literals.
 */
using System.Data.OleDb;

namespace DbIdiom.OleDb.Extensions
{
	public static class StringExtensions
	{
		public static DbExecuteCommand<OleDbCommand, OleDbParameter> AsOleDbStoredProcedure(this string commandText, params OleDbParameter[] parameters)
		{
			return DbExecuteCommand<OleDbCommand, OleDbParameter>.AsStoredProcedure(commandText, parameters);
		}

		public static DbExecuteCommand<OleDbCommand, OleDbParameter> AsOleDbText(this string commandText, params OleDbParameter[] parameters)
		{
			return DbExecuteCommand<OleDbCommand, OleDbParameter>.AsText(commandText, parameters);
		}

		public static DbExecuteCommand<OleDbCommand, OleDbParameter> AsOleDbTableDirect(this string commandText, params OleDbParameter[] parameters)
		{
			return DbExecuteCommand<OleDbCommand, OleDbParameter>.AsTableDirect(commandText, parameters);
		}

		/// <summary>
		/// Uses the name-and-value constructor, so the parameter's type is inferred from the value.
		/// </summary>
		public static OleDbParameter AsOleDbParameter(this string parameterName, object value)
		{
			return new OleDbParameter(parameterName, value);
		}
	}
}
