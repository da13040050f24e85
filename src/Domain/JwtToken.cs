/*
 * Holds the parts that DefaultTokenService.DecodeJwtToken reads from a parsed JWT.
 */
using System;
using System.Collections.Generic;

namespace GALBENO.Signup.Core.Domain
{
    public class JwtToken
    {
        public string Alg { get; set; }
        public DateTime Expires { get; set; }
        /// <summary>
        /// Each claim type maps to one string; repeated claims of the same type are comma-joined,
        /// as in "a,b".
        /// </summary>
        public Dictionary<string, string> Claims { get; set; }
        public string Signature { get; set; }
    }
}
