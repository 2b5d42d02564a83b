/*
 * Extension methods that build SqlClient command wrappers and parameters from strings, each
 * forwarding to SqlClientExecuteCommand or the SqlParameter constructor.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.SqlClient,Version=2,0

using System;
using System.Data.SqlClient;

namespace DbIdiom.SqlClient.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The returned type is the base generic wrapper, because the factory is inherited from
        /// DbExecuteCommand.
        /// </summary>
        public static DbExecuteCommand<SqlCommand, SqlParameter> AsSqlStoredProcedure(this string commandText, params SqlParameter[] parameters)
        { return SqlClientExecuteCommand.AsStoredProcedure(commandText, parameters); }
        public static DbExecuteCommand<SqlCommand, SqlParameter> AsSqlText(this string commandText, params SqlParameter[] parameters)
        { return SqlClientExecuteCommand.AsText(commandText, parameters); }
        /// <summary>
        /// Uses the shared factory with CommandType.TableDirect.
        /// </summary>
        public static DbExecuteCommand<SqlCommand, SqlParameter> AsSqlTableDirect(this string commandText, params SqlParameter[] parameters)
        { return SqlClientExecuteCommand.AsTableDirect(commandText, parameters); }
        /// <summary>
        /// The string supplies the parameter name; the value is passed to the SqlParameter
        /// constructor unchanged.
        /// </summary>
        public static SqlParameter AsSqlParameter(this string parameterName, object value)
        { return new SqlParameter(parameterName, value); }
    }
}
#endregion
