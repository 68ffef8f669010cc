/// <summary>
/// Vehicle states; InUse comes last, so its value is 5, after Other.
/// </summary>
public enum VehicleStatus
{
    Available,
    UnderMaintenance,
    OutOfService,
    Archived,
    Other,
    InUse,
}
