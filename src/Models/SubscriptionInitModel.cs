/*
 * Gathers the values used to start a subscription signup: mapping strings, user identity, form
 * template and JWT.
 */
namespace GALBENO.Signup.Core.Models
{
    public class SubscriptionInitModel
    {
        public string NatMap { get; set; }
        public string GroupMap { get; set; }
        public string UserType { get; set; }
        public string UserID { get; set; }
        public int FormTemplateID { get; set; }
        public string Jwt { get; set; }
        /// <summary>
        /// NatID and GroupID are nullable, so a missing value stays distinct from zero.
        /// </summary>
        public int? NatID { get; set; }
        public int? GroupID { get; set; }
    }
}
