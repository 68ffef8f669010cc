namespace portal.Enums
{
    public enum BookVehicleType
    {
        OneWay,
        RoundTrip,
    }
}
