/*
 * Packages a provider command object with its parameter array so the pair can be passed to the
 * execution methods as one argument. The three public factories all go through the private Create,
 * which builds a new TCommand carrying only the command text, then each sets its own CommandType.
 * The parameters are stored beside the command in Parameters and are not added to Command by this
 * code. The two sealed subclasses at the end only fix the type arguments for ODBC and SqlClient.
 */
#region Solution DbIdiom,Version=2,0|DbIdiom,Version=2,0

using System;
using System.Data.Common;
using System.Data;

namespace DbIdiom
{
    public class DbExecuteCommand<TCommand, TParameter>
        where TCommand : DbCommand, new()
        where TParameter : DbParameter
    {
        /// <summary>
        /// The command is created by the factories with CommandText set; its connection and
        /// parameter collection are left untouched here.
        /// </summary>
        public TCommand Command { get; set; }
        /// <summary>
        /// Holds the array exactly as passed; calling a factory with no parameters gives an empty
        /// array, and passing an explicit null stores null.
        /// </summary>
        public TParameter[] Parameters { get; set; }
        
        #region [ Methods for constructing DbExecuteCommand ]
        
        /// <summary>
        /// Private, so callers must choose a command type through one of the factories below.
        /// </summary>
        private static DbExecuteCommand<TCommand, TParameter> Create(string commandText, params TParameter[] parameters)
        {
            var result = new DbExecuteCommand<TCommand, TParameter>();
            // The new() constraint on TCommand is what allows the command to be constructed here
            // without knowing the provider.
            result.Command = new TCommand() { CommandText = commandText };
            result.Parameters = parameters;
            return result;
        }
        
        public static DbExecuteCommand<TCommand, TParameter> AsStoredProcedure(string commandText, params TParameter[] parameters)
        {
            var result = DbExecuteCommand<TCommand, TParameter>.Create(commandText, parameters);
            // The factories differ only in this assignment; for example, AsText("select 1") gives
            // a command of type Text whose CommandText is "select 1".
            result.Command.CommandType = CommandType.StoredProcedure;
            return result;
        }
        public static DbExecuteCommand<TCommand, TParameter> AsText(string commandText, params TParameter[] parameters)
        {
            var result = DbExecuteCommand<TCommand, TParameter>.Create(commandText, parameters);
            result.Command.CommandType = CommandType.Text;
            return result;
        }
        public static DbExecuteCommand<TCommand, TParameter> AsTableDirect(string commandText, params TParameter[] parameters)
        {
            var result = DbExecuteCommand<TCommand, TParameter>.Create(commandText, parameters);
            result.Command.CommandType = CommandType.TableDirect;
            return result;
        }
        #endregion
    }
}

namespace DbIdiom.Odbc
{
    /// <summary>
    /// Adds no members, so OdbcExecuteCommand.AsText and the other factories reached through it
    /// still return the base generic type, not OdbcExecuteCommand.
    /// </summary>
    public sealed class OdbcExecuteCommand
        : DbExecuteCommand<System.Data.Odbc.OdbcCommand, System.Data.Odbc.OdbcParameter>
    { }
}

namespace DbIdiom.SqlClient
{
    public sealed class SqlClientExecuteCommand
        : DbExecuteCommand<System.Data.SqlClient.SqlCommand, System.Data.SqlClient.SqlParameter>
    { }
}
#endregion
