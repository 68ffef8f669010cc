/// <summary>
/// Vendor standing: Active (0, the default), Inactive or Blacklisted.
/// </summary>
public enum VendorStatus
{
    Active,
    Inactive,
    Blacklisted
}
