// Stand-in for the identity service's HTTP client library, which can't be had here.
// Only the members that src/ uses. The identity service is a sign-in service, so this
// proxy makes no HTTP call: CreateToken signs a JWT locally with a random HS256 key.
using GALBENO.API.Identity.Client.NetCore.Domain;
using GALBENO.API.Identity.Client.NetCore.Request;
using GALBENO.API.Identity.Client.NetCore.Response;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GALBENO.API.Identity.Client.NetCore
{
    public class IdentityProxySettings
    {
    }

    public class IdentityServiceProxy
    {
        private const int TOKEN_LIFETIME_MINUTES = 240;

        public IdentityServiceProxy(IdentityProxySettings settings)
        {
        }

        public Task<APIClientResponse<TokenCreateRs>> CreateToken(TokenCreateRq request, bool option)
        {
            DateTime expires = DateTime.UtcNow.AddMinutes(TOKEN_LIFETIME_MINUTES);
            var claims = new List<Claim>() { new Claim("scope", request.Scope), new Claim("subscope", request.SubScope) };
            claims.AddRange(request.Parameters.Select(p => new Claim(p.Name, p.Value)));
            var credentials = new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);
            var jwt = new JwtSecurityToken(claims: claims, expires: expires, signingCredentials: credentials);

            var token = new Token() { Value = new JwtSecurityTokenHandler().WriteToken(jwt), Expires = new DateTimeOffset(expires).ToUnixTimeSeconds() };
            return Task.FromResult(new APIClientResponse<TokenCreateRs>() { Data = new TokenCreateRs() { Token = token } });
        }
    }
}

namespace GALBENO.API.Identity.Client.NetCore.Domain
{
    public class APIClientResponse<T>
    {
        public T Data { get; set; }
    }

    public class ApiParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace GALBENO.API.Identity.Client.NetCore.Request
{
    public class TokenCreateRq
    {
        public string CorrelationID { get; set; }
        public string Scope { get; set; }
        public string SubScope { get; set; }
        public List<ApiParameter> Parameters { get; set; }
    }
}

namespace GALBENO.API.Identity.Client.NetCore.Response
{
    public class TokenCreateRs
    {
        public Token Token { get; set; }
    }

    public class Token
    {
        public string Value { get; set; }
        public long Expires { get; set; }
    }
}
