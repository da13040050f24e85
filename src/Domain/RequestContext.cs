/*
 * Holds per-request authentication data, a JWT and numeric identifiers.
 */
namespace GALBENO.Signup.Core.Domain
{
    public class RequestContext
    {
        public RequestAuthInfo AuthInfo { get; set; }
    }

    public class RequestAuthInfo
    {
        /// <summary>
        /// Raw JWT text; DecodeJwtToken can turn such a string into a JwtToken.
        /// </summary>
        public string Jwt { get; set; }
        public string UserType { get; set; }
        public int UserID { get; set; }
        public int AdminID { get; set; }
        public int NationalID { get; set; }
        public int GroupID { get; set; }
    }
}
