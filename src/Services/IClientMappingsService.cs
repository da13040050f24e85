/*
 * Contract for resolving two mapping strings into named integer values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Services
{
    public interface IClientMappingsService
    {
        Task<Dictionary<string, int>> GetUrlMappingValues(string natMap, string groupMap);
    }
}
