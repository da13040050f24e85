/*
 * Turns a LogRequest into a LogMessage and passes it to the injected ILogRepository, returning
 * that repository's result unchanged. Exception fields fill the error text and stack trace.
 * Reflection over request.Method and its declaring type fills the method and type details. Level
 * is "Error" when an exception is present and "Info" otherwise.
 */
using GALBENO.Signup.Core.Domain;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Services
{
    public class DefaultLogService : ILogService
    {
        public DefaultLogService(ILogRepository logRepository)
        {
            LogRepository = logRepository;
        }

        public ILogRepository LogRepository { get; private set; }
        
        public async Task<int> Log(LogRequest request)
        {
            // Most fields fall back to empty when Method or Exception is null; Assembly and
            // BaseType can stay null, and the repository later turns that null into empty text.
            var message = new LogMessage()
            {
                Assembly = request.Method?.DeclaringType.GetTypeInfo()?.Assembly?.ToString(),
                BaseType = request.Method?.DeclaringType.GetTypeInfo().BaseType.Name,
                Comment = request.Comment ?? string.Empty,
                Description = request.Exception?.Message ?? request.Comment ?? string.Empty,
                ErrorMethod = request.Method?.Name ?? string.Empty,
                Fqn = request.Method?.DeclaringType.FullName ?? string.Empty,
                Guid = request.Method?.DeclaringType.GetTypeInfo().GUID.ToString() ?? string.Empty,
                HelpLink = request.Exception?.HelpLink ?? string.Empty,
                IsClass = request.Method?.DeclaringType.GetTypeInfo().IsClass ?? false,
                IsComObject = request.Method?.DeclaringType.GetTypeInfo().IsCOMObject ?? false,
                Level = request.Exception != null ? "Error" : "Info",
                MethodAttributes = request.Method?.Attributes.ToString() ?? string.Empty,
                MethodParameters = string.Join<ParameterInfo>(", ", request.Method?.GetParameters() ?? new ParameterInfo[0]),
                Namespace = request.Method?.DeclaringType.Namespace ?? string.Empty,
                ObjectPath = string.Empty, 
                Path = request.Path ?? string.Empty,
                Source = request.Exception?.Source ?? string.Empty,
                StackTrace = request.Exception?.ToString() ?? string.Empty,
                Target = request.Method?.Name ?? string.Empty,
                UserID = request.UserID
            };

            // No exception handling here; the shown repository swallows its own failures and
            // returns 0.
            int retVal = await LogRepository.Log(message);

            return retVal;
        }
    }
}
