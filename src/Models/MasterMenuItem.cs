/*
 * A menu entry; its MenuType tells which page opens.
 */
namespace WelvaNia.Models
{
    public class MasterMenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public MenuType MenuType { get; set; }
    }
}
