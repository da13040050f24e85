/*
 * Contract for persisting one LogMessage and returning an integer result; RuntimeErrorRepository
 * implements it.
 */
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Domain
{
    public interface ILogRepository
    {
        Task<int> Log(LogMessage message);
    }
}
