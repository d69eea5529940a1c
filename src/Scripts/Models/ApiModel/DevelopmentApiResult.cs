/*
 * Holds a development's numeric id and its registration key from the API.
 */
namespace BraviLor.Scripts.Models.ApiModel
{
    public class DevelopmentApiResult
    {
        public int DevelopmentId { get; set; }
        public string RegistrationKey { get; set; }
    }
}
