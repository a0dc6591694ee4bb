/*
 * A catalogue category; CatalogueListPage lists these from App.Cat_List.
 */
namespace WelvaNia.Models
{
    public class Catalogue_Category
    {
        public string ID { get; set; }
        public string Category_Name { get; set; }
        public string Description { get; set; }
    }
}
