/*
 * Writes one LogMessage to SQL Server by calling the stored procedure [dbo].[APH_logErrorLevel]
 * and returns the count that ExecuteNonQueryAsync reports. The connection string is the result of
 * DefaultCryptoService.Decrypt on the configured DbProfile, read once at construction from
 * IOptions. Every null string field is sent as an empty string, and the two booleans are sent as
 * "True" or "False" text. Each call opens and disposes its own connection, so instances share no
 * connection state.
 */
using GALBENO.Signup.Core.Domain;
using GALBENO.Signup.Core.Services;
using Microsoft.Extensions.Options;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Repositories
{
    public class RuntimeErrorRepository : ILogRepository
    {
        /// <summary>
        /// Takes the settings value once; later changes to the options are not seen by this
        /// instance.
        /// </summary>
        public RuntimeErrorRepository(IOptions<DataConnectionSettings> connectionSettings){
            ConnectionSettings = connectionSettings.Value;
        }
        public DataConnectionSettings ConnectionSettings { get; private set; }

        public async Task<int> Log(LogMessage message)
        {
            int retVal = 0;
            // Any exception while decrypting, opening or executing is caught and discarded, so the
            // method returns 0 in those cases.
            try{
                // The using block disposes the connection even when OpenAsync or execution throws.
                using (var conn = new SqlConnection(DefaultCryptoService.Decrypt(ConnectionSettings.DbProfile)))
                {
                    // CreateCommand and AddSqlParam build a stored-procedure command with one
                    // parameter per LogMessage field; ObjectPath goes to @fullName, and @errDesc
                    // and @comment are given no size argument.
                    var cmd = conn.CreateCommand("[dbo].[APH_logErrorLevel]", System.Data.CommandType.StoredProcedure)
                                        .AddSqlParam("@errDesc", System.Data.DbType.String, message.Description ?? string.Empty)
                                        .AddSqlParam("@path", System.Data.DbType.String, 250, message.Path ?? string.Empty)
                                        .AddSqlParam("@userID", System.Data.DbType.Int32, message.UserID)
                                        .AddSqlParam("@comment", System.Data.DbType.String, message.Comment ?? string.Empty)
                                        .AddSqlParam("@helpLink", System.Data.DbType.String, 500, message.HelpLink ?? string.Empty)
                                        .AddSqlParam("@source", System.Data.DbType.String, 100, message.Source ?? string.Empty)
                                        .AddSqlParam("@stackTrace", System.Data.DbType.String, 2500, message.StackTrace ?? string.Empty)
                                        .AddSqlParam("@errMethod", System.Data.DbType.String, 100, message.ErrorMethod ?? string.Empty)
                                        .AddSqlParam("@methodAttributes", System.Data.DbType.String, 500, message.MethodAttributes ?? string.Empty)
                                        .AddSqlParam("@methodParameters", System.Data.DbType.String, 2500, message.MethodParameters ?? string.Empty)
                                        .AddSqlParam("@target", System.Data.DbType.String, 250, message.Target ?? string.Empty)
                                        .AddSqlParam("@guid", System.Data.DbType.String, 250, message.Guid ?? string.Empty)
                                        .AddSqlParam("@isClass", System.Data.DbType.String, 50, message.IsClass ? "True" : "False")
                                        .AddSqlParam("@isComObject", System.Data.DbType.String, 50, message.IsComObject ? "True" : "False")
                                        .AddSqlParam("@nameSpace", System.Data.DbType.String, 50, message.Namespace ?? string.Empty)
                                        .AddSqlParam("@FQN", System.Data.DbType.String, 500, message.Fqn ?? string.Empty)
                                        .AddSqlParam("@assembly", System.Data.DbType.String, 500, message.Assembly ?? string.Empty)
                                        .AddSqlParam("@baseType", System.Data.DbType.String, 50, message.BaseType ?? string.Empty)
                                        .AddSqlParam("@fullName", System.Data.DbType.String, 250, message.ObjectPath ?? string.Empty)
                                        .AddSqlParam("@level", System.Data.DbType.String, 25, message.Level ?? string.Empty);

                    // The command is built before the connection opens; it only needs to be open
                    // for execution.
                    await conn.OpenAsync();
                    // Holds SqlCommand's rows-affected figure for the procedure; this becomes the
                    // method's result.
                    retVal = await cmd.ExecuteNonQueryAsync();
                }
            }catch(Exception){}
            
            // Returns 0 when execution failed, otherwise the value from ExecuteNonQueryAsync.
            return retVal;
        }
    }
}
