/*
 * Identifies whose signup token DefaultTokenService.GetSignupToken fetches and caches.
 */
using GALBENO.API.Identity.Client.NetCore.Response;

namespace GALBENO.Signup.Core.Domain
{
    public class SignupTokenCreateRq
    {
        public int GroupId { get; set; }
        public int NationalId { get; set; }
        public string UserType { get; set; }
        /// <summary>
        /// Text; GetSignupToken parses it to an int, so a missing or non-numeric value becomes 0.
        /// </summary>
        public string UserId { get; set; }
        public int AdminId { get; set; }
    }
}
