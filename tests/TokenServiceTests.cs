/*
 * Tests DefaultTokenService by deriving from it, which exposes the protected __TOKEN_CACHE and
 * lets each test call GetSignupToken and DecodeJwtToken directly. The constructor passes empty
 * identity settings and fixed subscription templates, so the expected groupinfouri is the base URL
 * plus a filled-in template. Each token is decoded back, and its algorithm, expiry and claims are
 * compared with the request. The cache tests rely on the key format
 * groupId_nationalId_userType_userId_adminId, for example "4_20_member_30_40" for Request(4).
 */
using GALBENO.API.Identity.Client.NetCore;
using GALBENO.API.Identity.Client.NetCore.Domain;
using GALBENO.API.Identity.Client.NetCore.Response;
using GALBENO.API.Subscriptions.Client.NetCore;
using GALBENO.Signup.Core.Domain;
using GALBENO.Signup.Core.Services;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using Xunit;

namespace GALBENO.Signup.Core.Tests
{
    // Subclasses the service to reach its protected token cache.
    public class TokenServiceTests : DefaultTokenService
    {
        public TokenServiceTests() : base(Options.Create(new IdentityProxySettings()), Options.Create(new SubscriptionProxySettings()
        {
            BaseUrl = "http://groups.test",
            RelativeGroupInfoServiceApi = "/info/{0}/{1}",
            RelativeGroupInfoServiceWithUserApi = "/info/{0}/{1}/{2}/{3}"
        }))
        {
        }

        private static SignupTokenCreateRq Request(int groupId, string userType = "member") =>
            new SignupTokenCreateRq() { GroupId = groupId, NationalId = 20, UserType = userType, UserId = "30", AdminId = 40 };

        [Theory]
        [InlineData(1, "member", "http://groups.test/info/20/1/member/30")]
        [InlineData(2, "", "http://groups.test/info/20/2")]
        public async Task GetSignupToken_returns_a_token_whose_claims_carry_the_request(int groupId, string userType, string groupInfoUri)
        {
            var response = await GetSignupToken(Request(groupId, userType));

            JwtToken jwt = DecodeJwtToken(response.Data.Token.Value);
            Assert.Equal("HS256", jwt.Alg);
            // Expires is Unix seconds and a JWT exp holds whole seconds, so the two compare equal
            // exactly.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(response.Data.Token.Expires).UtcDateTime, jwt.Expires);
            // A 240-minute lifetime with a minute of slack on each side for run time and
            // truncation.
            Assert.InRange(jwt.Expires, DateTime.UtcNow.AddMinutes(239), DateTime.UtcNow.AddMinutes(241));
            // Claims hold strings, so numeric request values are compared through ToString.
            Assert.Equal(groupId.ToString(), jwt.Claims["chapid"]);
            Assert.Equal("20", jwt.Claims["natid"]);
            Assert.Equal("30", jwt.Claims["userid"]);
            Assert.Equal(userType, jwt.Claims["usertype"]);
            Assert.Equal("40", jwt.Claims["adminid"]);
            Assert.Equal(groupInfoUri, jwt.Claims["groupinfouri"]);
        }

        [Fact]
        public async Task GetSignupToken_returns_the_cached_token_for_the_same_request()
        {
            var first = await GetSignupToken(Request(3));
            var second = await GetSignupToken(Request(3));

            // IdentityServiceProxy signs each token with a new random key, so a second signing
            // would give a different value; an equal value shows the cached token came back.
            Assert.Equal(first.Data.Token.Value, second.Data.Token.Value);
        }

        [Fact]
        public async Task GetSignupToken_replaces_a_stale_cached_token()
        {
            // This token has ten minutes left and has not expired, yet the test expects it to be
            // replaced.
            var stale = new Token() { Value = "stale", Expires = DateTime.UtcNow.AddMinutes(10).ToUnixTime() };
            __TOKEN_CACHE["4_20_member_30_40"] = new APIClientResponse<TokenCreateRs>() { Data = new TokenCreateRs() { Token = stale } };

            var response = await GetSignupToken(Request(4));

            // The cached value "stale" could not be decoded, so reading a claim proves a new JWT
            // was issued for group 4.
            Assert.Equal("4", DecodeJwtToken(response.Data.Token.Value).Claims["chapid"]);
            // Assert.Same requires the cache to hold the very response object that was returned.
            Assert.Same(response, __TOKEN_CACHE["4_20_member_30_40"]);
        }

        [Fact]
        public void DecodeJwtToken_returns_null_for_a_string_that_is_not_a_JWT()
        {
            // Two dot-separated parts instead of three must give null, not an exception.
            Assert.Null(DecodeJwtToken("not.a-jwt"));
        }
    }
}
