/*
 * Contract for finding form-template mappings for a national ID, returning either the full
 * subscriptions API response or a single template ID.
 */
using GALBENO.API.Identity.Client.NetCore.Domain;
using GALBENO.API.Subscriptions.Client.NetCore.Response;
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Services
{
    public interface IFormTemplateClientMapService
    {
        /// <summary>
        /// Returns the subscriptions client's response wrapper, not the identity client's type of
        /// the same name.
        /// </summary>
        Task<API.Subscriptions.Client.NetCore.Domain.APIClientResponse<SubscriberFormTemplateClientMapRs>> GetFormTemplateMappingsByNationalID(int nationalID);
        Task<int> GetFormTemplateIDForNationalID(int nationalID);
    }
}
