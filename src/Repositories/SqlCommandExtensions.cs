/*
 * Chainable helpers for building SqlClient commands: CreateCommand makes a command on the
 * connection with its text and type set, and each AddSqlParam appends one parameter and returns
 * the same command, so parameters can be added in a single expression.
 */
using System.Data;
using System.Data.SqlClient;

namespace GALBENO.Signup.Core.Repositories
{
    public static class SqlCommandExtensions
    {
        public static SqlCommand CreateCommand(this SqlConnection connection, string commandText, CommandType commandType)
        {
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandText = commandText;
            cmd.CommandType = commandType;
            return cmd;
        }

        public static SqlCommand AddSqlParam(this SqlCommand command, string name, DbType type, object value)
        {
            // Size 0 lets SqlClient infer the size from the value.
            return command.AddSqlParam(name, type, 0, value);
        }

        public static SqlCommand AddSqlParam(this SqlCommand command, string name, DbType type, int size, object value)
        {
            command.Parameters.Add(new SqlParameter() { ParameterName = name, DbType = type, Size = size, Value = value });
            return command;
        }
    }
}
