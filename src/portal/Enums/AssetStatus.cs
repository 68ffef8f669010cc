/*
 * Asset states, Available through Disposed; Available is 0, the default value.
 */
namespace portal.Enums
{
    public enum AssetStatus
    {
        Available,
        InUse,
        UnderMaintenance,
        Lost,
        Disposed
    }
}
