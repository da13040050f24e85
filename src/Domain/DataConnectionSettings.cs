/*
 * Holds the DbProfile value that RuntimeErrorRepository decrypts and uses as its SQL connection
 * string.
 */
namespace GALBENO.Signup.Core.Domain
{
    public class DataConnectionSettings
    {
        public string DbProfile { get; set; }
    }
}
