/*
 * Describes an error with a code, a message, an RTEID and an optional LogError flag.
 */
namespace GALBENO.Signup.Core.Models
{
    public class ErrorModel
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public int RTEID { get; set; }
        /// <summary>
        /// Nullable, so "not specified" stays distinct from false.
        /// </summary>
        public bool? LogError { get; set; }
    }
}
