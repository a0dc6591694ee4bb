/*
 * A backend reply wrapping a status, a message and one consumer's details.
 */
namespace WelvaNia.Models
{
    public class RootObjectMfrConsumerDetail
    {
        public string statusCode { get; set; }
        public string responseMessage { get; set; }
        public MfrConsumerDetail user_detail { get; set; }
    }
}
