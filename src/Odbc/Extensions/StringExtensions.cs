/*
 * Extension methods that turn a string into an ODBC command wrapper or parameter, each forwarding
 * to OdbcExecuteCommand or the OdbcParameter constructor.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom.Odbc,Version=2,0

using System;
using System.Data.Odbc;

namespace DbIdiom.Odbc.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the base generic type, because the factory it calls is inherited from
        /// DbExecuteCommand.
        /// </summary>
        public static DbExecuteCommand<OdbcCommand, OdbcParameter> AsOdbcStoredProcedure(this string commandText, params OdbcParameter[] parameters)
        { return OdbcExecuteCommand.AsStoredProcedure(commandText, parameters); }
        public static DbExecuteCommand<OdbcCommand, OdbcParameter> AsOdbcText(this string commandText, params OdbcParameter[] parameters)
        { return OdbcExecuteCommand.AsText(commandText, parameters); }
        /// <summary>
        /// Sets CommandType.TableDirect through the shared factory.
        /// </summary>
        public static DbExecuteCommand<OdbcCommand, OdbcParameter> AsOdbcTableDirect(this string commandText, params OdbcParameter[] parameters)
        { return OdbcExecuteCommand.AsTableDirect(commandText, parameters); }
        /// <summary>
        /// Here the string is the parameter name, not command text.
        /// </summary>
        public static OdbcParameter AsOdbcParameter(this string parameterName, object value)
        { return new OdbcParameter(parameterName, value); }
    }
}
#endregion
