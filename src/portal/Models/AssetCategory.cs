/*
 * Named, described grouping that assets point at through AssetCategoryId.
 */
namespace portal.Models
{
    public class AssetCategory : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
