/*
 * Holds a client's email, name, surname and a GDPR-seen flag. The constructor starts every string
 * empty and the flag false, so the strings are never null at creation.
 */
namespace BraviLor.Scripts.Models
{
    public class User
    {
        public string ClientEmail;
        public string ClientName;
        public string ClientSurname;
        public bool IsGdprSeen;

        public User()
        {
            ClientEmail = "";
            ClientName = "";
            ClientSurname = "";
            IsGdprSeen = false;
        }
    }
}
