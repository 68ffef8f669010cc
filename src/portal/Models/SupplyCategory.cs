/*
 * Named, described category record built on the shared BaseModel.
 */
namespace portal.Models
{
    public class SupplyCategory : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
