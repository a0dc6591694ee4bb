/*
 * A backend reply wrapping a status, a message and one promoter account.
 */
namespace WelvaNia.Models
{
    public class RootObjectMfrPromoterMaster
    {
        public string statusCode { get; set; }
        public string responseMessage { get; set; }
        public MfrPromoterMaster user_detail { get; set; }
    }
}
