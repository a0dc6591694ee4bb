/*
 * An item code with its rate, listed in App.ItemRateList.
 */
namespace WelvaNia.Models
{
    public class Mfr_Item_Rate
    {
        public string ITM_CD { get; set; }
        public double Rate { get; set; }
    }
}
