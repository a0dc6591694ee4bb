/*
 * An item's code and name, as held in the item master.
 */
namespace WelvaNia.Models
{
    public class Item_EBS
    {
        public string ID { get; set; }
        public string ITM_CD { get; set; }
        public string ITM_NM { get; set; }
    }
}
