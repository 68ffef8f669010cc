/*
 * Supply stock states; InStock is 0 and Discontinued is 3.
 */
namespace portal.Enums
{
    public enum SupplyStatus
    {
        InStock,
        LowStock,
        OutOfStock,
        Discontinued
    }
}
