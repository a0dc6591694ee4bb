/*
 * The HTTP status code and body text that WebService returns.
 */
namespace WelvaNia.Models.RestResponse
{
    public class Rest_Response
    {
        public int status_code { get; set; }
        public string response_body { get; set; }
    }
}
