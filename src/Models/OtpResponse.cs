/*
 * A backend reply with a status code, message and result text.
 */
namespace WelvaNia.Models
{
    public class OtpResponse
    {
        public string statusCode { get; set; }
        public string responseMessage { get; set; }
        public string result { get; set; }
    }
}
