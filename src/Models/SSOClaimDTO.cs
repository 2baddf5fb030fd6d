/*
 * Holds the identity claims from a single sign-on login (login type, names, external ID, email)
 * plus an error message, with no serialization attributes.
 */
namespace DorreZo.Models
{
    public class SSOClaimDTO
    {
        public string LoginType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string ExternalGuidID { get; set; }

        public string Email { get; set; }

        public string ErrorMessage { get; set; }
    }
}
