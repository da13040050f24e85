/*
 * Issues signup tokens through the identity service and caches them in a static dictionary shared
 * by every instance. GetSignupToken builds a cache key from the request's identifiers and asks
 * GetCachedToken for a still-fresh entry. On a miss it calls CreateToken with scope, sub-scope and
 * parameters, including a group-info URL built from the subscription settings. It then caches the
 * response if its expiry lies in the future. The freshness threshold is the static minute count,
 * set from the most recently fetched token. DecodeJwtToken separately parses a JWT into a JwtToken
 * without using the cache.
 */
using GALBENO.API.Identity.Client.NetCore;
using GALBENO.Signup.Core.Domain;
using GALBENO.API.Identity.Client.NetCore.Domain;
using GALBENO.API.Identity.Client.NetCore.Request;
using GALBENO.API.Identity.Client.NetCore.Response;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using GALBENO.API.Subscriptions.Client.NetCore;

namespace GALBENO.Signup.Core.Services
{
    public class DefaultTokenService : ITokenService
    {
        /// <summary>
        /// Static, so cached tokens are visible to all instances for the life of the process; keys
        /// come from GetSignupToken.
        /// </summary>
        protected static ConcurrentDictionary<string, APIClientResponse<TokenCreateRs>> __TOKEN_CACHE { get; private set; }
        /// <summary>
        /// Starts at 240 and is overwritten with the remaining minutes of each token newly cached,
        /// for all keys alike.
        /// </summary>
        private static long __TOKEN_EXPIRATION_MINUTES;

        static DefaultTokenService() {
            __TOKEN_CACHE = new ConcurrentDictionary<string, APIClientResponse<TokenCreateRs>>();
            __TOKEN_EXPIRATION_MINUTES = 240;
        }

        /// <summary>
        /// Leaves IdentitySettings and SubscriptionSettings null; GetSignupToken needs both, while
        /// DecodeJwtToken does not.
        /// </summary>
        public DefaultTokenService()
        {
            
        }

        public DefaultTokenService(
            IOptions<IdentityProxySettings> identityProxySettings,
            IOptions<SubscriptionProxySettings> subscriptionProxySettings)
        {
            IdentitySettings = identityProxySettings.Value;
            SubscriptionSettings = subscriptionProxySettings.Value;
        }

        public IdentityProxySettings IdentitySettings { get; private set; }
        public SubscriptionProxySettings SubscriptionSettings { get; private set; }

        /// <summary>
        /// Appends a formatted relative path to BaseUrl with no separator; a blank userType uses
        /// the two-argument format ({0} natId, {1} groupId), otherwise the four-argument one adds
        /// userType and userid.
        /// </summary>
        private string GetGroupInfoUrl(int natId, int groupId, string userType, int userid)
        {
            string retVal = string.IsNullOrWhiteSpace(userType) ? 
                $"{SubscriptionSettings.BaseUrl}{string.Format(SubscriptionSettings.RelativeGroupInfoServiceApi, natId, groupId)}" : 
                $"{SubscriptionSettings.BaseUrl}{string.Format(SubscriptionSettings.RelativeGroupInfoServiceWithUserApi, natId, groupId, userType, userid)}";
            return retVal;
        }

        /// <summary>
        /// Returns the cached response only while it is fresh enough; any stale or expiry-less
        /// entry is removed, so the next fetch replaces it.
        /// </summary>
        private APIClientResponse<TokenCreateRs> GetCachedToken(string key, SignupTokenCreateRq request)
        {
            APIClientResponse<TokenCreateRs> retVal = null;

            if(__TOKEN_CACHE.ContainsKey(key))
            {
                retVal = __TOKEN_CACHE[key];
                // Expires is compared with a Unix time from ToUnixTime, so entries with no token
                // or a zero expiry count as stale.
                if ((retVal?.Data?.Token?.Expires ?? 0) > 0)
                {
                    long expires = retVal?.Data?.Token?.Expires ?? 0;
                    // Integer division truncates, so 59 seconds left gives 0 minutes and the entry
                    // counts as expired.
                    long minutesRemaining = (expires - DateTime.UtcNow.ToUnixTime()) / 60;
                    if (minutesRemaining > 0)
                    {
                        // With the threshold at 240 minutes, an entry is reused while at least 180
                        // minutes remain; at 179 it is removed.
                        if (__TOKEN_EXPIRATION_MINUTES > 0 && minutesRemaining >= __TOKEN_EXPIRATION_MINUTES * 0.75)
                        {
                            return retVal;
                        }
                    }
                }
                // Reached for every entry that failed a check, and also after the expiry check
                // itself rejects it.
                __TOKEN_CACHE.TryRemove(key, out _);
                retVal = null;
            }          
           
            return retVal;
        }
        public async Task<APIClientResponse<TokenCreateRs>> GetSignupToken(SignupTokenCreateRq request)
        {
            // A failed parse sets userId to 0; the same value goes into the key and the userid
            // parameter.
            int.TryParse(request.UserId, out int userId);
            // Example: GroupId 12, NationalId 3, UserType null, UserId "45", AdminId 7 gives
            // "12_3__45_7".
            string key = $"{request.GroupId}_{request.NationalId}_{request.UserType ?? string.Empty}_{userId}_{request.AdminId}";
            APIClientResponse<TokenCreateRs> retVal = GetCachedToken(key, request);
            // A cached response with an empty token value also triggers a fresh request.
            if (string.IsNullOrWhiteSpace(retVal?.Data?.Token?.Value))
            {
                // A new proxy is built for each fetch from IdentitySettings.
                var srv = new IdentityServiceProxy(IdentitySettings);
                retVal = await srv.CreateToken(new TokenCreateRq()
                {
                    CorrelationID = Guid.NewGuid().ToString(),
                    Scope = "subscription",
                    SubScope = "signup",
                    Parameters = new List<ApiParameter>()
                {
                    new ApiParameter() {
                        // The group id is sent under the name "chapid".
                        Name = "chapid",
                        Value = request.GroupId.ToString()
                    },
                    new ApiParameter() {
                        Name ="natid",
                        Value = request.NationalId.ToString()
                    },
                    new ApiParameter() {
                        Name = "userid",
                        Value = userId.ToString()
                    },
                    new ApiParameter() {
                        Name = "usertype",
                        Value = request.UserType ?? string.Empty
                    }, 
                    new ApiParameter()
                    {
                        Name ="adminid",
                        Value = request.AdminId.ToString()
                    },
                    new ApiParameter()
                    {
                        Name = "groupinfouri",
                        Value = GetGroupInfoUrl(request.NationalId, request.GroupId, request.UserType, userId)
                    }
                }
                }, true);

                // Only responses carrying a positive expiry are cached; failed or expiry-less
                // responses are still returned, just not stored.
                if ((retVal?.Data?.Token?.Expires ?? 0) > 0)
                {
                    long expires = retVal?.Data?.Token?.Expires ?? 0;
                    long minutesRemaining = (expires - DateTime.UtcNow.ToUnixTime()) / 60;
                    if (minutesRemaining > 0)
                    {
                            // The threshold now tracks this token's lifetime; a token issued with
                            // 60 minutes left lowers reuse to 45 minutes for every key.
                            __TOKEN_EXPIRATION_MINUTES = minutesRemaining;
                        // TryAdd leaves an entry added meanwhile by another caller for the same
                        // key in place.
                        __TOKEN_CACHE.TryAdd(key, retVal);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parses the JWT without validating its signature, lifetime or issuer.
        /// </summary>
        public JwtToken DecodeJwtToken(string jwt)
        {
            try {
                JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                // Malformed or null input throws here and leads to the null return below.
                JwtSecurityToken jts = handler.ReadJwtToken(jwt);

                var retVal = new JwtToken()
                {
                    Claims = new Dictionary<string, string>(),
                    Signature = jts.RawSignature,
                    Alg = jts.Header.Alg,
                    Expires = jts.ValidTo
                };

                foreach (var claim in jts.Claims)
                {
                    // A second claim of an existing type is appended after a comma: "admin" then
                    // "user" gives "admin,user".
                    retVal.Claims[claim.Type] = retVal.Claims.TryGetValue(claim.Type, out string values) ? $"{values},{claim.Value}" : claim.Value;
                }

                return retVal;
            } catch(Exception)
            {
                // Callers must handle null for any input that cannot be parsed.
                return null;
            }
        }
    }
}
