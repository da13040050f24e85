/*
 * Contract for getting a signup token response for a request and for decoding a JWT into a
 * JwtToken.
 */
using GALBENO.API.Identity.Client.NetCore.Domain;
using GALBENO.API.Identity.Client.NetCore.Response;
using GALBENO.Signup.Core.Domain;
using System.Threading.Tasks;

namespace GALBENO.Signup.Core.Services
{
    public interface ITokenService
    {
        Task<APIClientResponse<TokenCreateRs>> GetSignupToken(SignupTokenCreateRq request);
        /// <summary>
        /// DefaultTokenService returns null here for input it cannot parse.
        /// </summary>
        JwtToken DecodeJwtToken(string jwt);
    }
}
