/*
 * Reports whether creating a customer succeeded, with message and error text.
 */
namespace BraviLor.Scripts.Models.Customer
{
    public class CreateCustomerApiResult
    {
        public string ErrorMessage;
        public string Message;
        public bool IsSuccessful;
    }
}
