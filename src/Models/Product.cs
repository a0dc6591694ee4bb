/*
 * A product looked up by QR id, with its name, item code and an error message.
 */
namespace WelvaNia.Models
{
    public class Product
    {
        public string strQrID { get; set; }
        public string strProduct_Name { get; set; }
        public string strItmCd { get; set; }
        public string strErr_msg { get; set; }
    }
}
