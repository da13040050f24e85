/*
 * Contract for logging a LogRequest; DefaultLogService implements it by delegating to
 * ILogRepository.
 */
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Domain
{
    public interface ILogService
    {
        Task<int> Log(LogRequest request);
    }
}
